namespace Project.Models.Model.Masters
{
	/// <summary>
	/// DataReaderMapToList fills these by column name, ignoring case.
	/// </summary>
	public class MSTInputFormat
    {
        public int id { get; set; }
        public string names { get; set; }
        public string textInput { get; set; }
    }
}
