/*
 * One el row for a report: text number, date, client details, loepattern, partner, total fees and
 * installment count, with the two numeric ids elID and elautoID.
 */
using System;

namespace Project.Models.Model
{
	public class LOEInputReportEL
	{
		public string elTextNo { get; set; }
		public DateTime elDate { get; set; }
		public string clientName { get; set; }
		public string clientAddress { get; set; }
		public string clientEmail { get; set; }
		public string loepattern { get; set; }
		public string partnername { get; set; }
		public decimal totalFees { get; set; }
		public long elID { get; set; }
		public int noOfInstallments { get; set; }

		public long elautoID { get; set; }
	}
}
