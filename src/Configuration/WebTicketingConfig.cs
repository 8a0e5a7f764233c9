/*
 * Defines the web ticketing settings as string and bool properties, and tells the configuration
 * mapper how three of them pick their values from Radix database tables. Each AddRule in
 * SetMappings ties one property to a table and turns every row into a ValueInfo made of the stored
 * id and a display text, with optional filtering and ordering. The remaining properties get no
 * mapping rule here.
 */
using System.Linq;
using IM.Lib.Configuration;
using IM.Lib.Configuration.Mappings;
using RadixService;

namespace WebTicketing.API.Configuration
{
    public class WebTicketingConfig : IMapping<WebTicketingConfig>
    {
        public WebTicketingConfig()
        {
            // The property is text, so the default is the string "365"; code that needs a number
            // has to convert it.
            ExpirationTokenInDays = "365";
        }

        [Description("ID_WS_ZUSATZFELDDEF_ANLAGETYP")]
        public string AnlagentypZusfeldDefId { get; set; }
        public string AnlagenzweckZusfeldDefId { get; set; }
        public string ExpirationTokenInDays { get; set; }
        public string RadixZustandKodeZuBearbeiten { get; set; }
        public string RadixZustandKodeInBearbeitung { get; set; }
        public string NewActivityCollaboratorList { get; set; }
        public string ActivityPlanningCollaboratorList { get; set; }
        public bool ShowSerialNumberHistoricalTicketsClosingDate { get; set; }
        public string RadixZustandKodeInKontrolle { get; set; }
        public bool NurAktivitaetenInBearbeitung { get; set; }
        public string VertragMonateWarnung { get; set; }
        public string TelefonPrefix { get; set; }
        public string KeineAbfrageErsatzteilZuArtikelstamm { get; set; }
        public bool ShowCalcButton { get; set; }
        public bool SparePartsServerSideSearch { get; set; }
        public string ShowTicketClassification { get; set; }
        public bool ShowUnavailableSparePartItems { get; set; }
        public bool LieferadresseEmptyAsAddress { get; set; }
        public bool AddEmailOfTicketContact { get; set; }
        public string GoogleMapsApiKeySection { get; set; }
        public string GoogleMapsApiKeyLabel { get; set; }
        public string ExpensesSettingKey { get; set; }
        public string UsersDropDownSettingKey { get; set; }
        public string TimeCodesHiddenInActivityClosingSummary { get; set; }
        public bool SnDetailFunctionality { get; set; }

        public void SetMappings(MappingsBuilder<WebTicketingConfig> map)
        {
            // Offers additional-field definitions whose type code equals 18, ordered by code; the
            // display text joins code and label, so code "A1" with label "Pump" shows as "A1 -
            // Pump", while the field definition id is what gets stored.
            map.AddRule(q => q.AnlagentypZusfeldDefId).ToRadixDbObject<TZusatzfelderdef>(q => new ValueInfo(q.Zusfelddefid, q.Zusfelddefkode + " - " + q.Zusfelddefbezeichnung1)).Filter(q => q.Zusfelddeftyp == 18).OrderBy(q => q.Zusfelddefkode);
            // Uses the same filter and order as the rule above, but the display text is the code
            // alone.
            map.AddRule(q => q.AnlagenzweckZusfeldDefId).ToRadixDbObject<TZusatzfelderdef>(q => new ValueInfo(q.Zusfelddefid, q.Zusfelddefkode)).Filter(q => q.Zusfelddeftyp == 18).OrderBy(q => q.Zusfelddefkode);
            // Lists service states with no filter; the state code is both the stored value and the
            // sort key, and the first label is shown.
            map.AddRule(q => q.RadixZustandKodeZuBearbeiten).ToRadixDbObject<TSmzustaende>(q => new ValueInfo(q.Smzustandkode, q.Smzustandbezeichnung1)).OrderBy(q => q.Smzustandkode);
        }
    }
}
