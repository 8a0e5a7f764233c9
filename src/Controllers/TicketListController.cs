/*
 * Serves ticket lists on routes under api/ticketlist, plus one under api/serialnumber, mostly by
 * forwarding to WebTicketLib. The main list action blanks planned dates that do not parse or fall
 * before 2000, then sorts the tickets. The serial-number history can replace each ticket's Datum
 * with its last activity time, depending on a configuration flag. Some actions take the user name
 * as a parameter, while others use the signed-in identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using ACS.Radix.Interface;
using WebTicketing.API.Configuration;
using WebTicketing.API.Lib;
using WebTicketing.API.Providers;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    [SignedInUser]
    public class TicketListController : ApiController
    {
        [Route("api/ticketlist")]
        public IHttpActionResult Get(string userName)
        {
            // Lists tickets in the InArbeit state for the userName given in the query string, not
            // for the authenticated identity.
            List<WebTicketLib.TTicketAnzeige> ticketAnzeigen = WebTicketLib.GetTicketList(userName, Zustandstatusenum.InArbeit);
            foreach (WebTicketLib.TTicketAnzeige ticket in ticketAnzeigen.Where(p => string.IsNullOrEmpty(p.Plandatumzeit) == false))
            {
                DateTime planDate = DateTime.MinValue;
                // If parsing fails, TryParseExact sets planDate to DateTime.MinValue, which the
                // check below catches. Example: "05.03.2021 14:30" is kept, while "2021-03-05" or
                // "01.01.1899 00:00" is cleared.
                DateTime.TryParseExact(ticket.Plandatumzeit, "dd.MM.yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out planDate);
                if (planDate == DateTime.MinValue || planDate.Year < 2000)
                {
                    // Both the display text and the sort key are blanked, so with the default
                    // string comparer these tickets sort ahead of all dated ones.
                    ticket.Plandatumzeit = string.Empty;
                    ticket.PlandatumzeitSort = string.Empty;
                }
            }
            // Sorts by planned-date sort key, then acceptance date, then code.
            ticketAnzeigen = ticketAnzeigen.OrderBy(s => s.PlandatumzeitSort).ThenBy(b => b.Datumannahme).ThenBy(a => a.Kode).ToList();
            return Ok(ticketAnzeigen);
        }

        [Route("api/ticketlist/plan/{userName}/{lang}")]
        public IHttpActionResult GetPlanList(string userName, string lang)
        {
            var resultList = WebTicketLib.GetPlanActivityList(userName, lang);
            return Ok(resultList);
        }

        [Route("api/ticketlist/plan/canset/activity")]
        [HttpGet]
        public IHttpActionResult CanSetPlanningActivity(string userName)
        {
            var result = WebTicketLib.CheckCanSetPlaninngActivity(userName);
            return Ok(result);
        }

        [Route("api/ticketlist/getklassifizierungsdef/List")]
        [HttpGet]
        public IHttpActionResult GetKlassifizierungsDefList()
        {
            var resultList = WebTicketLib.GetTicketKlassifizierungsdefList(WebTicketLib.GetUser(User.Identity.Name));

            return Ok(resultList);
        }

        [Route("api/ticketlist/getklassifizierungendetaildata/{inKladefid}/{inSprid}")]
        [HttpPost]
        public IHttpActionResult GetKlassifizierungenDetailData(string inKladefid, string inSprid)
        {
            // The filter is always empty, so every detail row for the definition and language is
            // requested.
            var filter = "";
            var resultList = WebTicketLib.GetKlassifizierungenDetailData(filter, inKladefid, inSprid);
            return Ok(resultList);
        }

        [Route("api/serialnumber/{id}/ticketlist")]
        public IHttpActionResult Get(string id, string language)
        {
            var settings = AcsSettings.Settings.WebTicketingConfig;
            var resultList = WebTicketLib.GetSeriennummerTicketList(id, language);

            // When the flag is set, each ticket's Datum is overwritten with its last activity
            // time. This makes one extra library call per ticket.
            if (settings.ShowSerialNumberHistoricalTicketsClosingDate)
            {
                foreach (var ticket in resultList)
                {
                    var date = WebTicketLib.GetLastActivityTimeDateForTicket(ticket.ID);
                    ticket.Datum = date;
                }
            }

            return Ok(resultList);
        }

        [Route("api/ticketlist/customer/{customerId}")]
        public IHttpActionResult GetTicketsForCustomer(string customerId)
        {
            // Lists InArbeit tickets for one customer, scoped to the signed-in user.
            var resultList = WebTicketLib.GetTicketListForCustomer(User.Identity.Name, Zustandstatusenum.InArbeit, customerId);
            return Ok(resultList);
        }
    }
}
