/*
 * Input for creating a ticket: customer, contact, destination and serial-number ids, two
 * descriptions, activity type, RegisterKode and a list of classifications.
 */
using System.Collections.Generic;
using System.Web;

namespace WebTicketing.API.Models
{
    public class TicketVM
    {
        public string CustomerId { get; set; }

        public string ContactId { get; set; }
        public string DestinationId { get; set; }
        public string Description { get; set; }
        public string TechnicalDescription { get; set; }
        public string SerialNumberId { get; set; }
        public string ActivityTypeId { get; set; }
        public string RegisterKode { get; set; }
        /// <summary>
        /// May be null or empty; each entry is a ClassificationVM id pair.
        /// </summary>
        public List<ClassificationVM> Classifications { get; set; }
    }
}
