/*
 * Fields for an invoice document: date, number, amounts, tax numbers, narration, client and
 * partner details, currency, installments as both a string and a list, document type, and the
 * partner's display designation.
 */
using System;
using System.Collections.Generic;

namespace Project.Models.Model
{
	public class WordInvoiceData
	{
		public DateTime invoiceDate { get; set; }
		public string invoiceTextNo { get; set; }
		/// <summary>
		/// Amounts are non-nullable decimals, so unset ones read 0.
		/// </summary>
		public decimal invoiceAmt { get; set; }
	
		public decimal tdsAmt { get; set; }
		public decimal invoiceFinalAmt { get; set; }
	
		public decimal invoiceOutStandingAmt { get; set; }
		public string gstNo { get; set; }
		public string taxNo { get; set; }
		public string narration { get; set; }
		public string clientName { get; set; }
		public string clientEmail { get; set; }
		public string clientAddress { get; set; }

		public string invoiceInstallmentsString { get; set; }

		public string partnerName { get; set; }
		public string partnercode { get; set; }
		public string CurrencyName { get; set; }

		public string CurrencyCode { get; set; }

		public string kindAttnName { get; set; }

		/// <summary>
		/// Holds TranInvoiceInstallments rows beside the string form above; nothing here keeps the
		/// two aligned.
		/// </summary>
		public List<TranInvoiceInstallments> invoiceInstallmentsList { get; set; }
		
		public string documentType { get; set; }

		public string displayDesignationPrefix { get; set; }
		public string displayDesignation { get; set; }

	}
}
