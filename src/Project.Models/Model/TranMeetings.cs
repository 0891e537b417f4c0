/*
 * One meeting entry: user, finYear, date range, all-day flag, optional times, note, partner-mail
 * flag, audit fields, location, user ids and a group id.
 */
using System;

namespace Project.Models.Model
{
	public class TranMeetings
	{
		public int meetingId { get; set; }
		public long userId { get; set; }
		public string finYear { get; set; }
		public DateTime fromDate { get; set; }
		public DateTime toDate { get; set; }
		public bool isAllDay { get; set; }
		/// <summary>
		/// fromTime and toTime are nullable while fromDate and toDate are not, so dates are always
		/// present and times optional.
		/// </summary>
		public TimeSpan? fromTime { get; set; }
		public TimeSpan? toTime { get; set; }
		public string meetingNote { get; set; }
		public bool isEmailSendToPartner { get; set; }
		public DateTime createdDateTime { get; set; }
		public int createdBy { get; set; }
		public DateTime? modifiedDateTime { get; set; }
		public int? modifiedBy { get; set; }
		public bool? isDeleted { get; set; }
		public string employeeName { get; set; }

		public string meetingTime { get; set; }
		public string mlocation {get;set;}
		/// <summary>
		/// userIds is a single string next to the long userId.
		/// </summary>
		public string userIds { get; set; }

		public string groupId { get; set; }
		
	}
}
