/*
 * One client record: names, addresss, email ids, kindAttnName, giftCityAddress, gstNo, creation
 * audit fields and a RecordCount.
 */
using System;

namespace Project.Models.Model.Masters
{
	public class MSTClient
    {
        public int id { get; set; }
        public string names { get; set; }
        public string addresss { get; set; }
        public string emailIds { get; set; }
        public DateTime createdDateTime { get; set; }
        public Int32 createdBy { get; set; }
        public string kindAttnName { get; set; }

        public int RecordCount { get; set; }

        public string giftCityAddress { get; set; }
        public string gstNo { get; set; }
    }
}
