namespace WebTicketing.API.Models
{
    /// <summary>
    /// A new or changed access-data entry; an empty ID makes a new one.
    /// </summary>
    public class AccessDataRecord
    {
        public string ID { get; set; }
        public string accessDataGroupCode { get; set; }
        public string SerialNumberId { get; set; }
        public int AccessLevel { get; set; }
        public string User { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
    }
}
