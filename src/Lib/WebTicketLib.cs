/*
 * Reads and writes the ERP's records through the shared RadixDatabase instance, with settings from
 * the web-ticketing configuration. Most methods turn the caller's user name into a Benutzer and
 * then its Mitarbeiter, and filter by that employee's id, team, depot or company. Creating a
 * ticket also inserts its first activity, and saving a ticket walks its activities, which may
 * close the ticket or open a follow-up one. Booking a spare part lowers the depot's stock and
 * deleting the booking raises it again. Access-data passwords are stored AES-encrypted under a key
 * hashed from the appSetting AccessDataKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ACS.Radix;
using ACS.Radix.Interface;
using ACS.Radix.Interface.Common;
using RadixService;
using WebTicketing.API.Configuration;
using WebTicketing.API.Models;

namespace WebTicketing.API.Lib
{
    /// <summary>
    /// The data logic of the web service over the ERP's database.
    /// </summary>
    public static class WebTicketLib
    {
        /// <summary>
        /// Table names that tie additional-field definitions to tickets and to serial numbers;
        /// AdditionalFieldDefinitions compares them with Zusfelddeftabelle exactly, case included.
        /// </summary>
        private const string TicketFields = "TICKET";
        private const string SerialNumberFields = "SERIENNUMMER";

        /// <summary>
        /// Every access in this class goes through this one shared instance.
        /// </summary>
        private static RadixDatabase Db => RadixDatabase.Instance;

        /// <summary>
        /// Evaluated on each use, so every call reads the configuration anew instead of holding a
        /// copy in this class.
        /// </summary>
        private static WebTicketingConfig Config => AcsSettings.Settings.WebTicketingConfig;

        /// <summary>
        /// One row of a ticket list: the ticket with its first planned activity in the state asked for.
        /// </summary>
        public class TTicketAnzeige
        {
            public string ID { get; set; }
            public string Kode { get; set; }
            /// <summary>
            /// Id of the earliest-planned activity among those of the ticket in the state asked
            /// for, not of any activity of the ticket.
            /// </summary>
            public string Aktid { get; set; }
            public string Kunde { get; set; }
            public string Beschreibung { get; set; }
            public DateTime Datumannahme { get; set; }
            /// <summary>
            /// Plan date for display as day.month.year hours:minutes; this form does not sort in
            /// time order as text.
            /// </summary>
            public string Plandatumzeit { get; set; }
            /// <summary>
            /// The same moment as yyyyMMddHHmm, so sorting these strings as text orders the rows by
            /// time.
            /// </summary>
            public string PlandatumzeitSort { get; set; }
        }

        #region User and employee

        /// <summary>
        /// The user code is matched exactly here, with no trimming or case folding, unlike GetUser.
        /// Unknown user and wrong password give the same message.
        /// </summary>
        public static ResultInfo LoginMitarbeiter(string userName, string password)
        {
            Benutzer user = Db.Get<Benutzer>(b => b.Kode == userName);
            if (user == null || Db.Get<Benutzerpasswort>(p => p.Benid == user.ID)?.Passwort != password)
            {
                return new ResultInfo { ResultOK = false, Exceptionmessage = "Unknown user or wrong password." };
            }
            return new ResultInfo { ResultOK = true };
        }

        /// <summary>
        /// The name is trimmed and compared without case, so " ADMIN " finds the code "admin".
        /// </summary>
        public static Benutzer GetUser(string userName) =>
            Db.Get<Benutzer>(b => string.Equals(b.Kode, userName?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Null when no user matches; otherwise the employee that the user's Mitarbid points at,
        /// which can itself be null.
        /// </summary>
        public static Mitarbeiter GetMitarbeiterForUsername(string userName)
        {
            Benutzer user = GetUser(userName);
            return user == null ? null : Db.Get<Mitarbeiter>(m => m.ID == user.Mitarbid);
        }

        /// <summary>
        /// The null check sits inside the predicate, so an unknown user yields an empty list
        /// instead of an exception.
        /// </summary>
        public static List<Benutzerlizenzen> GetUserLicenses(string userName)
        {
            Benutzer user = GetUser(userName);
            return Db.Query<Benutzerlizenzen>(l => user != null && l.Benid == user.ID);
        }

        /// <summary>
        /// True as soon as any user has a license row for the module; no particular user is looked
        /// at.
        /// </summary>
        public static bool IsModuleActive(string module) => Db.Query<Benutzerlizenzen>(l => l.Modul == module).Any();

        /// <summary>
        /// A given firmaId wins; only when it is null does the user's company apply. An empty
        /// string is kept as given.
        /// </summary>
        public static Firmen GetCompanyData(string firmaId, string userName)
        {
            string id = firmaId ?? GetUser(userName)?.Firmaid;
            return Db.Get<Firmen>(f => f.ID == id);
        }

        /// <summary>
        /// Unknown user ids give false here and in the next method, and access level 0 below.
        /// </summary>
        public static bool CanUserEditDeleteTimes(decimal userId) => Db.Get<Benutzer>(b => b.ID == userId)?.ZeitenBearbeiten ?? false;

        public static bool CanUserEditContactAndAddress(decimal userId) => Db.Get<Benutzer>(b => b.ID == userId)?.KontaktAdresseBearbeiten ?? false;

        public static decimal GetUserAccessLevel(decimal userId) => Db.Get<Benutzer>(b => b.ID == userId)?.Zugriffsstufe ?? 0;

        /// <summary>
        /// Rows are keyed by user id and key; GetValueFromConfiguration reads the general rows with
        /// user id 0.
        /// </summary>
        public static Radixeinstellung GetUserSetting(decimal userId, string key) =>
            Db.Get<Radixeinstellung>(e => e.Benid == userId && e.Key == key);

        /// <summary>
        /// The employees whose codes the user's setting UsersDropDownSettingKey lists (separated by
        /// ';'); all employees where the user has no such setting.
        /// </summary>
        public static List<Mitarbeiter> GetDropDownUsers(decimal userId)
        {
            // Example: a value "AB; CD;" splits into "AB", "CD" and an empty entry, and only
            // employees whose code is exactly AB or CD remain; the empty entry matches only an
            // employee with an empty code.
            string codes = GetUserSetting(userId, Config.UsersDropDownSettingKey)?.Value;
            if (string.IsNullOrWhiteSpace(codes))
            {
                // A missing setting or a blank value means no restriction.
                return GetMitarbeiterlist();
            }
            var list = codes.Split(';').Select(c => c.Trim()).ToList();
            return GetMitarbeiterlist().Where(m => list.Contains(m.Kode)).ToList();
        }

        /// <summary>
        /// The employees that a list setting chooses: ALL every employee, TEAM those of the team
        /// given or else of the user's team, anything else the user's own employee.
        /// </summary>
        public static List<Mitarbeiter> GetCollaboratorList(decimal userId, string teamId, string listSetting)
        {
            Benutzer user = Db.Get<Benutzer>(b => b.ID == userId);
            // Null, padding and case are evened out, so " team " picks the TEAM branch and null
            // falls to the default.
            switch ((listSetting ?? "").Trim().ToUpper())
            {
                case "ALL":
                    return GetMitarbeiterlist();
                case "TEAM":
                    // Only the user's code and id are passed on; the code is what finds the user's
                    // team when teamId is empty.
                    return GetCollaboratorsForTeam(teamId, new UserContext { UserCode = user.Kode, UserID = user.ID });
                default:
                    // A query rather than a single get, so the one employee comes back as a list
                    // like the other branches.
                    return Db.Query<Mitarbeiter>(m => m.ID == user.Mitarbid);
            }
        }

        /// <summary>The employees of the team, or of the user's own team where none is given.</summary>
        public static List<Mitarbeiter> GetCollaboratorsForTeam(string teamId, UserContext uc)
        {
            if (string.IsNullOrEmpty(teamId))
            {
                // Null and empty teamId both fall back; a user without employee leaves teamId
                // null, and the query then matches employees whose Teamid is null.
                teamId = GetMitarbeiterForUsername(uc.UserCode)?.Teamid;
            }
            return Db.Query<Mitarbeiter>(m => m.Teamid == teamId).OrderBy(m => m.Nachname).ToList();
        }

        /// <summary>
        /// Every employee, ordered by last name; the base of the ALL and drop-down lists.
        /// </summary>
        public static List<Mitarbeiter> GetMitarbeiterlist() => Db.Query<Mitarbeiter>().OrderBy(m => m.Nachname).ToList();

        #endregion

        #region Settings

        /// <summary>A value of the ERP's general settings (the rows of no user).</summary>
        public static string GetValueFromConfiguration(string key) => Db.Get<Radixeinstellung>(e => e.Benid == 0 && e.Key == key)?.Value;

        /// <summary>
        /// Only the exact value 1 after trimming turns it on; a missing setting, "true" or "01" do
        /// not.
        /// </summary>
        public static bool ShowTimesInSummary() => GetValueFromConfiguration("ShowTimesInSummary")?.Trim() == "1";

        public static bool ShowAddEmailOfTicketContact() => Config.AddEmailOfTicketContact;

        /// <summary>
        /// Unlike GetValueFromConfiguration, this also matches the section, both section and key
        /// coming from the configuration.
        /// </summary>
        public static string GetGoogleMapsApiKey() =>
            Db.Get<Radixeinstellung>(e => e.Benid == 0 && e.Section == Config.GoogleMapsApiKeySection && e.Key == Config.GoogleMapsApiKeyLabel)?.Value;

        #endregion

        #region Times

        /// <summary>
        /// An open activity time is a row of the employee without an end and not marked as travel;
        /// the lookup answers a single such row.
        /// </summary>
        public static Zeit GetOffeneAktivitaet(string userName)
        {
            Mitarbeiter mitarbeiter = GetMitarbeiterForUsername(userName);
            return mitarbeiter == null ? null : Db.Get<Zeit>(z => z.Mitarbid == mitarbeiter.ID && !z.Fahrzeit && z.Ende == null);
        }

        /// <summary>
        /// The open travel row of the employee; StartFahrzeit uses it to decide whether to insert.
        /// </summary>
        public static Zeit GetOffeneFahrzeit(Mitarbeiter mitarbeiter) => Db.Get<Zeit>(z => z.Mitarbid == mitarbeiter.ID && z.Fahrzeit && z.Ende == null);

        public static void StartFahrzeit(Mitarbeiter mitarbeiter, DateTime start)
        {
            // Starting while travel is already open does nothing, so the first start time stays.
            if (GetOffeneFahrzeit(mitarbeiter) == null)
            {
                Db.Insert(new Zeit { ID = Db.NewId(), Mitarbid = mitarbeiter.ID, Beginn = start, Fahrzeit = true });
            }
        }

        /// <summary>
        /// Sets the end on the employee's open travel rows that the predicate matches; with none
        /// open nothing changes.
        /// </summary>
        public static void StopFahrzeit(Mitarbeiter mitarbeiter, DateTime stop) =>
            Db.Update<Zeit>(z => z.Mitarbid == mitarbeiter.ID && z.Fahrzeit && z.Ende == null, z => z.Ende = stop);

        /// <summary>
        /// Inserts without looking for an open activity time, so an employee can have several open
        /// ones; StopAktivitaet sets the end on those its predicate matches.
        /// </summary>
        public static void StartAktivitaet(string aktId, Mitarbeiter mitarbeiter, DateTime start) =>
            Db.Insert(new Zeit { ID = Db.NewId(), Aktid = aktId, Mitarbid = mitarbeiter.ID, Beginn = start });

        /// <summary>
        /// Ends the open activity times only; open travel time is left running.
        /// </summary>
        public static void StopAktivitaet(Mitarbeiter mitarbeiter, DateTime stop) =>
            Db.Update<Zeit>(z => z.Mitarbid == mitarbeiter.ID && !z.Fahrzeit && z.Ende == null, z => z.Ende = stop);

        /// <summary>
        /// All times of the activity, earliest start first.
        /// </summary>
        public static List<Zeit> GetZeitenlist(string aktId) => Db.Query<Zeit>(z => z.Aktid == aktId).OrderBy(z => z.Beginn).ToList();

        public static void DeleteTime(string timeId) => Db.Delete<Zeit>(z => z.ID == timeId);

        /// <summary>Saves each time entry; one without an id is new.</summary>
        public static void SetTimes(List<Zeit> times)
        {
            foreach (Zeit time in times)
            {
                // A null or empty id gets a fresh one before saving, so the objects passed in
                // carry their ids afterwards.
                time.ID = string.IsNullOrEmpty(time.ID) ? Db.NewId() : time.ID;
                Db.Save(z => z.ID == time.ID, time);
            }
        }

        public static DateTime GetLastActivityTimeDateForTicket(string ticketId)
        {
            // The ticket's activity ids are gathered first; the times are then matched against
            // that list.
            var aktIds = Db.Query<Aktivitaet>(a => a.Tckid == ticketId).Select(a => a.ID).ToList();
            // Each time counts by its end, or by its start while still open, and the latest wins.
            // Example: one time ended at 10:00 and one open since 11:00 give 11:00. No times give
            // DateTime.MinValue.
            return Db.Query<Zeit>(z => aktIds.Contains(z.Aktid)).Select(z => z.Ende ?? z.Beginn).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        #endregion

        #region Expenses

        public static List<Mitarbeiterspesenart> GetMitarbeiterspesenartListe() => Db.Query<Mitarbeiterspesenart>();

        public static List<Mitarbeiterspesenzahlmittel> GetMitarbeiterspesenzahlmittelListe() => Db.Query<Mitarbeiterspesenzahlmittel>();

        /// <summary>
        /// The employee's expenses, newest date first.
        /// </summary>
        public static List<Mitarbeiterspesen> GetMitarbeiterspesenListe(string mitarbId) =>
            Db.Query<Mitarbeiterspesen>(s => s.Mitarbid == mitarbId).OrderByDescending(s => s.Datum).ToList();

        /// <summary>Saves the expense; one without an id is new.</summary>
        public static void WriteMitarbeiterspesen(Mitarbeiterspesen expense, UserContext uc)
        {
            // An empty id makes the expense new; otherwise it is saved under the id it has.
            expense.ID = string.IsNullOrEmpty(expense.ID) ? Db.NewId() : expense.ID;
            Db.Save(s => s.ID == expense.ID, expense);
        }

        public static void DeleteMitarbeiterspesen(string expenseId, UserContext uc) => Db.Delete<Mitarbeiterspesen>(s => s.ID == expenseId);

        #endregion

        #region Tickets

        public static List<TTicketAnzeige> GetTicketList(string userName, Zustandstatusenum status)
        {
            Mitarbeiter mitarbeiter = GetMitarbeiterForUsername(userName);
            // With an unknown user mitarbeiter is null, and the predicate compares Mitarbid with
            // null.
            var activities = Db.Query<Aktivitaet>(a => a.Mitarbid == mitarbeiter?.ID && a.Zustandstatus == status);
            return TicketRows(activities);
        }

        public static List<TTicketAnzeige> GetTicketListForCustomer(string userName, Zustandstatusenum status, string customerId)
        {
            // Goes through the customer's tickets: their ids first, then the activities on them in
            // the state asked for. The user name plays no part.
            var ticketIds = Db.Query<Ticket>(t => t.Kunid == customerId).Select(t => t.ID).ToList();
            return TicketRows(Db.Query<Aktivitaet>(a => ticketIds.Contains(a.Tckid) && a.Zustandstatus == status));
        }

        private static List<TTicketAnzeige> TicketRows(List<Aktivitaet> activities)
        {
            // All customers are loaded once and matched in memory for each row instead of querying
            // per ticket.
            var customers = Db.Query<Kunde>();
            var result = new List<TTicketAnzeige>();
            // One row per ticket: three matching activities on one ticket still give a single row.
            foreach (var group in activities.GroupBy(a => a.Tckid))
            {
                Ticket ticket = Db.Get<Ticket>(t => t.ID == group.Key);
                // The earliest planned activity of the group gives the row its activity id and
                // both plan-date strings.
                Aktivitaet first = group.OrderBy(a => a.Plandatumzeit).First();
                result.Add(new TTicketAnzeige
                {
                    ID = ticket.ID,
                    Kode = ticket.Kode,
                    Aktid = first.ID,
                    Kunde = customers.FirstOrDefault(k => k.ID == ticket.Kunid)?.Name,
                    Beschreibung = ticket.Beschreibung,
                    Datumannahme = ticket.Datumannahme,
                    Plandatumzeit = first.Plandatumzeit.ToString("dd.MM.yyyy HH:mm"),
                    PlandatumzeitSort = first.Plandatumzeit.ToString("yyyyMMddHHmm")
                });
            }
            return result;
        }

        /// <summary>The employee's activities in work that have a plan date, by that date.</summary>
        public static List<Aktivitaet> GetPlanActivityList(string userName, string lang)
        {
            Mitarbeiter mitarbeiter = GetMitarbeiterForUsername(userName);
            // The Year >= 2000 test drops DateTime.MinValue (year 1) and any other plan date
            // before 2000.
            return Db.Query<Aktivitaet>(a => a.Mitarbid == mitarbeiter?.ID && a.Zustandstatus == Zustandstatusenum.InArbeit && a.Plandatumzeit.Year >= 2000)
                .OrderBy(a => a.Plandatumzeit).ToList();
        }

        /// <summary>The finished activities of the user's employee, the latest first.</summary>
        public static List<Aktivitaet> GetHistoricalActivityList(string userCode)
        {
            // Every state other than InArbeit counts as finished here; the user code is matched as
            // in GetUser.
            string mitarbId = GetUser(userCode)?.Mitarbid;
            return Db.Query<Aktivitaet>(a => a.Mitarbid == mitarbId && a.Zustandstatus != Zustandstatusenum.InArbeit)
                .OrderByDescending(a => a.Abschlussdatum).ToList();
        }

        /// <summary>
        /// False for an unknown user.
        /// </summary>
        public static bool CheckCanSetPlaninngActivity(string userName) => GetUser(userName)?.AktivitaetPlanen ?? false;

        /// <summary>
        /// The serial number's tickets, most recently accepted first.
        /// </summary>
        public static List<Ticket> GetSeriennummerTicketList(string snId, string language) =>
            Db.Query<Ticket>(t => t.Snid == snId).OrderByDescending(t => t.Datumannahme).ToList();

        /// <summary>
        /// Null when the ticket is missing. Otherwise it is filled with its activities, articles
        /// and classifications.
        /// </summary>
        public static Ticket GetTicketDetail(string ticketId, string lang, bool loadLastActivityDate)
        {
            Ticket ticket = Db.Get<Ticket>(t => t.ID == ticketId);
            if (ticket == null)
            {
                return null;
            }
            ticket.Aktivitaeten = Db.Query<Aktivitaet>(a => a.Tckid == ticketId);
            ticket.Ticketartikel = Db.Query<Ticketartikel>(a => a.Tckid == ticketId);
            ticket.Klassifizierungen = Db.Query<Ticketklassifizierung>(k => k.Tckid == ticketId);
            // Datum is overwritten with the latest time of any of its activities, or
            // DateTime.MinValue when there are none.
            if (loadLastActivityDate)
            {
                ticket.Datum = GetLastActivityTimeDateForTicket(ticketId);
            }
            return ticket;
        }

        /// <summary>A new ticket in work with its classifications and a first activity for the user's employee.</summary>
        public static Ticket CreateTicket(TicketVM newTicket, Benutzer user)
        {
            // InsertTicket sets id, code, acceptance date and state. The ticket description is
            // also the first activity's description, and that activity goes to the creating user's
            // employee with the type asked for.
            string ticketId = InsertTicket(new Ticket
            {
                Kunid = newTicket.CustomerId,
                Kontaktid = newTicket.ContactId,
                Kzusadrid = newTicket.DestinationId,
                Snid = newTicket.SerialNumberId,
                Registerkode = newTicket.RegisterKode,
                Beschreibung = newTicket.Description,
                Technischebeschreibung = newTicket.TechnicalDescription
            }, newTicket.ActivityTypeId, user.Mitarbid, newTicket.Description);
            // A null classification list counts as none.
            foreach (ClassificationVM classification in newTicket.Classifications ?? new List<ClassificationVM>())
            {
                Db.Insert(new Ticketklassifizierung { ID = Db.NewId(), Tckid = ticketId, Kladefid = classification.Kladefid, Klaid = classification.Klaid });
            }
            // Read back through GetTicketDetail so the caller gets the stored ticket with its
            // activities and classifications.
            return GetTicketDetail(ticketId, null, false);
        }

        /// <summary>Inserts the ticket, new and in work, with its first activity; answers its id.</summary>
        private static string InsertTicket(Ticket ticket, string activityTypeId, string mitarbId, string activityDescription)
        {
            // A new id is drawn for each inserted ticket, replacing any id on the object passed
            // in.
            ticket.ID = Db.NewId();
            // The code comes from the ticket count: with 41 tickets stored, the new one is
            // TCK00042. D5 pads to five digits; past 99999 the number only grows longer.
            ticket.Kode = "TCK" + (Db.Query<Ticket>().Count + 1).ToString("D5");
            ticket.Datumannahme = DateTime.Now;
            ticket.Zustandstatus = Zustandstatusenum.InArbeit;
            Db.Insert(ticket);
            // The ticket is inserted before its first activity, which refers to it by ticket id.
            Db.Insert(NewActivity(ticket.ID, activityTypeId, mitarbId, activityDescription));
            return ticket.ID;
        }

        /// <summary>
        /// The state code is the Radix configuration's value for new service items, while
        /// Zustandstatus is InArbeit.
        /// </summary>
        private static Aktivitaet NewActivity(string ticketId, string typeId, string mitarbId, string description) => new Aktivitaet
        {
            ID = Db.NewId(),
            Tckid = ticketId,
            Aktartid = typeId,
            Mitarbid = mitarbId,
            Beschreibung = description,
            Smzustandkode = AcsSettings.Settings.AcsRadixConfig.Servicemanagement.SMZustandNeu,
            Zustandstatus = Zustandstatusenum.InArbeit
        };

        /// <summary>
        /// Every register, ordered by code; the user name does not narrow the list.
        /// </summary>
        public static List<Ticketregister> GetNewTicketRegisterList(string userName) => Db.Query<Ticketregister>().OrderBy(r => r.Kode).ToList();

        /// <summary>
        /// The classification definitions, only those that ShowTicketClassification lists (separated
        /// by ';') where it lists any.
        /// </summary>
        public static List<Klassifizierungsdefinition> GetTicketKlassifizierungsdefList(Benutzer user)
        {
            // Example: " A1;;B2 " gives A1 and B2, empty entries dropped. An unset or empty
            // setting gives an empty list, and then every definition is returned.
            var shown = (Config.ShowTicketClassification ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            return Db.Query<Klassifizierungsdefinition>(d => shown.Count == 0 || shown.Contains(d.Kladefid));
        }

        /// <summary>
        /// Language ids compare without case; a filter must occur in the label, without case, and
        /// an empty filter keeps all entries of the definition.
        /// </summary>
        public static List<Klassifizierung> GetKlassifizierungenDetailData(string filter, string inKladefid, string inSprid) =>
            Db.Query<Klassifizierung>(k => k.Kladefid == inKladefid
                && string.Equals(k.Sprid, inSprid, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(filter) || k.Bezeichnung.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0));

        /// <summary>Sets the classification of a ticket: the one given by its id, or a new one.</summary>
        public static Ticketklassifizierung SaveTicketClassification(string ticketClassificationId, string klaId, UserContext uc, Ticketklassifizierung ticketClassification)
        {
            // An empty id makes the classification new; otherwise the record with that id is saved
            // over.
            ticketClassification.ID = string.IsNullOrEmpty(ticketClassificationId) ? Db.NewId() : ticketClassificationId;
            ticketClassification.Klaid = klaId;
            // The definition follows the classification chosen; an unknown classification leaves
            // the definition already on the object.
            ticketClassification.Kladefid = Db.Get<Klassifizierung>(k => k.Klaid == klaId)?.Kladefid ?? ticketClassification.Kladefid;
            Db.Save(k => k.ID == ticketClassification.ID, ticketClassification);
            return ticketClassification;
        }

        /// <summary>
        /// Saves the ticket and the activities it holds. What the state of an activity means:
        /// Abschliessen closes it, and the ticket with it once none of its activities is in work;
        /// Verifiziert sends it to control; Kannfakturiert closes it and opens a new ticket with the
        /// follow-up note for the follow-up employee; Abgeschlossen closes it alone.
        /// </summary>
        public static ResultInfo SetTicket(Ticket ticket, UserContext uc)
        {
            // The stored ticket is read first to refuse unknown ids and to give any follow-up
            // ticket its customer, contact, address, serial number, register and description.
            Ticket stored = Db.Get<Ticket>(t => t.ID == ticket.ID);
            if (stored == null)
            {
                return new ResultInfo { ResultOK = false, Exceptionmessage = "Unknown ticket " + ticket.ID };
            }
            // Only contact, address, serial number and the two descriptions are taken over;
            // customer, code, state and dates stay as stored.
            Db.Update<Ticket>(t => t.ID == ticket.ID, t =>
            {
                t.Kontaktid = ticket.Kontaktid;
                t.Kzusadrid = ticket.Kzusadrid;
                t.Snid = ticket.Snid;
                t.Beschreibung = ticket.Beschreibung;
                t.Technischebeschreibung = ticket.Technischebeschreibung;
            });
            foreach (Aktivitaet activity in ticket.Aktivitaeten ?? new List<Aktivitaet>())
            {
                // Each activity is tied to this ticket, whatever ticket id it arrived with.
                activity.Tckid = ticket.ID;
                // Any state other than InArbeit counts as closing. A close date is set only where
                // none is given (DateTime.MinValue), so an existing date stays.
                if (activity.Zustandstatus != Zustandstatusenum.InArbeit && activity.Abschlussdatum == DateTime.MinValue)
                {
                    activity.Abschlussdatum = DateTime.Now;
                }
                if (activity.Zustandstatus == Zustandstatusenum.Verifiziert)
                {
                    // A verified activity gets the configured in-control state code before it is
                    // saved.
                    activity.Smzustandkode = Config.RadixZustandKodeInKontrolle;
                }
                Db.Save(a => a.ID == activity.ID, activity);
                // A follow-up ticket is made only for an activity in state Kannfakturiert that
                // names a follow-up employee. Its technical note becomes both the new ticket's
                // technical description and its first activity's description, and the activity
                // type carries over.
                if (activity.Zustandstatus == Zustandstatusenum.Kannfakturiert && !string.IsNullOrEmpty(activity.Mitarbidneuesticket))
                {
                    InsertTicket(new Ticket
                    {
                        Kunid = stored.Kunid,
                        Kontaktid = stored.Kontaktid,
                        Kzusadrid = stored.Kzusadrid,
                        Snid = stored.Snid,
                        Registerkode = stored.Registerkode,
                        Beschreibung = stored.Beschreibung,
                        Technischebeschreibung = activity.Technischenotizneuesticket
                    }, activity.Aktartid, activity.Mitarbidneuesticket, activity.Technischenotizneuesticket);
                }
            }
            // Only an activity in state Abschliessen among those sent starts the closing; the
            // ticket then closes only if, after the saves above, none of its activities in the
            // database is still InArbeit. Abgeschlossen and the other states leave the ticket
            // state alone.
            bool closing = (ticket.Aktivitaeten ?? new List<Aktivitaet>()).Any(a => a.Zustandstatus == Zustandstatusenum.Abschliessen);
            if (closing && !Db.Query<Aktivitaet>(a => a.Tckid == ticket.ID && a.Zustandstatus == Zustandstatusenum.InArbeit).Any())
            {
                Db.Update<Ticket>(t => t.ID == ticket.ID, t => t.Zustandstatus = Zustandstatusenum.Abgeschlossen);
            }
            return new ResultInfo { ResultOK = true };
        }

        public static ResultInfo SetTicketList(List<Ticket> tickets, UserContext uc)
        {
            // ToList makes every ticket be tried even after a failure. The result is OK only if
            // all succeed, and the failure messages are joined with "; ". An empty list gives OK.
            var failed = tickets.Select(t => SetTicket(t, uc)).Where(r => !r.ResultOK).ToList();
            return new ResultInfo { ResultOK = failed.Count == 0, Exceptionmessage = string.Join("; ", failed.Select(r => r.Exceptionmessage)) };
        }

        /// <summary>
        /// An e-mail job for the ticket's info report (the one given, else the first that the
        /// configuration value TicketInfoReportIDs names), kept as the ERP's outgoing mail.
        /// </summary>
        public static void SendTicketInfoWithReportId(string ticketId, UserContext uc, string email, string reportId)
        {
            if (string.IsNullOrEmpty(reportId))
            {
                // Example: a value "R7;R9" picks R7. A missing value leaves the report id empty.
                reportId = (GetValueFromConfiguration("TicketInfoReportIDs") ?? "").Split(';')[0];
            }
            // The job records ticket, report, addresses, the user's code and the time; unlike
            // CreateEmailJob it sets no activity id.
            Db.Insert(new Emailjob { ID = Db.NewId(), Tckid = ticketId, Reportid = reportId, Adressen = email, Benutzer = uc.UserCode, Datum = DateTime.Now });
        }

        #endregion

        #region Additional fields

        /// <summary>
        /// Ticket and serial-number fields share the same helpers; only the table name handed to
        /// the definitions differs.
        /// </summary>
        public static List<Zusatzfelder> GetTicketAdditionalFields(string dokId) => AdditionalFields(dokId, TicketFields);

        public static List<Zusatzfelderdefinition> GetTicketAdditionalFieldDefinitions(UserContext uc) => AdditionalFieldDefinitions(TicketFields);

        /// <summary>
        /// The ticket's field values are the definition's detail entries; dokId does not narrow
        /// them.
        /// </summary>
        public static List<Zusatzfelderdefinitiondetail> GetTicketAdditionalFieldValues(string dokId, string zusfeldDef) => GetSerialNumberAdditionalFieldValues(zusfeldDef);

        public static void SaveTicketAdditionalFields(List<Zusatzfelder> additionalFields, string dokId) => SaveAdditionalFields(additionalFields, dokId);

        public static List<Zusatzfelder> GetSerialNumberAdditionalFields(string snId) => AdditionalFields(snId, SerialNumberFields);

        public static List<Zusatzfelderdefinition> GetSerialNumberAdditionalFieldDefinitions(string snId) => AdditionalFieldDefinitions(SerialNumberFields);

        public static void SaveSnAdditionalFields(List<Zusatzfelder> additionalFields, string snId) => SaveAdditionalFields(additionalFields, snId);

        public static List<Zusatzfelderdefinitiondetail> GetSerialNumberAdditionalFieldValues(string zusfeldDefId) =>
            Db.Query<Zusatzfelderdefinitiondetail>(d => d.ZusFeldDefId == zusfeldDefId);

        /// <summary>
        /// Definitions of the table ordered by code and mapped to the view model; only the first
        /// label is taken.
        /// </summary>
        private static List<Zusatzfelderdefinition> AdditionalFieldDefinitions(string table) =>
            Db.Query<TZusatzfelderdef>(d => d.Zusfelddeftabelle == table).OrderBy(d => d.Zusfelddefkode).Select(d => new Zusatzfelderdefinition
            {
                ZusFeldDefId = d.Zusfelddefid,
                Kode = d.Zusfelddefkode,
                Bezeichnung = d.Zusfelddefbezeichnung1,
                Typ = d.Zusfelddeftyp
            }).ToList();

        private static List<Zusatzfelder> AdditionalFields(string dokId, string table)
        {
            var definitions = AdditionalFieldDefinitions(table);
            var fields = Db.Query<Zusatzfelder>(f => f.Dokid == dokId);
            // Each loaded field is bound to the full definition of its id from this table; a field
            // whose definition is missing or belongs to another table gets null and is dropped on
            // the next line.
            fields.ForEach(f => f.Zusatzfelderdefinition = definitions.FirstOrDefault(d => d.ZusFeldDefId == f.Zusatzfelderdefinition?.ZusFeldDefId));
            return fields.Where(f => f.Zusatzfelderdefinition != null).ToList();
        }

        /// <summary>Sets each field's value on the document, one field per definition.</summary>
        private static void SaveAdditionalFields(List<Zusatzfelder> additionalFields, string dokId)
        {
            foreach (Zusatzfelder field in additionalFields)
            {
                // Each field must carry a definition; its id, with the document, identifies the
                // stored field.
                string defId = field.Zusatzfelderdefinition.ZusFeldDefId;
                Zusatzfelder stored = Db.Get<Zusatzfelder>(f => f.Dokid == dokId && f.Zusatzfelderdefinition.ZusFeldDefId == defId);
                // Reuses the id of the field stored for this document and definition, so saving
                // twice overwrites instead of adding a second row.
                field.ID = stored?.ID ?? Db.NewId();
                field.Dokid = dokId;
                // Only the definition id is kept on the saved field, not code, label or type.
                field.Zusatzfelderdefinition = new Zusatzfelderdefinition { ZusFeldDefId = defId };
                Db.Save(f => f.ID == field.ID, field);
            }
        }

        #endregion

        #region Activities

        /// <summary>
        /// Every activity type, ordered by code; the user id does not narrow the list.
        /// </summary>
        public static List<Aktivitaetenart> GetAktivitaetenartList(decimal userId) => Db.Query<Aktivitaetenart>().OrderBy(a => a.Kode).ToList();

        public static List<Smfakturierart> GetSmfakturierartList() => Db.Query<Smfakturierart>().OrderBy(a => a.Kode).ToList();

        /// <summary>
        /// Sets only the state code, not Zustandstatus or the close date.
        /// </summary>
        public static void SetActivityState(string aktId, string stateKode, UserContext uc) =>
            Db.Update<Aktivitaet>(a => a.ID == aktId, a => a.Smzustandkode = stateKode);

        /// <summary>
        /// Saved as sent, with none of the close-date or state handling that SetTicket applies.
        /// </summary>
        public static void SetActivity(Aktivitaet activity, UserContext uc) => Db.Save(a => a.ID == activity.ID, activity);

        /// <summary>Puts the activity and its ticket back in work.</summary>
        public static void ReactivateActivityAndTicket(string aktId, UserContext uc)
        {
            // The ticket id is read before the update; for an unknown activity it is null, and the
            // ticket update then looks for a null id.
            string ticketId = Db.Get<Aktivitaet>(a => a.ID == aktId)?.Tckid;
            Db.Update<Aktivitaet>(a => a.ID == aktId, a =>
            {
                a.Zustandstatus = Zustandstatusenum.InArbeit;
                // MinValue clears the close date, so a later SetTicket that closes the activity
                // again stamps a fresh date.
                a.Abschlussdatum = DateTime.MinValue;
                a.Smzustandkode = Config.RadixZustandKodeInBearbeitung;
            });
            // The ticket goes back to InArbeit even when its other activities stay closed.
            Db.Update<Ticket>(t => t.ID == ticketId, t => t.Zustandstatus = Zustandstatusenum.InArbeit);
        }

        /// <summary>An e-mail job for the activity's report to the addresses given.</summary>
        public static void CreateEmailJob(string aktId, UserContext uc, string addresses)
        {
            // The ticket id is taken from the activity so the job carries both; an unknown
            // activity leaves it null, and no report id is set.
            string ticketId = Db.Get<Aktivitaet>(a => a.ID == aktId)?.Tckid;
            Db.Insert(new Emailjob { ID = Db.NewId(), Aktid = aktId, Tckid = ticketId, Adressen = addresses, Benutzer = uc.UserCode, Datum = DateTime.Now });
        }

        /// <summary>The notes of the ticket itself and of the activity, by date.</summary>
        public static List<NoteVm> GetSmnotizen(string ticketId, string aktId) =>
            Db.Query<NoteVm>(n => n.Tckid == ticketId && (string.IsNullOrEmpty(n.Aktid) || n.Aktid == aktId)).OrderBy(n => n.Datum).ToList();

        /// <summary>Saves the note; one without an id is new, written by the user.</summary>
        public static void WriteSmnotizen(NoteVm note, UserContext uc)
        {
            // Author data is filled only for a new note, so editing keeps the original user id and
            // employee code.
            if (string.IsNullOrEmpty(note.Smnotizid))
            {
                note.Smnotizid = Db.NewId();
                note.Benid = uc.UserID.ToString();
                note.Mitarbkode = GetMitarbeiterForUsername(uc.UserCode)?.Kode;
            }
            // A note without a date gets the current time; a given date is kept.
            note.Datum = note.Datum == DateTime.MinValue ? DateTime.Now : note.Datum;
            Db.Save(n => n.Smnotizid == note.Smnotizid, note);
        }

        /// <summary>
        /// Receiving employee, receiving user and sending user are stored as passed, with the
        /// current time.
        /// </summary>
        public static void CreateMessage(string collaboratorId, string userId, string message, string senderUserId) =>
            Db.Insert(new Nachricht { ID = Db.NewId(), Mitarbid = collaboratorId, Benid = userId, Absenderbenid = senderUserId, Text = message, Datum = DateTime.Now });

        #endregion

        #region Quality control

        /// <summary>The quality controls recorded; each list given narrows them.</summary>
        public static List<Qualitaetskontrolle> GetQualityControls(List<string> artIds, List<string> snIds, List<string> activityIds) =>
            Db.Query<Qualitaetskontrolle>(q => (artIds == null || artIds.Contains(q.Artid))
                && (snIds == null || snIds.Contains(q.Snid))
                && (activityIds == null || activityIds.Contains(q.Aktid)));

        /// <summary>For each activity, the characteristics set for its serial number's article or its ticket's classification.</summary>
        public static List<ArtikelQualitaetsmerkmale> GetArticleQualityCharacteristics(List<string> activityIds)
        {
            var result = new List<ArtikelQualitaetsmerkmale>();
            // A null list gives an empty result. Each activity is traced to its ticket, the
            // ticket's serial number to its article, and the ticket's first classification gives
            // the classification id.
            foreach (string aktId in activityIds ?? new List<string>())
            {
                Ticket ticket = GetTicketDetail(Db.Get<Aktivitaet>(a => a.ID == aktId)?.Tckid, null, false);
                string artId = Db.Get<Seriennummer>(s => s.Snid == ticket?.Snid)?.Artid;
                string klaId = ticket?.Klassifizierungen.FirstOrDefault()?.Klaid;
                // A characteristic counts when any of its target values names that article or that
                // classification; the null checks keep target values without article or
                // classification from matching a null artId or klaId.
                result.Add(new ArtikelQualitaetsmerkmale
                {
                    Aktid = aktId,
                    Artid = artId,
                    Klaid_Tck = klaId,
                    Qualitaetsmerkmale = Db.Query<Qualitaetsmerkmal>(m => m.Sollwerte.Any(s => (s.Artid != null && s.Artid == artId) || (s.Klaid != null && s.Klaid == klaId)))
                });
            }
            return result;
        }

        /// <summary>The characteristics set for the articles given and for those of the activities.</summary>
        public static List<Qualitaetsmerkmal> GetAktivitaetsqualitaetsmerkmalList(List<string> artIds, List<string> activityIds)
        {
            // Reuses the per-activity lookup and keeps only the characteristic ids, then queries
            // once more, matching by those ids or by a target value of one of the articles given.
            var ids = GetArticleQualityCharacteristics(activityIds).SelectMany(c => c.Qualitaetsmerkmale).Select(m => m.Qualmerkid).ToList();
            return Db.Query<Qualitaetsmerkmal>(m => ids.Contains(m.Qualmerkid) || m.Sollwerte.Any(s => artIds.Contains(s.Artid)));
        }

        public static void SaveQualityControl(Qualitaetskontrolle qualityControl, UserContext uc)
        {
            // Editor and date are set to the caller and the current time on every save, so they
            // show the last change.
            qualityControl.ID = string.IsNullOrEmpty(qualityControl.ID) ? Db.NewId() : qualityControl.ID;
            qualityControl.Benutzer = uc.UserCode;
            qualityControl.Datum = DateTime.Now;
            Db.Save(q => q.ID == qualityControl.ID, qualityControl);
        }

        #endregion

        #region Spare parts and ticket articles

        public static List<BuchenErsatzteil> GetSparePartsForActivity(string aktId, string lang)
        {
            // Each booking gets its article's text in the language, else the article name; an
            // unknown article gives null.
            var parts = Db.Query<BuchenErsatzteil>(b => b.Aktid == aktId);
            parts.ForEach(b => b.Artbezeichnung = ArticleText(Db.Get<Artikel>(a => a.ID == b.Artid), lang));
            return parts;
        }

        /// <summary>
        /// Every depot; the user context and the flag do not narrow the list.
        /// </summary>
        public static List<Depot> GetDepotList(UserContext uc, bool all) => Db.Query<Depot>();

        /// <summary>
        /// Uses the depot of the user's employee; without one the depot id is null and the stock
        /// query matches rows with a null depot.
        /// </summary>
        public static List<Ersatzteil> GetErsatzteileList(string userName, string ticketId, string inNurErsatzteile, string inSprid, string searchTerm) =>
            GetErsatzteileListByDepotId(userName, GetMitarbeiterForUsername(userName)?.Depotid, ticketId, inNurErsatzteile, inSprid, searchTerm);

        /// <summary>
        /// The articles in the depot that can be booked: spare parts only where asked, unless
        /// KeineAbfrageErsatzteilZuArtikelstamm is "1" (the article master is then not asked);
        /// those out of stock only with ShowUnavailableSparePartItems.
        /// </summary>
        public static List<Ersatzteil> GetErsatzteileListByDepotId(string userName, string depotId, string ticketId, string inNurErsatzteile, string inSprid, string searchTerm)
        {
            // Example: "1" or "TRUE" restricts the list to spare parts, unless
            // KeineAbfrageErsatzteilZuArtikelstamm is "1", which lifts the restriction again.
            bool onlySpareParts = IsTrue(inNurErsatzteile) && (Config.KeineAbfrageErsatzteilZuArtikelstamm ?? "").Trim() != "1";
            // The depot's stock is read once and summed per article in memory.
            var stock = Db.Query<Lagerbestand>(l => l.Depotid == depotId);
            // Bestand is the sum of the article's stock rows in the depot, 0 when it has none;
            // such articles stay only with ShowUnavailableSparePartItems. The term matches code or
            // text, trimmed and without case.
            return Db.Query<Artikel>(a => !onlySpareParts || a.Ersatzteil)
                .Select(a => new Ersatzteil
                {
                    Artid = a.ID,
                    Artkode = a.Artkode,
                    Artbezeichnung = ArticleText(a, inSprid),
                    Depotid = depotId,
                    Bestand = stock.Where(l => l.Artid == a.ID).Sum(l => l.Menge)
                })
                .Where(e => e.Bestand > 0 || Config.ShowUnavailableSparePartItems)
                .Where(e => string.IsNullOrEmpty(searchTerm) || Contains(e.Artkode, searchTerm) || Contains(e.Artbezeichnung, searchTerm))
                .OrderBy(e => e.Artkode).ToList();
        }

        /// <summary>
        /// Counts the same list, built with no language.
        /// </summary>
        public static int GetKalkErsatzteileCount(string userCode, string depotId, string ticketId) => GetKalkErsatzteileList(userCode, depotId, ticketId, null).Count;

        /// <summary>The spare parts that the part lists of the ticket's serial numbers name, with the depot's stock.</summary>
        public static List<Ersatzteil> GetKalkErsatzteileList(string userCode, string depotId, string ticketId, string inSprid)
        {
            // An unknown ticket gives an empty list.
            Ticket ticket = GetTicketDetail(ticketId, inSprid, false);
            if (ticket == null)
            {
                return new List<Ersatzteil>();
            }
            // The employee's depot is used only when no depot is given.
            depotId = string.IsNullOrEmpty(depotId) ? GetMitarbeiterForUsername(userCode)?.Depotid : depotId;
            // The ticket's own serial number joins those of its articles and empty ids are
            // dropped: articles with S1 and none plus ticket S2 give S1 and S2.
            var snIds = ticket.Ticketartikel.Select(a => a.Snid).Concat(new[] { ticket.Snid }).Where(id => !string.IsNullOrEmpty(id)).ToList();
            var stock = Db.Query<Lagerbestand>(l => l.Depotid == depotId);
            // Only part-list rows of type spare part. Rows of one article are merged, so rows of 2
            // and 3 give Menge 5, and Bestand is that article's stock in the depot.
            return Db.Query<SnDetails>(d => snIds.Contains(d.Snid) && d.SnDetArtType == (int)SNDetArtikelTyp.Ersatzteil)
                .GroupBy(d => d.Artid)
                .Select(g =>
                {
                    Artikel article = Db.Get<Artikel>(a => a.ID == g.Key);
                    return new Ersatzteil
                    {
                        Artid = g.Key,
                        Artkode = article?.Artkode,
                        Artbezeichnung = ArticleText(article, inSprid),
                        Depotid = depotId,
                        Menge = g.Sum(d => d.Menge),
                        Bestand = stock.Where(l => l.Artid == g.Key).Sum(l => l.Menge)
                    };
                }).ToList();
        }

        /// <summary>
        /// Books the spare part on the ticket's activity (the one given, else the first in work) and
        /// takes it from the depot's stock (the one given, else the employee's).
        /// </summary>
        public static void SetErsatzteil(BuchenErsatzteil booking, UserContext uc)
        {
            // The employee is read first because both the default depot and the booking's employee
            // come from it.
            Mitarbeiter mitarbeiter = GetMitarbeiterForUsername(uc.UserCode);
            // Checks run in order article, quantity, stock, and each throws before anything is
            // written.
            if (Db.Get<Artikel>(a => a.ID == booking.Artid) == null)
            {
                throw new ArgumentException("Unknown article " + booking.Artid);
            }
            booking.Depotid = string.IsNullOrEmpty(booking.Depotid) ? mitarbeiter?.Depotid : booking.Depotid;
            // Without an activity id the booking goes to an activity of the ticket that is
            // InArbeit; if there is none, Aktid stays null.
            booking.Aktid = string.IsNullOrEmpty(booking.Aktid)
                ? Db.Get<Aktivitaet>(a => a.Tckid == booking.Tckid && a.Zustandstatus == Zustandstatusenum.InArbeit)?.ID
                : booking.Aktid;
            if (booking.Menge <= 0)
            {
                throw new ArgumentException("The quantity must be more than 0.");
            }
            // Stock is summed over the matching rows, so rows of 3 and 4 for the same depot and
            // article allow a booking of up to 7.
            decimal inStock = Db.Query<Lagerbestand>(l => l.Depotid == booking.Depotid && l.Artid == booking.Artid).Sum(l => l.Menge);
            if (inStock < booking.Menge)
            {
                throw new InvalidOperationException($"Only {inStock} of article {booking.Artid} in stock in depot {booking.Depotid}.");
            }
            // Stock is lowered before the booking is inserted with a new id, the employee and the
            // time; DeleteErsatzteil reverses both steps.
            Db.Update<Lagerbestand>(l => l.Depotid == booking.Depotid && l.Artid == booking.Artid, l => l.Menge -= booking.Menge);
            booking.ID = Db.NewId();
            booking.Mitarbid = mitarbeiter?.ID;
            booking.Datum = DateTime.Now;
            Db.Insert(booking);
        }

        /// <summary>Takes the booking back and returns the part to the depot's stock.</summary>
        public static void DeleteErsatzteil(string id)
        {
            // Unknown ids change nothing. The stored booking's depot, article and quantity are
            // used, so the stock gets back what was booked.
            BuchenErsatzteil booking = Db.Get<BuchenErsatzteil>(b => b.ID == id);
            if (booking != null)
            {
                Db.Update<Lagerbestand>(l => l.Depotid == booking.Depotid && l.Artid == booking.Artid, l => l.Menge += booking.Menge);
                Db.Delete<BuchenErsatzteil>(b => b.ID == id);
            }
        }

        /// <summary>
        /// Stored as given, without checking ticket, serial number or article.
        /// </summary>
        public static void CreateTicketArticle(string inTckId, string inSnId, string inSeriennummer, string inArtId, string inHerstellerseriennummer, string inBemerkung, UserContext uc) =>
            Db.Insert(new Ticketartikel
            {
                ID = Db.NewId(),
                Tckid = inTckId,
                Snid = inSnId,
                Seriennummer = inSeriennummer,
                Artid = inArtId,
                Herstellerseriennummer = inHerstellerseriennummer,
                Bemerkung = inBemerkung
            });

        public static void DeleteTicketArticle(string id, UserContext uc) => Db.Delete<Ticketartikel>(a => a.ID == id);

        /// <summary>Gives the ticket article the serial number.</summary>
        public static ResultInfo SetTicketartikelSeriennummer(string ticketId, string ticketArticleId, string snId, UserContext uc)
        {
            // The serial number must exist; its number, manufacturer number and article then
            // replace those on the ticket article.
            Seriennummer sn = Db.Get<Seriennummer>(s => s.Snid == snId);
            if (sn == null)
            {
                return new ResultInfo { ResultOK = false, Exceptionmessage = "Unknown serial number " + snId };
            }
            // The article must also belong to the ticket; changed counts the rows updated, and
            // zero gives the unknown-article result.
            int changed = Db.Update<Ticketartikel>(a => a.ID == ticketArticleId && a.Tckid == ticketId, a =>
            {
                a.Snid = sn.Snid;
                a.Seriennummer = sn.Snseriennummer;
                a.Herstellerseriennummer = sn.Snherstellerseriennummer;
                a.Artid = sn.Artid;
            });
            return new ResultInfo { ResultOK = changed > 0, Exceptionmessage = changed > 0 ? null : "Unknown ticket article " + ticketArticleId };
        }

        /// <summary>Makes a new serial number of the ticket's customer with the data given, and gives it to the ticket article.</summary>
        public static ResultInfo SetTicketArticleSerialNumberWithData(string ticketId, string ticketArticleId, string serialNumber, string articleId, string manufacturerSerialNumber, string description, UserContext uc)
        {
            // The new serial number belongs to the ticket's customer and delivery address; an
            // unknown ticket leaves both null.
            Ticket ticket = Db.Get<Ticket>(t => t.ID == ticketId);
            var sn = new Seriennummer
            {
                Snid = Db.NewId(),
                Snseriennummer = serialNumber,
                Snherstellerseriennummer = manufacturerSerialNumber,
                Snbemerkung = description,
                Artid = articleId,
                Kunid = ticket?.Kunid,
                Kzusadrid = ticket?.Kzusadrid
            };
            // Inserted first so the assignment can find it; if the ticket article turns out
            // unknown, the new serial number still remains.
            Db.Insert(sn);
            return SetTicketartikelSeriennummer(ticketId, ticketArticleId, sn.Snid, uc);
        }

        #endregion

        #region Serial numbers and articles

        /// <summary>The customer's serial numbers that match the term, at the delivery address where one is given.</summary>
        public static List<Seriennummer> GetSeriennummerList(string customerId, string searchTerm, string kZusAdrId)
        {
            // Articles are loaded once and attached in memory, so the search also covers article
            // code and name.
            var articles = Db.Query<Artikel>();
            // An empty delivery address id means all of the customer's serial numbers.
            var list = Db.Query<Seriennummer>(s => s.Kunid == customerId && (string.IsNullOrEmpty(kZusAdrId) || s.Kzusadrid == kZusAdrId));
            list.ForEach(s => s.Artikel = articles.FirstOrDefault(a => a.ID == s.Artid));
            return list.Where(s => string.IsNullOrEmpty(searchTerm)
                || Contains(s.Snseriennummer, searchTerm) || Contains(s.Snherstellerseriennummer, searchTerm)
                || Contains(s.Artikel?.Artkode, searchTerm) || Contains(s.Artikel?.Artbezeichnung, searchTerm)).ToList();
        }

        /// <summary>For each serial number, its values of the fields AnlagentypZusfeldDefId and AnlagenzweckZusfeldDefId name.</summary>
        public static List<QualityControlsAdditionalFields> GetQualityControlsAdditionalFields(List<string> serialNoIds, string lang) =>
            serialNoIds.Select(id =>
            {
                // Fields come already bound to their definitions, those without a known definition
                // dropped, so the comparisons below never meet a null definition.
                var fields = GetSerialNumberAdditionalFields(id);
                return new QualityControlsAdditionalFields
                {
                    SerialNoId = id,
                    AnlagentypZusfeld = fields.FirstOrDefault(f => f.Zusatzfelderdefinition.ZusFeldDefId == Config.AnlagentypZusfeldDefId),
                    AnlagenzweckZusfeld = fields.FirstOrDefault(f => f.Zusatzfelderdefinition.ZusFeldDefId == Config.AnlagenzweckZusfeldDefId)
                };
            }).ToList();

        /// <summary>
        /// An empty filter gives every article; otherwise code, name or search text must contain
        /// it, without case.
        /// </summary>
        public static List<Artikel> GetArticleList(string filter) =>
            Db.Query<Artikel>(a => string.IsNullOrEmpty(filter) || Contains(a.Artkode, filter) || Contains(a.Artbezeichnung, filter) || Contains(a.Artsuchtext, filter))
                .OrderBy(a => a.Artkode).ToList();

        public static Artikel GetArticleDetails(string id) => Db.Get<Artikel>(a => a.ID == id);

        /// <summary>
        /// The article's prices ordered by the date from which each holds.
        /// </summary>
        public static List<Artikelpreis> GetArticlePrices(string id) => Db.Query<Artikelpreis>(p => p.Artid == id).OrderBy(p => p.Gueltigab).ToList();

        public static List<Seriennummer> GetSerialNumberForArticle(string artId) => Db.Query<Seriennummer>(s => s.Artid == artId);

        /// <summary>The article's next serial number that no serial number has yet; each call hands out a new one.</summary>
        public static string GetNewSerialNumber(string artId, UserContext uc)
        {
            // An unknown article throws before anything is counted or saved.
            Artikel article = Db.Get<Artikel>(a => a.ID == artId) ?? throw new ArgumentException("Unknown article " + artId);
            var taken = Db.Query<Seriennummer>(s => s.Artid == artId).Select(s => s.Snseriennummer).ToList();
            // The range row keeps the last number handed out; without a row it starts at 0, so the
            // first number ends in 00001.
            int last = Db.Get<Seriennummernkreis>(k => k.Artid == artId)?.Letzte ?? 0;
            string number;
            // Example: code "PMP ", last 41 and "PMP-00042" already taken give PMP-00043, and 43
            // is stored as the new last.
            do
            {
                number = article.Artkode.Trim() + "-" + (++last).ToString("D5");
            }
            while (taken.Contains(number));
            // Saved keyed by article, so the next call continues after the number just handed out.
            Db.Save(k => k.Artid == artId, new Seriennummernkreis { Artid = artId, Letzte = last });
            return number;
        }

        public static Masseinheiten GetUnitOfMesurment(string snId, string lang)
        {
            // The serial number must exist, since its Artid is read without a null check; the unit
            // is then matched by id and by language without case.
            string unitId = Db.Get<Artikel>(a => a.ID == Db.Get<Seriennummer>(s => s.Snid == snId).Artid)?.Masseinheitid;
            return Db.Get<Masseinheiten>(m => m.ID == unitId && string.Equals(m.Sprid, lang, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// With no language, only an article text whose language id is null matches in ArticleText;
        /// otherwise the article name is used.
        /// </summary>
        public static List<SeriennummerDetail> GetSerialNumberDetailList(string snId, SNDetArtikelTyp type) => SerialNumberDetails(snId, type, null);

        /// <summary>The accessories of the serial number, named in the language given.</summary>
        public static List<SeriennummerDetail> GetSeriennummerDetailList(string snId, string language) => SerialNumberDetails(snId, SNDetArtikelTyp.Zubehoer, language);

        private static List<SeriennummerDetail> SerialNumberDetails(string snId, SNDetArtikelTyp type, string language) =>
            Db.Query<SnDetails>(d => d.Snid == snId && d.SnDetArtType == (int)type).Select(d =>
            {
                // Each detail row loads its article on its own; an unknown article gives null code
                // and text.
                Artikel article = Db.Get<Artikel>(a => a.ID == d.Artid);
                return new SeriennummerDetail
                {
                    ID = d.ID,
                    Snid = d.Snid,
                    Artid = d.Artid,
                    Menge = d.Menge,
                    SnDetArtType = d.SnDetArtType,
                    Bemerkung = d.Bemerkung,
                    Artkode = article?.Artkode,
                    Artbezeichnung = ArticleText(article, language)
                };
            }).ToList();

        /// <summary>
        /// Count and list below take every part type, unlike the typed lists above.
        /// </summary>
        public static int GetSnPartsCount(string snId) => Db.Query<SnDetails>(d => d.Snid == snId).Count;

        public static SerialNoParts GetSnParts(string snId) => new SerialNoParts { SnId = snId, DetailList = Db.Query<SnDetails>(d => d.Snid == snId) };

        public static void DeleteSnPart(string snDetId) => Db.Delete<SnDetails>(d => d.ID == snDetId);

        /// <summary>Saves the part of a serial number; one without an id is new.</summary>
        public static void SetSnPart(SnDetails part)
        {
            // An empty id makes the part new; otherwise it is saved under its id.
            part.ID = string.IsNullOrEmpty(part.ID) ? Db.NewId() : part.ID;
            Db.Save(d => d.ID == part.ID, part);
        }

        /// <summary>The serial number's contracts with the customer that have not ended before the date.</summary>
        public static List<SeriennummerVertrag> GetSeriennummerVertragList(string snId, string customerId, string language, DateTime date) =>
            Db.Query<SeriennummerVertrag>(v => v.Snid == snId && v.Kunid == customerId && v.Ende >= date && SameLanguage(v.Sprid, language));

        /// <summary>
        /// Entries in the language or without one, ordered by next date; with no language asked,
        /// every entry passes.
        /// </summary>
        public static List<SeriennummerWartung> GetSeriennummerWartungsList(string snId, string language) =>
            Db.Query<SeriennummerWartung>(w => w.Snid == snId && SameLanguage(w.Sprid, language)).OrderBy(w => w.Naechste).ToList();

        /// <summary>The serial number's counters, each with its readings and the last of them.</summary>
        public static List<Seriennummerzaehler> GetSeriennummerZaehlerList(string snId)
        {
            // Each counter's readings are loaded in date order, and the last sets the counter's
            // Datum and Stand; no readings give DateTime.MinValue and 0.
            var counters = Db.Query<Seriennummerzaehler>(z => z.Snid == snId);
            foreach (Seriennummerzaehler counter in counters)
            {
                var readings = Db.Query<TZaehlerstand>(s => s.SNZaehlID == counter.ID).OrderBy(s => s.Datum).ToList();
                // The readings are stored as plain objects.
                counter.Zaehlerstaende = readings.Cast<object>().ToList();
                TZaehlerstand last = readings.LastOrDefault();
                counter.Datum = last?.Datum ?? DateTime.MinValue;
                counter.Stand = last?.Stand ?? 0;
            }
            return counters;
        }

        /// <summary>Records the counter's new reading.</summary>
        public static void SetZaehlerstand(Seriennummerzaehler counter) =>
            Db.Insert(new TZaehlerstand
            {
                SNZaehlID = counter.ID,
                Typ = "M",
                Datum = counter.Datum == DateTime.MinValue ? DateTime.Now : counter.Datum,
                Stand = counter.Stand,
                Bemerkung = counter.Bemerkung
            });

        #endregion

        #region Customers, contacts and addresses

        /// <summary>The customers of the user's company that match the term.</summary>
        public static List<Kunde> GetVisibleKundenListe(string searchTerm, decimal userId)
        {
            // Customers are limited to the user's company; an unknown user gives a null company
            // id.
            string firmaId = Db.Get<Benutzer>(b => b.ID == userId)?.Firmaid;
            return Db.Query<Kunde>(k => k.Firmaid == firmaId
                && (string.IsNullOrEmpty(searchTerm) || Contains(k.Name, searchTerm) || Contains(k.Kode, searchTerm) || Contains(k.Ort, searchTerm)))
                .OrderBy(k => k.Name).ToList();
        }

        public static List<Kunde> GetKundenListeMitZugriffsdaten()
        {
            // Customers with at least one access-data entry, ordered by name.
            var ids = Db.Query<Zugriffsdaten>().Select(z => z.Kunid).ToList();
            return Db.Query<Kunde>(k => ids.Contains(k.ID)).OrderBy(k => k.Name).ToList();
        }

        public static Kunde GetKunde(string id) => Db.Get<Kunde>(k => k.ID == id);

        public static List<Lieferadresse> GetLieferadressenListeFromKunid(string customerId) => Db.Query<Lieferadresse>(a => a.Kunid == customerId);

        public static void CreateDestination(string customerId, DestinationVm destination)
        {
            // The one new id serves both as the address's own id and as its address id.
            string id = Db.NewId();
            Db.Insert(new Lieferadresse
            {
                ID = id,
                Adrid = id,
                Kunid = customerId,
                Name = destination.Name,
                Strasse = destination.Strasse,
                Plz = destination.Plz,
                Ort = destination.Ort,
                Land = destination.Land
            });
        }

        public static List<Kontakt> GetAllContactsForCustomer(string customerId) => Db.Query<Kontakt>(k => k.Kunid == customerId);

        public static List<Kontakt> GetContactsForAddress(string adrId) => Db.Query<Kontakt>(k => k.Adrid == adrId);

        public static Kontakt GetContactById(string id) => Db.Get<Kontakt>(k => k.ID == id);

        /// <summary>
        /// Saved as given, keyed by the contact's id.
        /// </summary>
        public static void SaveContact(Kontakt contact, UserContext uc) => Db.Save(k => k.ID == contact.ID, contact);

        /// <summary>A new contact of the customer, at the address given or else at the customer's own.</summary>
        public static void CreateContact(string customerId, ContactVm contact, Benutzer user) =>
            Db.Insert(new Kontakt
            {
                ID = Db.NewId(),
                Kunid = customerId,
                Adrid = string.IsNullOrEmpty(contact.Adrid) ? GetKunde(customerId)?.Adrid : contact.Adrid,
                Vorname = contact.Vorname,
                Nachname = contact.Nachname,
                Email = contact.Email,
                Telefon = contact.Telefon
            });

        /// <summary>
        /// Currencies ordered by code.
        /// </summary>
        public static List<Waehrung> GetCurrencyList() => Db.Query<Waehrung>().OrderBy(w => w.Kode).ToList();

        /// <summary>
        /// Keyed by country code; ToDictionary throws if two countries share a code.
        /// </summary>
        public static Dictionary<string, string> GetCountries() => Db.Query<Land>().ToDictionary(l => l.Kode, l => l.Bezeichnung);

        #endregion

        #region Access data

        /// <summary>The customer's access-data entries, without their passwords.</summary>
        public static List<AccessDataVm> GetAccessData(decimal userId, string kunId)
        {
            // Groups and the customer's serial numbers are loaded once and looked up in memory for
            // each entry.
            var groups = GetAccessDataGroups();
            var serialNumbers = Db.Query<Seriennummer>(s => s.Kunid == kunId);
            // AccessDataGroupId receives the entry's own id and GroupId its group. Only whether a
            // password is set is answered; the password itself comes from GetPasswordDecrypted.
            return Db.Query<Zugriffsdaten>(z => z.Kunid == kunId).Select(z => new AccessDataVm
            {
                AccessDataGroupId = z.ID,
                AccessDataGroup = groups.FirstOrDefault(g => g.Kzdgrpid == z.Kzdgrpid)?.Bezeichnung,
                GroupId = z.Kzdgrpid,
                Snid = z.Snid,
                SerialNumber = serialNumbers.FirstOrDefault(s => s.Snid == z.Snid)?.Snseriennummer,
                User = z.Benutzername,
                PassAvailable = !string.IsNullOrEmpty(z.Passwort),
                Note = z.Beschreibung,
                Note2 = z.Beschreibung2,
                Email = z.Email,
                Url = z.Url,
                AccessLevel = z.Zugriffsstufe,
                ModifiedDate = z.Geaendert.ToString("dd.MM.yyyy HH:mm"),
                ModifiedBy = z.Geaendertvon
            }).ToList();
        }

        public static List<Zugriffsdatengruppe> GetAccessDataGroups() => Db.Query<Zugriffsdatengruppe>().OrderBy(g => g.Kode).ToList();

        /// <summary>
        /// The access-data group ids assigned to the user.
        /// </summary>
        public static List<string> GetUserAccessGroups(decimal userId) => Db.Query<Benutzerzugriffsgruppe>(g => g.Benid == userId).Select(g => g.Kzdgrpid).ToList();

        public static string GetPasswordDecrypted(string accessDataId, decimal userId)
        {
            // An unknown entry or one without a password gives an empty string; otherwise the
            // stored value is decrypted.
            string encrypted = Db.Get<Zugriffsdaten>(z => z.ID == accessDataId)?.Passwort;
            return string.IsNullOrEmpty(encrypted) ? string.Empty : Decrypt(encrypted);
        }

        public static void ModifyPassword(decimal userId, string accessDataId, string newPassword)
        {
            // The editing user's code is stored with the change time.
            string userCode = Db.Get<Benutzer>(b => b.ID == userId)?.Kode;
            Db.Update<Zugriffsdaten>(z => z.ID == accessDataId, z =>
            {
                // Encrypt draws a new IV each time, so the same password stored twice gives
                // different stored text.
                z.Passwort = Encrypt(newPassword);
                z.Geaendert = DateTime.Now;
                z.Geaendertvon = userCode;
            });
        }

        /// <summary>Gives the entry a new random password of the length given.</summary>
        public static void GenerateNewPassword(decimal userId, string accessDataId, int length)
        {
            // 65 characters: letters without I, O and l, the digits 2 to 9, and eight symbols.
            const string characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!$%&*+-_";
            // One random byte per character; length 0 gives an empty password.
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            // Each byte picks a character by remainder: byte 70 gives 70 % 65 = 5, the sixth
            // character, F.
            ModifyPassword(userId, accessDataId, new string(bytes.Select(b => characters[b % characters.Length]).ToArray()));
        }

        /// <summary>Saves the access-data entry of the customer; one without an id is new.</summary>
        public static void SaveOrUpdateAccessDataRecord(decimal userId, string customerId, AccessDataRecord record)
        {
            // An id that names no stored entry is treated as new, under a fresh id instead of the
            // one given.
            Zugriffsdaten stored = string.IsNullOrEmpty(record.ID) ? null : Db.Get<Zugriffsdaten>(z => z.ID == record.ID);
            var entry = stored ?? new Zugriffsdaten { ID = Db.NewId(), Kunid = customerId };
            // The group is found by code; an unknown code keeps the entry's current group.
            entry.Kzdgrpid = Db.Get<Zugriffsdatengruppe>(g => g.Kode == record.accessDataGroupCode)?.Kzdgrpid ?? entry.Kzdgrpid;
            entry.Snid = record.SerialNumberId;
            entry.Zugriffsstufe = record.AccessLevel;
            entry.Benutzername = record.User;
            entry.Email = record.Email;
            entry.Url = record.Url;
            entry.Beschreibung = record.Description;
            entry.Beschreibung2 = record.Description2;
            entry.Geaendert = DateTime.Now;
            // Changed date and editor are stamped on every save.
            entry.Geaendertvon = Db.Get<Benutzer>(b => b.ID == userId)?.Kode;
            Db.Save(z => z.ID == entry.ID, entry);
        }

        /// <summary>The key of the access-data passwords, from the appSetting AccessDataKey.</summary>
        private static byte[] PasswordKey() =>
            SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(System.Configuration.ConfigurationManager.AppSettings["AccessDataKey"] ?? ""));

        /// <summary>AES-CBC, the IV first, in base64.</summary>
        private static string Encrypt(string plain)
        {
            // Aes.Create defaults to CBC with PKCS7 padding; the SHA-256 hash gives a 32-byte key,
            // so AES-256.
            using (var aes = Aes.Create())
            {
                aes.Key = PasswordKey();
                // A fresh 16-byte IV for each encryption.
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                // Output is IV then cipher text: a 5-byte password pads to one 16-byte block, 32
                // bytes in all, 44 base64 characters.
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        private static string Decrypt(string encrypted)
        {
            // Reverses Encrypt: the first 16 bytes are the IV and the rest the cipher text, so the
            // key must come from the same AccessDataKey value used when encrypting.
            byte[] data = Convert.FromBase64String(encrypted);
            using (var aes = Aes.Create())
            {
                aes.Key = PasswordKey();
                aes.IV = data.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        #endregion

        #region Infobox

        /// <summary>The files of the entity, without their content.</summary>
        public static List<Infoboxdatei> GetInfoboxList(string userName, Infoboxtyp type, string id)
        {
            // Content is cleared on the returned objects so the list carries only file data; the
            // bytes are read through the Infobox handler.
            var files = Db.Query<Infoboxdatei>(f => f.Typ == type && f.Bezugid == id);
            files.ForEach(f => f.Inhalt = null);
            return files;
        }

        #endregion

        /// <summary>
        /// "1", or "true" in any case; null, "yes" and everything else count as false.
        /// </summary>
        private static bool IsTrue(string value) => value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A null text never matches; the term is trimmed and compared without case, so " ab "
        /// finds "xABy".
        /// </summary>
        private static bool Contains(string text, string term) => text != null && text.IndexOf(term.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// An empty language on either side matches, so asking without a language returns every
        /// row.
        /// </summary>
        private static bool SameLanguage(string sprid, string language) =>
            string.IsNullOrEmpty(sprid) || string.IsNullOrEmpty(language) || string.Equals(sprid.Trim(), language.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The article's text in the language, else its name.</summary>
        private static string ArticleText(Artikel article, string language) =>
            article?.Artikeltexte?.FirstOrDefault(t => string.Equals(t.Sprid, language, StringComparison.OrdinalIgnoreCase))?.Text ?? article?.Artbezeichnung;
    }
}
