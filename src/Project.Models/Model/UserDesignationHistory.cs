/*
 * One designation period for a user; ToDate is nullable, so a period can lack an end date.
 */
using System;

namespace Project.Models.Model
{
	public class UserDesignationHistory
	{
		public int Id { get; set; }
		public long UserId { get; set; }
		public string UserDesignation { get; set; }
		public DateTime FromDate { get; set; }
		public DateTime? ToDate { get; set; }
	}
}
