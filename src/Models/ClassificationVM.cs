/*
 * One classification entry as a pair of ids, listed in TicketVM.Classifications.
 */
namespace WebTicketing.API.Models
{
    public class ClassificationVM
    {
        public string Kladefid { get; set; }
        public string Klaid { get; set; }
    }
}
