/*
 * A single address string to which a report is sent.
 */
namespace WebTicketing.API.Models
{
    public class ReportSendingAddressVm
    {
        public string EmailFax { get; set; }
    }
}
