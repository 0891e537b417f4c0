using System;

namespace Project.Models.Model.Masters
{
	/// <summary>
	/// When filled by DataReaderMapToList, columns match these names ignoring case.
	/// </summary>
	public class MSTHoliday
    {
        public int id { get; set; }
        public string names { get; set; }
        public DateTime holidayDate { get; set; }
        public string finYear { get; set; }
        public string holidayType { get; set; }
    }
}
