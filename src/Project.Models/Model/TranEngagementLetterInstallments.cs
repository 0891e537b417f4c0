/*
 * One installment of an el: ids, status, date and amount, reminder, invoice link, paid date,
 * invoice number and date, and display text.
 */
using System;

namespace Project.Models.Model
{
	public class TranEngagementLetterInstallments
	{
		public long elInstallMentID { get; set; }
		public long elID { get; set; }
		public string installMentStatus { get; set; }
		public DateTime installMentDate { get; set; }
		public decimal installMentAmt { get; set; }
		public DateTime? reminderDate { get; set; }
		public bool isInvoiceCreated { get; set; }
		public long? invoiceId { get; set; }
		public DateTime createdDateTime { get; set; }
		/// <summary>
		/// paidDate is not nullable, so a row with no paid date reads DateTime.MinValue.
		/// </summary>
		public DateTime paidDate { get; set; }
		public string invoiceNo { get; set; }
		public DateTime? invoiceDate { get; set; }
		public string installmentText { get; set; }

		/// <summary>
		/// orderBy is a string here, so sorting on it is text order; for example, "10" sorts before
		/// "2".
		/// </summary>
		public string orderBy { get; set; }
	}
}
