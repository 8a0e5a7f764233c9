/*
 * One serial-number search hit: identifiers, the linked Artikel and monitoring data, customer,
 * address, contact and project ids, location, several dates, remarks and the quality-control
 * additional fields.
 */
using System;
using ACS.Radix.Interface;

namespace WebTicketing.API.Models
{
    public class SerialNoSearchResult
    {
        public string Snid { get; set; }

        public string Snseriennummer { get; set; }

        public string Snherstellerseriennummer { get; set; }

        /// <summary>
        /// Sninaktiv is a public int field, not a property like every other member here.
        /// </summary>
        public int Sninaktiv;

        public Artikel Artikel { get; set; }

        public SeriennummerMonitoring Monitoring { get; set; }

        public string FirmaID { get; set; }

        public string Kunid { get; set; }

        public string Kzusadrid { get; set; }

        public string Kontaktid { get; set; }

        public string Prjid { get; set; }

        public string Snstandort { get; set; }

        /// <summary>
        /// All date members are non-nullable DateTime, so an absent date shows up as
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime StplsumeingangsdatumFirst { get; set; }

        public DateTime Snherstellergarantieende { get; set; }

        public DateTime Snausgangsdatum { get; set; }

        public DateTime Snkundegarantiestart { get; set; }

        public DateTime Snkundegarantieende { get; set; }

        public string Snkundebemerkung { get; set; }

        public string Snbemerkung { get; set; }

        public DateTime Sngesperrt { get; set; }

        public QualityControlsAdditionalFields AdditionalFields { get; set; }

    }
}
