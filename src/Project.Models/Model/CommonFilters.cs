/*
 * Carries two free-text strings, orderBy and whereClause, as one filter input.
 */
namespace Project.Models.Model
{
	public class CommonFilters
	{
		public string orderBy { get; set; }
		public string whereClause { get; set; }
	}
}
