/*
 * Pairs an additional field's definition with its stored value so both travel together.
 */
using ACS.Radix.Interface;

namespace WebTicketing.API.Models
{
    public class AdditionalFieldVm
    {
        public Zusatzfelderdefinition AdditionalFieldDefinition { get; set; }
        public Zusatzfelder AdditionalFieldValue { get; set; }
    }
}
