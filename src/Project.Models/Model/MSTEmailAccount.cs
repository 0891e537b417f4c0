/*
 * Describes one mail account record with address, password, host, port, SSL, active and default
 * flags, plus creation audit fields and a RecordCount.
 */
using System;

namespace Project.Models.Model
{
	public class MSTEmailAccount
    {
        public int id { get; set; }
        public string emailId { get; set; }
        public string passwords { get; set; }
        public string host { get; set; }
        /// <summary>
        /// sendingPort is a string, so any use as a port number needs a parse first.
        /// </summary>
        public string sendingPort { get; set; }
        public bool eableSSL { get; set; }
        public bool isActive { get; set; }
        public bool isDefault { get; set; }
        public DateTime createdDateTime { get; set; }
        public Int32 createdBy { get; set; }
        public int RecordCount { get; set; }
    }
}
