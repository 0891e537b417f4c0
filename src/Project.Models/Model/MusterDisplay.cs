/*
 * One muster cell: a day number, an employee name, a style string and display text.
 */
namespace Project.Models.Model
{
	public class MusterDisplay
	{
		public int singleDate { get; set; }
		public string employeeName { get; set; }

		public string style { get; set; }

		public string displayText { get; set; }
	}

	
}
