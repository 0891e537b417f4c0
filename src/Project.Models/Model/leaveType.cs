namespace Project.Models.Model
{
	public enum leaveType
	{
		EarnedLeave = 1,
		SickLeave = 2,
		/// <summary>
		/// The numbers are explicit, and 3 to 6 have no member.
		/// </summary>
		TimesheetDeduction = 7
	}
}
