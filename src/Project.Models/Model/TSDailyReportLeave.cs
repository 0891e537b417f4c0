/*
 * One daily report row with a number, employeeName (typed int), total hours and leave deduction.
 */
namespace Project.Models.Model
{
	public class TSDailyReportLeave
	{
		public int No { get; set; }
		public int employeeName { get; set; }
		public decimal tsTotalHours { get; set; }
		public decimal tsLeaveDeduction { get; set; }
	}
}
