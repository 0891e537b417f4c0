/*
 * One role entry: its id, name and type.
 */
namespace Project.Models.Model
{
	public class RoleList
	{
		public int roleId { get; set; }
		public string roleName { get; set; }
		public string roleType { get; set; }
	}
}
