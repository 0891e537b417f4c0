/*
 * Groups the keys of one el installment: installment, el, client, pattern, email, partner,
 * currency, team and invoice pattern.
 */
namespace Project.Models.Model
{
    public class InvoiceRequiredFromEL
    {
        public long elInstallMentID {get;set;}
        public long elID { get; set; }
		/// <summary>
		/// installMentAmt is a long, so a fractional amount cannot be held here.
		/// </summary>
		public long installMentAmt { get; set; }
		public int clientID { get; set; }
		public int elPatternID { get; set; }
		public int emailMasterID { get; set; }
        public int partnerID { get; set; }
        public int currencyId { get; set; }
        public string teamId { get; set; }
        public int elInvoicePatternID { get; set; }
    }
}
