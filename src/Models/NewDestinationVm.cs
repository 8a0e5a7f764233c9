/*
 * Wraps a DestinationVm with the id of the customer it belongs to.
 */
using System.Web;

namespace WebTicketing.API.Models
{
    public class NewDestinationVm
    {
        public string CustomerId { get; set; }
        public DestinationVm Destination { get; set; }
    }
}
