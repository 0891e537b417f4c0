/*
 * Defines one flat report row that mixes el, installment, invoice and receipt columns, so a single
 * list can carry several report shapes. Columns that a given report does not fill keep their type
 * defaults: null for strings and nullable dates, 0 for plain numbers.
 */
using System;

namespace Project.Models.Model
{
	public class CommonReport
	{
		/// <summary>
		/// Nullable, so a row with no el date stays null rather than reading DateTime.MinValue.
		/// </summary>
		public DateTime? elDate { get; set; }
		public string clientName { get; set; }
		public string partnerName { get; set; }
		public string currencyName { get; set; }
		public string currencySymbol { get; set; }
		public string clientEmail { get; set; }
		public string clientAddress { get; set; }
		public string loePattern { get; set; }
		public decimal totalFees { get; set; }
		public int noOfInstallments { get; set; }
		public string elTextNo { get; set; }
		public string installMentStatus { get; set; }
		/// <summary>
		/// The installment date and amount are nullable, unlike the invoice amounts below, which
		/// read 0 when unset.
		/// </summary>
		public DateTime? installMentDate { get; set; }
		public decimal? installMentAmt { get; set; }
		public string invoiceTextNo { get; set; }
		public DateTime? invoiceDate { get; set; }
		public decimal invoiceAmt { get; set; }
		public decimal opeAmount { get; set; }
		public decimal tdsAmt { get; set; }
		public decimal invoiceFinalAmt { get; set; }
		public string gstNo { get; set; }
		public string taxNo { get; set; }
		public decimal invoiceOutStandingAmt { get; set; }
		public int outstandingDays { get; set; }
		public int partnerID { get; set; }
		/// <summary>
		/// Day, Year and Month are plain ints, so an unset part reads 0.
		/// </summary>
		public int Day { get; set; }
		public int Year { get; set; }
		public int Month { get; set; }
		public string teamName { get; set; }
		public decimal invoiceAmtUSD { get; set; }
		public decimal opeAmountUSD { get; set; }
		public decimal invoiceFinalAmtUSD { get; set; }
		public string tdsPer { get; set; }
		/// <summary>
		/// Receipt and cheque dates are kept as strings, so their format is whatever the code that
		/// fills them writes.
		/// </summary>
		public string recieptDate { get; set; }
		
		public decimal recieptAmt { get; set; }

		public string mode { get; set; }
		public string chequeNo { get; set; }
		public string chequeDate { get; set; }
		public string drawnOnBank { get; set; }
		public decimal diffAmt { get; set; }
		public string tranFerOrDeposit { get; set; }
		public string remark { get; set; }

	}
}
