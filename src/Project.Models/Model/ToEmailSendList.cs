/*
 * One installment row for mailing: el and installment ids, status, date and amount, invoice state,
 * mail-sent flag, next send date, recipients and client details.
 */
using System;

namespace Project.Models.Model
{
	public class ToEmailSendList
	{
        public string elTextNo { get; set; }

        public long elInstallMentID { get; set; }
		public long elID { get; set; }
		public string installMentStatus { get; set; }
		public DateTime installMentDate { get; set; }
		public decimal installMentAmt { get; set; }
		public bool isInvoiceCreated { get; set; }
		/// <summary>
		/// invoiceId and paidDate are nullable, so a row without an invoice or paid date holds null
		/// there.
		/// </summary>
		public long? invoiceId { get; set; }
		public bool isMailSend { get; set; }
		public DateTime? paidDate { get; set; }
		public int orderBy { get; set; }
		public DateTime nextEmailSendDate { get; set; }
		public string ccMembers { get; set; }
		public string toEmailIds { get; set; }
		public string clientName { get; set; }
		public DateTime elDate { get; set; }
		public string invoiceTextNo { get; set; }
	}
}
