/*
 * Carries the input for closing a ticket activity: status type, a new note and employee, a
 * signature name and the report addresses as one string.
 */
namespace WebTicketing.API.Models
{
    public class ActivityClosingVm
    {
        public string ActivityId { get; set; }
        public string TicketId { get; set; }
        public string StatusType { get; set; }
        public string NewActivityNote { get; set; }
        public string NewActivityMitarbeiter { get; set; }
        public string SignatureName { get; set; }
        public string ReportAddresses { get; set; }
    }
}
