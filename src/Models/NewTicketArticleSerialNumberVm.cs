/*
 * Input for attaching a serial number to an article on a ticket: ticket, ticket-article and
 * article ids, both serial numbers and a description.
 */
using System.Web;

namespace WebTicketing.API.Models
{
    public class NewTicketArticleSerialNumberVm
    {
        public string TicketId { get; set; }
        public string TicketArticleId { get; set; }
        public string ArticleId { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturerSerialNumber { get; set; }
        public string Description { get; set; }
    }
}
