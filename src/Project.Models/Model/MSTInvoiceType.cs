/*
 * One invoice type record: id, names, typeFor, creation audit fields and a RecordCount.
 */
using System;

namespace Project.Models.Model
{
	public class MSTInvoiceType
    {
        public int id { get; set; }
        public string names { get; set; }
        public string typeFor { get; set; }
        public DateTime createdDateTime { get; set; }
        public Int32 createdBy { get; set; }
        public int RecordCount { get; set; }
    }
}
