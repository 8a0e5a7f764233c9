/*
 * Criteria for an article search: the strings are filter values, and the three bools narrow the
 * result further.
 */
namespace WebTicketing.API.Models
{
    public class ArticleFilter
    {
        public string Firmaid { get; set; }

        public string Artid { get; set; }

        public string Artkode { get; set; }

        public string Artsuchtext { get; set; }

        public string Artmodell { get; set; }

        public string Fulltextfilter { get; set; }

        public bool nurGeraete { get; set; }

        public string Klaid { get; set; }

        public bool Artauslaufartikel { get; set; }

        public bool Nurmitseriennummer { get; set; }

    }
}
