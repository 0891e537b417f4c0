/*
 * One leave request: user, finYear, leave type, date range with first and last day types, reason,
 * status, approver and comment, total days, audit fields, half-day times and a deduction input.
 */
using System;

namespace Project.Models.Model
{
	public class tranLeaveApplication
	{
		public int applicationId { get; set; }
		public long userId { get; set; }
		public string finYear { get; set; }
		public int leaveTypeId { get; set; }
		public DateTime fromDate { get; set; }
		public DateTime toDate { get; set; }
		public string fromDayType { get; set; }
		public string toDayType { get; set; }
		public string reason { get; set; }
		public string approverComment { get; set; }
		public string applicationStatus { get; set; }
		public long approverId { get; set; }
		/// <summary>
		/// A nullable decimal, so fractional totals fit, for example 1.5 days.
		/// </summary>
		public decimal? totalLeaveTakenDays { get; set; }
		public DateTime createdDateTime { get; set; }
		public int createdBy { get; set; }
		public DateTime? modifiedDateTime { get; set; }
		public int? modifiedBy { get; set; }
		public bool? isDeleted { get; set; }
		public string leaveType { get; set; }
		public string employeeName { get; set; }
		/// <summary>
		/// The half-day times are nullable, so they stay null when not set.
		/// </summary>
		public TimeSpan? halfFirstDayFromTime { get; set; }
		public TimeSpan? halfFirstDayToTime { get; set; }
		public TimeSpan? halfLastDayFromTime { get; set; }
		public TimeSpan? halfLastDayToTime { get; set; }

		public decimal deductionInput { get; set; }
	}
}
