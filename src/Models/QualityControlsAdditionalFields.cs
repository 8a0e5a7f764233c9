/*
 * Holds the two additional-field values AnlagentypZusfeld and AnlagenzweckZusfeld for one serial
 * number id.
 */
using ACS.Radix.Interface;

namespace WebTicketing.API.Models
{
    public class QualityControlsAdditionalFields
    {
        public string SerialNoId { get; set; }
        public Zusatzfelder AnlagentypZusfeld { get; set; }
        public Zusatzfelder AnlagenzweckZusfeld { get; set; }
    }
}
