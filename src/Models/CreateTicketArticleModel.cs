/*
 * Input for creating a ticket article: ticket, serial-number and article ids plus the
 * InSeriennummer, InHerstellerseriennummer and InBemerkung strings, each prefixed with In.
 */
namespace WebTicketing.API.Models
{
    public class CreateTicketArticleModel
    {
        public string InTckID { get; set; }
        public string InSnID { get; set; }
        public string InSeriennummer { get; set; }
        public string InArtID { get; set; }
        public string InHerstellerseriennummer { get; set; }
        public string InBemerkung { get; set; }
    }
}
