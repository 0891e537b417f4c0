/*
 * One user account row: login fields, contact details, role, login state, leave approver and
 * intimation partner, designation, timesheet and ESSL flags, and key dates.
 */
using System;

namespace Project.Models.Model
{
	public class User
	{
		public long userId { get; set; }
		public string username { get; set; }
		public string passwords { get; set; }
		public string fullName { get; set; }
		public string mobileno { get; set; }
		public string emailId { get; set; }
		public DateTime createdDateTime { get; set; }
		public long createdBy { get; set; }
		public bool isDeleted { get; set; }
		public string gender { get; set; }
		public int roleId { get; set; }
		public bool loginDetailsAdded { get; set; }
		public bool loginActive { get; set; }
		public string ipAddress { get; set; }
		/// <summary>
		/// loginDate is a string, so its format is whatever the filler wrote.
		/// </summary>
		public string loginDate { get; set; }
		public string roleName { get; set; }
		public int RecordCount { get; set; }

		public long elID { get; set; }

		public string additionalLeaveApprover { get; set; }

		public string userDesignation { get; set; }

		public bool? isTimesheetApplicable { get; set; }

		public string intimationPartner { get; set; }

		/// <summary>
		/// joiningDate is nullable but resignDate and dobDate are not, so unset ones read
		/// DateTime.MinValue.
		/// </summary>
		public DateTime? joiningDate { get; set; }

		public string teamType { get; set; }

		public bool isEsslDeductionApplicable { get; set; }
		public DateTime resignDate { get; set; }

		public DateTime dobDate { get; set; }
	}
}
