/*
 * Search input: a free search term limited by customer and KZusAdrId.
 */
using System.Web;

namespace WebTicketing.API.Models
{
    public class SerialNoSearchVm
    {
        public string CustomerId { get; set; }
        public string KZusAdrId { get; set; }
        public string SearchTerm { get; set; }
    }
}
