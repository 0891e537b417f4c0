/*
 * Carries one invoice or receipt row for display, with every value, amounts and dates included,
 * held as a string.
 */
namespace Project.Models.Model
{
	public class InvoiceChartReport
	{
		/// <summary>
		/// SrNo is the only numeric field here; it stays 0 unless the filler sets it.
		/// </summary>
		public int SrNo { get; set; }

		public string clientName { get; set; }

		public string invoiceTextNo { get; set; }

		public string invoiceAmt { get; set; }
		public string tdsAmt { get; set; }

		public string partnerCode { get; set; }

		/// <summary>
		/// Day, month and year are split into three separate strings, named dday, mmonth and yyear.
		/// </summary>
		public string dday { get; set; }
		public string mmonth { get; set; }
		public string yyear { get; set; }
		public string invoiceRecieptID { get; set; }
		public string invoiceID { get; set; }
		public string recieptDate { get; set; }
		public string recieptAmt { get; set; }
		public string mode { get; set; }
		public string chequeNo { get; set; }
		public string chequeDate { get; set; }
		public string drawnOnBank { get; set; }
		public string diffAmt { get; set; }
		public string tranFerOrDeposit { get; set; }
		public string remark { get; set; }
		public string createdDateTime { get; set; }
		public string partnerName { get; set; }
	}
}
