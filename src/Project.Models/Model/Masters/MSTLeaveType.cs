namespace Project.Models.Model.Masters
{
	/// <summary>
	/// Property names must match result columns, compared ignoring case.
	/// </summary>
	public class MSTLeaveType
    {
        public int id { get; set; }
        public string names { get; set; }
        public string code { get; set; }
    }
}
