/*
 * One menu row pairing a parent menu with a sub menu, each with its own order number and icon,
 * plus a URL path.
 */
namespace Project.Models.Model
{
	public class MenuList
	{
		public string menuName { get; set; }
		public int parentOrderBy { get; set; }
		public int subMenuOrderBy { get; set; }
		public string subMenuName { get; set; }
		public string urlpath { get; set; }
		public string parentIcon { get; set; }
		public string childIcon { get; set; }
	}

}
