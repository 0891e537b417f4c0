/*
 * One leave allocation for a user, finYear and leave type, with allocated, taken and balance
 * figures, audit fields, and user details such as name, designation, joining date and gender.
 */
using System;

namespace Project.Models.Model
{
	public class tranLeaveAllocation
	{
		public int leaveAllocationId { get; set; }
		public long userId { get; set; }
		public string finYear { get; set; }
		/// <summary>
		/// leaveTypeId is a string here, while tranLeaveApplication uses an int for the same name.
		/// </summary>
		public string leaveTypeId { get; set; }
		public decimal allocatedLeaves { get; set; }
		public decimal leaveTakenDays { get; set; }
		public decimal leaveBalance { get; set; }
		public DateTime createdDateTime { get; set; }
		public int createdBy { get; set; }
		public DateTime? modifiedDateTime { get; set; }
		public int? modifiedBy { get; set; }
		public bool? isDeleted { get; set; }
		public string leaveType { get; set; }
		public string employeeName { get; set; }
		public string leaveCode { get; set; }
		public string userDesignation { get; set; }
		public DateTime? joiningDate { get; set; }
		public string gender { get; set; }
	}
}
