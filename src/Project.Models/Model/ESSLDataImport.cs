/*
 * Holds one imported log row: an employee name, the log date, and its login and logout times.
 */
using System;

namespace Project.Models.Model
{
	public class ESSLDataImport
	{
		public DateTime logDate { get; set; }
		public string EmployeeName { get; set; }
		public DateTime logInDateTime { get; set; }
		public DateTime logOutDateTime { get; set; }
	}
}
