/*
 * User name plus the travel start or stop time as an unparsed string.
 */
namespace WebTicketing.API.Models
{
    public class StartStopTravelTimeModel
    {
        public string UserName { get; set; }
        public string StartStopTravelDateString { get; set; }
    }
}
