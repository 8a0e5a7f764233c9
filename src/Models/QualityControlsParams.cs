/*
 * Three id lists for a quality-control query; any of them may be null.
 */
using System.Collections.Generic;

namespace WebTicketing.API.Models
{
    public class QualityControlsParams
    {
        public List<string> ActivityIds { get; set; }
        public List<string> SnIds { get; set; }
        public List<string> ArtIds { get; set; }
    }
}
