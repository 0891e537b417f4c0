/*
 * One imported timesheet row with employee name, log date and total time, all held as strings.
 */
namespace Project.Models.Model
{
	public class tsImport
	{
		public string employeeName { get; set; }
		public string logDate { get; set; }
		public string totalTime { get; set; }
	}
}
