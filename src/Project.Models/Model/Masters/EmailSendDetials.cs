/*
 * Holds one outgoing mail: to and cc ids, an HTML body, the el and installment it refers to, and a
 * success flag.
 */
namespace Project.Models.Model.Masters
{
	public class EmailSendDetials
	{
		public string toIds { get; set; }
		public string htmlBody { get; set; }

        public string ccIds { get; set; }
        public string elTextNo { get; set; }
        public long elInstallMentID { get; set; }
        public long elID { get; set; }

        public bool emailSendSuccess { get; set; }

	}
}
