namespace WebTicketing.API.Models
{
    /// <summary>
    /// A new contact; without an address it belongs to the customer's own address.
    /// </summary>
    public class ContactVm
    {
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string Email { get; set; }
        public string Telefon { get; set; }
        public string Adrid { get; set; }
    }
}
