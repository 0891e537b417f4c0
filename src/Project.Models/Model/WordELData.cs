/*
 * Data for an el document: installments as both a string and a list, a long totalFees, client name
 * and address, date and text number.
 */
using System;
using System.Collections.Generic;

namespace Project.Models.Model
{
	public class WordELData
	{
		public string elInstallmentsString { get; set; }
		public List<TranEngagementLetterInstallments> elInstallmentsList { get; set; }
		public long totalFees { get; set; }
		public string clientName { get; set; }
		public DateTime elDate { get; set; }
		public string clientAddress { get; set; }
		public string elTextNo { get; set; }
	}
}
