/*
 * A note record holding its ids, a date, a user id, an employee code and the text.
 */
using System;

namespace WebTicketing.API.Models
{
    public class NoteVm
    {
        public string Smnotizid { get; set; }

        public string Tckid { get; set; }

        public string Aktid { get; set; }

        /// <summary>
        /// Datum is a non-nullable DateTime, so a missing value reads as DateTime.MinValue.
        /// </summary>
        public DateTime Datum { get; set; }

        public string Benid { get; set; }

        public string Mitarbkode { get; set; }

        public string Notiz { get; set; }
    }
}
