/*
 * One partner record: names, designation, emailIds and code, creation audit fields, a RecordCount,
 * and two display designation strings, the designation and its prefix.
 */
using System;

namespace Project.Models.Model
{
	public class MSTPartner
    {
        public int id { get; set; }
        public string names { get; set; }
        public string designation { get; set; }
        public string emailIds { get; set; }
        public string code { get; set; }
        public DateTime createdDateTime { get; set; }
        public Int32 createdBy { get; set; }
        public int RecordCount { get; set; }
        public string displayDesignation { get; set; }
        public string displayDesignationPrefix { get; set; }
    }
}
