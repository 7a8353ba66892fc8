/*
 * Visit request record for sqlite-net covering the request, the response, the scheduled visit, the
 * user's opinion, the stage and the sending status.
 */
using SQLite;
using System;

namespace Prirovo.Models
{
    public class VisitRequest
    {
        public VisitRequest()
        {
        }

        /// <summary>
        /// Inserting a request with Id 0 lets SQLite assign the next id.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }
        public int VisitNumber { get; set; }
        public string VisitType { get; set; }
        public string Subject { get; set; }
        public string RequestDetails { get; set; }
        public string ImageNames { get; set; }
        public DateTime RequestedDate { get; set; }
        public DateTime ResponceDateTime { get; set; }
        public DateTime VisitDate { get; set; }
        public string ClosedMessage { get; set; }
        public string Opinion { get; set; }
        public string OpinionRate { get; set; }
        public string Stage { get; set; }
        public string RequesterId { get; set; }
        public DateTime RequestDate { get; set; }

        /// <summary>
        /// Ignore keeps this object-typed property out of the table, so it is never stored or
        /// loaded.
        /// </summary>
        [Ignore]
        public object FreshServiceTicket { get; set; }
        public string SendingStatus { get; set; }
    }


}
