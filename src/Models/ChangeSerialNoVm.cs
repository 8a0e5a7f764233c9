/*
 * Identifies a ticket article and the serial number to assign to it.
 */
namespace WebTicketing.API.Models
{
    public class ChangeSerialNoVm
    {
        public string TicketId { get; set; }
        public string TicketArticleId { get; set; }
        public string SerialNoId { get; set; }
    }
}
