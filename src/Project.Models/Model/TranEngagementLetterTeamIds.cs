/*
 * Links one user to one el by id, with its own row id and creation time.
 */
using System;

namespace Project.Models.Model
{
	public class TranEngagementLetterTeamIds
	{
		public long elTeamID { get; set; }
		public long elID { get; set; }
		
		public long userID { get; set; }
		
		public DateTime createdDateTime { get; set; }
	}
}
