/*
 * Groups three lists, el rows, users and installments, so one result carries all of them.
 */
using System.Collections.Generic;

namespace Project.Models.Model
{
	public class LORReportALLLIST
	{
		public List<LOEInputReportEL> elList { get; set; }
		public List<User> userList { get; set; }
		public List<TranEngagementLetterInstallments> installMentList { get; set; }
	}
}
