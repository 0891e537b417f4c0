/*
 * Carries one invoice: keys, dates and amounts, TDS and OPE figures, client, partner and currency
 * display fields, cancel state and remarks, and several lists held as strings.
 */
using System;

namespace Project.Models.Model
{
	public class TranInvoice
	{
		public long invoiceID { get; set; }
		public long invoiceAutoID { get; set; }
		public long? elID { get; set; }
		/// <summary>
		/// elInstallMentID is a string, unlike the long elID beside it.
		/// </summary>
		public string elInstallMentID { get; set; }
		public DateTime invoiceDate { get; set; }
		/// <summary>
		/// Amounts are nullable decimals, so a missing amount is null rather than 0.
		/// </summary>
		public decimal? invoiceAmt { get; set; }
		public bool invoiceRecipt { get; set; }
		public DateTime invoicePaymentReciptDate { get; set; }
		public int partnerID { get; set; }
		public int clientID { get; set; }
		public int currencyID { get; set; }
		public string gstNo { get; set; }
		public string taxNo { get; set; }
		public string narration { get; set; }
		public DateTime createdDateTime { get; set; }
		public string clientName { get; set; }
		public string partnerName { get; set; }
		public string currencyName { get; set; }
		public string currencySymbol { get; set; }
		public string invoiceTextNo { get; set; }
		public decimal? tdsAmt { get; set; }
		public decimal? invoiceFinalAmt { get; set; }
		public string teamIds { get; set; }
		public bool isTdsApplicable {get;set;}
		public decimal? invoiceOutStandingAmt { get; set; }
		public string clientEmail { get; set; }
		public string clientAddress { get; set; }

		public string invoiceCreatedFrom { get; set; }

		/// <summary>
		/// recieptList and paymentPending, like installMentDetailsList below, are strings, not
		/// typed lists.
		/// </summary>
		public string recieptList { get; set; }
		public string paymentPending { get; set; }

		public decimal? opeAmount { get; set; }

		public int invoicePatternID {get;set;}

		public int? outstandingDays { get; set; }

		public string installMentDetailsList { get; set; }

		public string kindAttnName { get; set; }

		public int RecordCount { get; set; }

		public string documentType { get; set; }

		public bool isInvoiceCanceled { get; set; }
		public string remarks { get; set; }

		public DateTime modifiedDate { get; set; }

		/// <summary>
		/// A text field beside the bool isInvoiceCanceled; nothing here keeps the two in step.
		/// </summary>
		public string isInvoiceCanceledDisplay { get; set; }
	}
}
