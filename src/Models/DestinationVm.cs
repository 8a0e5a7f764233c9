namespace WebTicketing.API.Models
{
    /// <summary>
    /// A new delivery address of a customer.
    /// </summary>
    public class DestinationVm
    {
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        public string Land { get; set; }
    }
}
