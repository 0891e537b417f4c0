/*
 * One currency record with names, code and symbol, plus creation audit fields and a RecordCount.
 */
using System;

namespace Project.Models.Model.Masters
{
	public class MSTCurrency
    {
        public int id { get; set; }
        public string names { get; set; }
        public string code { get; set; }
        public string symbol { get; set; }
        public DateTime createdDateTime { get; set; }
        public Int32 createdBy { get; set; }
        public int RecordCount { get; set; }
    }
}
