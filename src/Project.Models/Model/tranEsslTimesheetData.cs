/*
 * One day of attendance data for a user: in and out times with their total, manual adjustments
 * with reasons, the timesheet total and its adjustment, audit fields, leave state, and deduction
 * figures.
 */
using System;

namespace Project.Models.Model
{
	public class tranEsslTimesheetData
	{
		public long esslId { get; set; }

		public long userId { get; set; }
		public DateTime logDate { get; set; }
		/// <summary>
		/// Log times are nullable TimeSpans, so a missing in or out time stays null.
		/// </summary>
		public TimeSpan? esslFromTime { get; set; }

		public TimeSpan? esslToTime { get; set; }
		public TimeSpan? esslTotalTime { get; set; }

		/// <summary>
		/// The manual-adjust flags are nullable bools, so an unset flag differs from false.
		/// </summary>
		public bool? esslManulAdjust { get; set; }
		public TimeSpan? esslManualFromTime { get; set; }

		public TimeSpan? esslManualToTime { get; set; }
		public TimeSpan? esslManualTotalTime { get; set; }

		public string esslManualAdjustReason { get; set; }

		public TimeSpan? tsTotalTime { get; set; }
		public bool? tsManualAdjust { get; set; }
		public string tsManualAdjustReason { get; set; }
		public TimeSpan? tsManulTime { get; set; }

		public DateTime createdDateTime { get; set; }
		public long createdBy { get; set; }
		public DateTime modifiedDateTime { get; set; }
		public long modifiedBy { get; set; }
		/// <summary>
		/// Year is a string while month is an int.
		/// </summary>
		public string Year { get; set; }
		public int month { get; set; }

		public string employeeName { get; set; }
		public bool? leaveTaken { get; set; }
		public string leaveDayType {get;set;}
		/// <summary>
		/// Deductions are non-nullable decimals that read 0 when unset.
		/// </summary>
		public decimal esslLateMarkDeduction {get;set;}
		public decimal esslEarlyGoiningDeduction {get;set;}

		public decimal esslTotalHoursNotCompleted {get;set;}
		public decimal tsLeaveDeduction {get;set;}

		public TimeSpan? lateMarkTiming { get; set; }
		public bool isEsslDeductionApplicable { get; set; }

		public DateTime joiningDate { get; set; }
		public string userDesignation { get; set; }

		public string teamType { get; set; }
		public decimal esslInOutMissing { get; set; }
	}
}
