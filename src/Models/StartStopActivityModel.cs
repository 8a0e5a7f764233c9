/*
 * Activity id plus the start or stop time as an unparsed string.
 */
namespace WebTicketing.API.Models
{
    public class StartStopActivityModel
    {
        public string ActivityId { get; set; }
        public string StartStopDateString { get; set; }
    }
}
