/*
 * One token record: user and role, IP, expiry time and creation time.
 */
using System;

namespace Project.Models.Model
{
	public class tokenDetails
	{
		public long userId { get; set; }
		public int roleId { get; set; }
		public string roleName { get; set; }
		public string ipAddress { get; set; }
		public DateTime expierdDateTime { get; set; }
		/// <summary>
		/// Defaults to the local DateTime.Now when the object is constructed.
		/// </summary>
		public DateTime createdDateTime { get; set; } = DateTime.Now;
				
	}
}
