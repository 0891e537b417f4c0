using System;

namespace Project.Models.Model
{
	public class TranInvoiceInstallments
	{
		public long invInstallMentID { get; set; }
		/// <summary>
		/// elInstallMentID and elID may be null, but invoiceId is always a value, 0 when not set.
		/// </summary>
		public long? elInstallMentID { get; set; }
		public long? elID { get; set; }
		public decimal? installMentAmt { get; set; }
		public long invoiceId { get; set; }
		public DateTime? createdDateTime { get; set; }
		public string installmentText { get; set; }
		public string rowType { get; set; }
	}
}
