/*
 * Describes the signed-in user: identity and contact fields, role, menu entries, IP, last login
 * date and a leave-approver flag.
 */
using System;
using System.Collections.Generic;

namespace Project.Models.Model
{
	public class LoggedInUserDetails
	{
		public string username { get; set; }
		public string fullName { get; set; }
		public string emailId { get; set; }
		public string mobileno { get; set; }
		public string roleName { get; set; }

		public int roleId { get; set; }
		public List<MenuList> menuDetails { get; set; }
		public string ip { get; set; }
		/// <summary>
		/// Nullable, so it can be null when no earlier login date is set.
		/// </summary>
		public DateTime? lastLoginDate { get; set; }
		public bool isLeaveApprover { get; set; }
		public int userId { get; set; }
	}
}
