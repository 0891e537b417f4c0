/*
 * One timing rule for a user from fromDate to an optional toDate: a log time, direcation and
 * timingType strings, a deduction and a designation.
 */
using System;

namespace Project.Models.Model
{
	public class tranUserLateMarkTimings
	{
		public int id { get; set; }
		public long userId { get; set; }
		public DateTime fromDate { get; set; }
		public DateTime? toDate { get; set; }
		public TimeSpan logTime { get; set; }
		public string direcation { get; set; }
		public string timingType { get; set; }
		public decimal deduction { get; set; }

		public string userDesignation { get; set; }
	}
}
