namespace Project.Models.Model
{
	public class mastersShotNames
	{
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
			holiday

		}

	}
}
