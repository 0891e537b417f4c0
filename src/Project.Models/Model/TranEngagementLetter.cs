/*
 * Carries one el: keys, fees, installments, team ids, reminder and expiry dates, document file
 * contents and names, and display names such as client, partner, currency and pattern. Most keys
 * are nullable, so a partly filled record can still bind.
 */
using System;

namespace Project.Models.Model
{
	public class TranEngagementLetter
	{
		public long elID { get; set; }
		public long? elautoID { get; set; }
		public DateTime? elDate { get; set; }

		public int? clientID { get; set; }
		public int? elPatternID { get; set; }
		public int? emailMasterID { get; set; }
        public int? partnerID { get; set; }
		public decimal? totalFees { get; set; }
		public int? noOfInstallments { get; set; }

		public string ccMembers { get; set; }

		public string wordInputSection { get; set; }

		public int? currencyId { get; set; }

		public DateTime? expiryDate { get; set; }
		/// <summary>
		/// financilId and modifiedDate are non-nullable, so unset values read 0 and
		/// DateTime.MinValue.
		/// </summary>
		public int financilId { get; set; }
        public DateTime modifiedDate { get; set; }

        public string teamIds { get; set; }
		/// <summary>
		/// teamIds and installMentJson carry teams and installments as single strings rather than
		/// lists.
		/// </summary>
		public string installMentJson { get; set; }
		public string clientName { get; set; }
		public string partnerName { get; set; }
		public string currencyName { get; set; }

		public string currencySymbol { get; set; }

		public string patternName { get; set; }

		public string elTextNo { get; set; }

		public DateTime? reminderDate { get; set; }
		public string remarksAny { get; set; }

		public string clientEmail { get; set; }
		public string clientAddress { get; set; }

		public int? elInvoicePatternID { get; set; }

		public int RecordCount { get; set; }

		/// <summary>
		/// The file-present flags are nullable, so an unset value differs from false.
		/// </summary>
		public bool? isWordFilePresent { get; set; }
		public bool? isPDFFilePresent { get; set; }

		public string elWordFile { get; set; }
		public string elPDFFile { get; set; }


		public string elWordFileName { get; set; }
		public string elPDFFileName { get; set; }

		public bool isFileModified { get; set; }




	}
}
