/*
 * Bundles an export request's inputs: name, path, an optional date range and partnerID, plus
 * free-text data, output, cc, id and filter fields.
 */
using System;

namespace Project.Models.Model
{
	public class ExportInput
	{
		public string name { get; set; }
		public string path { get; set; }
		public DateTime? fromDate { get; set; }
		public DateTime? toDate { get; set; }
		public int? partnerID { get; set; }
		public string dataTosend { get; set; }
		public string output { get; set; }
		public string ccMembers { get; set; }
		public string id { get; set; }
		public string filterData { get; set; }
	}
}
