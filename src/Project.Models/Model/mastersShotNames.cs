/*
 * Wraps one nested enum of master names and short codes.
 */
namespace Project.Models.Model
{
	public class mastersShotNames
	{
		/// <summary>
		/// Members take integers by position from 0; for example, CURSTP is 10. Inserting a member
		/// shifts every later value.
		/// </summary>
		public enum masteres
		{
			client,
			currency,
			email,
			invoice,
			partner,
			user,
			inputFormat,
			leaveType,
			holiday,
			currencyMaster, CURSTP,
			clientMaster, CLMD,
			emailAccMaster, EMLACC, MSTEmailAccount,
			invoiceMaster, INVTYP,
			partnerMaster, PRTMD,
			userMaster, USESTP, MSTUser, User,
			formatMaster, FORMTYP, MSTInputFormats,
			LEATYP,
			holidayMaster, HOLDTY, MSTHoliday

		}

	}
}
