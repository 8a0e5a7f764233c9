// Stand-in for the ERP's table classes in RadixService, which can't be had: the rows of the
// additional-field definitions and of the activity states.
namespace RadixService
{
    public class TZusatzfelderdef
    {
        public string Zusfelddefid { get; set; }
        public string Zusfelddefkode { get; set; }
        public string Zusfelddefbezeichnung1 { get; set; }
        public int Zusfelddeftyp { get; set; }
        /// <summary>TICKET or SERIENNUMMER: whose fields these are.</summary>
        public string Zusfelddeftabelle { get; set; }
    }

    public class TSmzustaende
    {
        public string Smzustandkode { get; set; }
        public string Smzustandbezeichnung1 { get; set; }
    }
}
