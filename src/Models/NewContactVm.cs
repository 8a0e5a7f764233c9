/*
 * Wraps a ContactVm with the id of the customer it belongs to.
 */
namespace WebTicketing.API.Models
{
    public class NewContactVm
    {
        public string CustomerId { get; set; }
        public ContactVm Contact { get; set; }
    }
}
