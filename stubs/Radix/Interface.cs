// Stand-in for the ERP's interface library ACS.Radix.Interface, which can't be had: the row and
// transfer classes with the members that the web service's callers and its data logic use.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ACS.Radix.Interface.Common
{
    public class ResultInfo
    {
        public bool ResultOK { get; set; }
        public string Exceptionmessage { get; set; }
    }

    /// <summary>The numeric id of a user: read as a decimal, and handed on as a string.</summary>
    [JsonConverter(typeof(BenutzerIdConverter))]
    public struct BenutzerId
    {
        public decimal Value;
        public static implicit operator decimal(BenutzerId id) => id.Value;
        public static implicit operator string(BenutzerId id) => id.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static implicit operator BenutzerId(decimal value) => new BenutzerId { Value = value };
        public override string ToString() => (string)this;
    }

    public class BenutzerIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(BenutzerId);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => (BenutzerId)Convert.ToDecimal(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((BenutzerId)value).Value);
    }

    public enum SNDetArtikelTyp { Zubehoer = 0, Ersatzteil = 1 }
}

namespace ACS.Radix.Interface
{
    using ACS.Radix.Interface.Common;

    public enum Zustandstatusenum { InArbeit = 0, Abschliessen = 1, Verifiziert = 2, Kannfakturiert = 3, Abgeschlossen = 4 }

    public enum Infoboxtyp { Ticket = 0, Aktivitaet = 1, Artikel = 2, Seriennummer = 3, Kunde = 4 }

    public class UserContext
    {
        public string UserCode { get; set; }
        public decimal UserID { get; set; }
    }

    public class Benutzer
    {
        public BenutzerId ID { get; set; }
        public string Kode { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Mitarbid { get; set; }
        public string Firmaid { get; set; }
        public bool ZeitenBearbeiten { get; set; }
        public bool KontaktAdresseBearbeiten { get; set; }
        public bool AktivitaetPlanen { get; set; }
        public decimal Zugriffsstufe { get; set; }
    }

    public class Benutzerpasswort
    {
        public decimal Benid { get; set; }
        public string Passwort { get; set; }
    }

    public class Benutzerlizenzen
    {
        public decimal Benid { get; set; }
        public string Modul { get; set; }
    }

    public class Mitarbeiter
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string Email { get; set; }
        public string Teamid { get; set; }
        public string Depotid { get; set; }
    }

    public class Firmen
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
    }

    public class Radixeinstellung
    {
        public decimal Benid { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class Zeit
    {
        public string ID { get; set; }
        public string Aktid { get; set; }
        public string Mitarbid { get; set; }
        public DateTime Beginn { get; set; }
        public DateTime? Ende { get; set; }
        public bool Fahrzeit { get; set; }
        public string Zeitkode { get; set; }
        public string Smfakturierartid { get; set; }
        public string Bemerkung { get; set; }
    }

    public class Ticket
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Kunid { get; set; }
        public string Kontaktid { get; set; }
        public string Kzusadrid { get; set; }
        public string Snid { get; set; }
        public string Registerkode { get; set; }
        public string Beschreibung { get; set; }
        public string Technischebeschreibung { get; set; }
        public DateTime Datumannahme { get; set; }
        public DateTime Datum { get; set; }
        public Zustandstatusenum Zustandstatus { get; set; }
        public List<Aktivitaet> Aktivitaeten { get; set; }
        public List<Ticketartikel> Ticketartikel { get; set; }
        public List<Ticketklassifizierung> Klassifizierungen { get; set; }
    }

    public class Aktivitaet
    {
        public string ID { get; set; }
        public string Tckid { get; set; }
        public string Aktartid { get; set; }
        public string Mitarbid { get; set; }
        public string Beschreibung { get; set; }
        public DateTime Plandatumzeit { get; set; }
        public DateTime Abschlussdatum { get; set; }
        public string Smzustandkode { get; set; }
        public Zustandstatusenum Zustandstatus { get; set; }
        public string Technischenotizneuesticket { get; set; }
        public string Mitarbidneuesticket { get; set; }
    }

    public class Aktivitaetenart
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Smfakturierart
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Ticketregister
    {
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Ticketartikel
    {
        public string ID { get; set; }
        public string Tckid { get; set; }
        public string Snid { get; set; }
        public string Seriennummer { get; set; }
        public string Artid { get; set; }
        public string Herstellerseriennummer { get; set; }
        public string Bemerkung { get; set; }
    }

    public class Klassifizierungsdefinition
    {
        public string Kladefid { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Klassifizierung
    {
        public string Klaid { get; set; }
        public string Kladefid { get; set; }
        public string Sprid { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Ticketklassifizierung
    {
        public string ID { get; set; }
        public string Tckid { get; set; }
        public string Kladefid { get; set; }
        public string Klaid { get; set; }
    }

    public class Emailjob
    {
        public string ID { get; set; }
        public string Tckid { get; set; }
        public string Aktid { get; set; }
        public string Reportid { get; set; }
        public string Adressen { get; set; }
        public string Benutzer { get; set; }
        public DateTime Datum { get; set; }
    }

    public class Nachricht
    {
        public string ID { get; set; }
        public string Mitarbid { get; set; }
        public string Benid { get; set; }
        public string Absenderbenid { get; set; }
        public string Text { get; set; }
        public DateTime Datum { get; set; }
    }

    public class Kunde
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Name { get; set; }
        public string Adrid { get; set; }
        public string Firmaid { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
    }

    public class Kontakt
    {
        public string ID { get; set; }
        public string Kunid { get; set; }
        public string Adrid { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string Email { get; set; }
        public string Telefon { get; set; }
        public int Inaktiv { get; set; }
    }

    public class Lieferadresse
    {
        public string ID { get; set; }
        public string Kunid { get; set; }
        public string Adrid { get; set; }
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        public string Land { get; set; }
    }

    public class Land
    {
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Waehrung
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Zugriffsdatengruppe
    {
        public string Kzdgrpid { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Benutzerzugriffsgruppe
    {
        public decimal Benid { get; set; }
        public string Kzdgrpid { get; set; }
    }

    public class Zugriffsdaten
    {
        public string ID { get; set; }
        public string Kunid { get; set; }
        public string Snid { get; set; }
        public string Kzdgrpid { get; set; }
        public string Benutzername { get; set; }
        public string Passwort { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public string Beschreibung { get; set; }
        public string Beschreibung2 { get; set; }
        public int Zugriffsstufe { get; set; }
        public DateTime Geaendert { get; set; }
        public string Geaendertvon { get; set; }
    }

    public class Artikel
    {
        public string ID { get; set; }
        public string Artkode { get; set; }
        public string Artbezeichnung { get; set; }
        public string Artsuchtext { get; set; }
        public bool Ersatzteil { get; set; }
        public string Masseinheitid { get; set; }
        public List<Artikeltext> Artikeltexte { get; set; }
    }

    public class Artikeltext
    {
        public string Sprid { get; set; }
        public string Text { get; set; }
    }

    public class Artikelpreis
    {
        public string Artid { get; set; }
        public string Waehrungid { get; set; }
        public decimal Preis { get; set; }
        public DateTime Gueltigab { get; set; }
    }

    public class Masseinheiten
    {
        public string ID { get; set; }
        public string Sprid { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Seriennummer
    {
        public string Snid { get; set; }
        public string Snseriennummer { get; set; }
        public string Snherstellerseriennummer { get; set; }
        public int Sninaktiv { get; set; }
        public string Artid { get; set; }
        public Artikel Artikel { get; set; }
        public SeriennummerMonitoring Monitoring { get; set; }
        public string FirmaID { get; set; }
        public string Kunid { get; set; }
        public string Kzusadrid { get; set; }
        public string Kontaktid { get; set; }
        public string Prjid { get; set; }
        public string Snstandort { get; set; }
        public DateTime StplsumeingangsdatumFirst { get; set; }
        public DateTime Snherstellergarantieende { get; set; }
        public DateTime Snausgangsdatum { get; set; }
        public DateTime Snkundegarantiestart { get; set; }
        public DateTime Snkundegarantieende { get; set; }
        public string Snkundebemerkung { get; set; }
        public string Snbemerkung { get; set; }
        public DateTime Sngesperrt { get; set; }
    }

    public class SeriennummerMonitoring
    {
        public bool Aktiv { get; set; }
        public DateTime Letztemeldung { get; set; }
    }

    public class SnDetails
    {
        public string ID { get; set; }
        public string Snid { get; set; }
        public string Artid { get; set; }
        public decimal Menge { get; set; }
        public int SnDetArtType { get; set; }
        public string Bemerkung { get; set; }
    }

    public class SeriennummerDetail : SnDetails
    {
        public string Artkode { get; set; }
        public string Artbezeichnung { get; set; }
    }

    public class Seriennummerzaehler
    {
        public string ID { get; set; }
        public string Snid { get; set; }
        public string Bezeichnung { get; set; }
        public string Einheit { get; set; }
        public DateTime Datum { get; set; }
        public double Stand { get; set; }
        public string Bemerkung { get; set; }
        public List<object> Zaehlerstaende { get; set; }
    }

    public class SeriennummerVertrag
    {
        public string ID { get; set; }
        public string Snid { get; set; }
        public string Kunid { get; set; }
        public string Vertragsnummer { get; set; }
        public string Sprid { get; set; }
        public string Bezeichnung { get; set; }
        public DateTime Beginn { get; set; }
        public DateTime Ende { get; set; }
    }

    public class SeriennummerWartung
    {
        public string ID { get; set; }
        public string Snid { get; set; }
        public string Sprid { get; set; }
        public string Bezeichnung { get; set; }
        public DateTime Letzte { get; set; }
        public DateTime Naechste { get; set; }
    }

    public class Zusatzfelder
    {
        public string ID { get; set; }
        public string Dokid { get; set; }
        public Zusatzfelderdefinition Zusatzfelderdefinition { get; set; }
        public string Wert { get; set; }
    }

    public class Zusatzfelderdefinition
    {
        public string ZusFeldDefId { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
        public int Typ { get; set; }
    }

    public class Zusatzfelderdefinitiondetail
    {
        public string ID { get; set; }
        public string ZusFeldDefId { get; set; }
        public string Wert { get; set; }
    }

    public class Depot
    {
        public string ID { get; set; }
        public string Depotkode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Lagerbestand
    {
        public string Depotid { get; set; }
        public string Artid { get; set; }
        public decimal Menge { get; set; }
    }

    public class Ersatzteil
    {
        public string Artid { get; set; }
        public string Artkode { get; set; }
        public string Artbezeichnung { get; set; }
        public string Depotid { get; set; }
        public decimal Bestand { get; set; }
        public decimal Menge { get; set; }
    }

    public class BuchenErsatzteil
    {
        public string ID { get; set; }
        public string Tckid { get; set; }
        public string Aktid { get; set; }
        public string Artid { get; set; }
        public string Depotid { get; set; }
        public string Snid { get; set; }
        public decimal Menge { get; set; }
        public string Mitarbid { get; set; }
        public DateTime Datum { get; set; }
        public string Artbezeichnung { get; set; }
    }

    public class Qualitaetskontrolle
    {
        public string ID { get; set; }
        public string Aktid { get; set; }
        public string Snid { get; set; }
        public string Artid { get; set; }
        public string Qualmerkid { get; set; }
        public string Wert { get; set; }
        public DateTime Datum { get; set; }
        public string Benutzer { get; set; }
    }

    public class Qualitaetsmerkmal
    {
        public string Qualmerkid { get; set; }
        public string Bezeichnung { get; set; }
        public List<Qualitaetssollwert> Sollwerte { get; set; }
    }

    public class Qualitaetssollwert
    {
        public string Artid { get; set; }
        public string Klaid { get; set; }
        public string Sollwert { get; set; }
    }

    public class ArtikelQualitaetsmerkmale
    {
        public string Aktid { get; set; }
        public string Artid { get; set; }
        public string Klaid_Tck { get; set; }
        public List<Qualitaetsmerkmal> Qualitaetsmerkmale { get; set; }
    }

    public class Infoboxdatei
    {
        public string ID { get; set; }
        public Infoboxtyp Typ { get; set; }
        public string Bezugid { get; set; }
        public int Verzeichnis { get; set; }
        public string Dateiname { get; set; }
        public int Groesse { get; set; }
        public DateTime Datum { get; set; }
        public string Benutzer { get; set; }
        public string Inhalt { get; set; }
    }

    public class Mitarbeiterspesen
    {
        public string ID { get; set; }
        public string Mitarbid { get; set; }
        public DateTime Datum { get; set; }
        public string Spesenartid { get; set; }
        public string Zahlmittelid { get; set; }
        public string Waehrungid { get; set; }
        public decimal Betrag { get; set; }
        public string Bemerkung { get; set; }
    }

    public class Mitarbeiterspesenart
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }

    public class Mitarbeiterspesenzahlmittel
    {
        public string ID { get; set; }
        public string Kode { get; set; }
        public string Bezeichnung { get; set; }
    }
}

namespace ACS.Radix.Interface
{
    /// <summary>The last serial number handed out for an article.</summary>
    public class Seriennummernkreis
    {
        public string Artid { get; set; }
        public int Letzte { get; set; }
    }
}
