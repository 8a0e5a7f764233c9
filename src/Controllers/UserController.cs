/*
 * Exposes per-user Web API endpoints under api/user that hand the user name from the route or body
 * to WebTicketLib and wrap the result in a 200 response. Read endpoints look up the user or
 * employee record first and then query by its ID or code. The two POST endpoints start or stop an
 * employee's travel time. They compare the body's user name with the signed-in principal before
 * touching any data. Configured collaborator lists come from the cached AcsSettings object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebTicketing.API.Configuration;
using ACS.Radix.Interface;
using System.Web.Http.Description;
using WebTicketing.API.Models;
using WebTicketing.API.Lib;
using WebTicketing.API.Providers;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    [SignedInUser]
    public class UserController : ApiController
    {
        [HttpGet()]
        [Route("api/user/{userName}/licenses")]
        public IHttpActionResult GetLicenses(string userName)
        {
            List<Benutzerlizenzen> licenses = WebTicketLib.GetUserLicenses(userName);

            return Ok(licenses);
        }

        [HttpGet()]
        [Route("api/user/{userName}/getuser")]
        public IHttpActionResult GetUser(string userName)
        {
            Benutzer user = WebTicketLib.GetUser(userName);

            return Ok(user);
        }

        [HttpGet()]
        [Route("api/user/{userName}/mitarbeiterid")]
        public IHttpActionResult GetMitarbeiterId(string userName)
        {
            // Only the employee's ID is returned, not the whole record; a missing employee gives
            // 404 rather than an empty 200.
            Mitarbeiter user = WebTicketLib.GetMitarbeiterForUsername(userName);

            if (user == null)
            {
                return NotFound();
            }

            return Ok(user.ID);
        }

        [HttpGet()]
        [Route("api/user/{userName}/mitarbeiter")]
        public IHttpActionResult GetMitarbeiter(string userName)
        {
            // The lookup result is returned as is, so an unknown user name yields a 200 with a
            // null body instead of 404.
            Mitarbeiter user = WebTicketLib.GetMitarbeiterForUsername(userName);

            return Ok(user);
        }

        /// <summary>
        /// Without an HttpGet attribute, Web API picks the verb from the method name: the "Get"
        /// prefix makes this a GET action, as for the driving-time action below.
        /// </summary>
        [Route("api/user/{userName}/openactivity")]
        public IHttpActionResult GetOpenActivity(string userName)
        {
            Zeit openActivity = WebTicketLib.GetOffeneAktivitaet(userName);

            return Ok(openActivity);
        }

        [Route("api/user/{userName}/opendrivingtime")]
        public IHttpActionResult GetOpenDrivingTime(string userName)
        {
            // The open driving time is queried by employee record, so the user name is resolved to
            // an employee first and 404 is returned when none exists.
            Mitarbeiter mitarbeiter = WebTicketLib.GetMitarbeiterForUsername(userName);

            if (mitarbeiter == null)
            {
                return NotFound();
            }

            Zeit openDrivingTime = WebTicketLib.GetOffeneFahrzeit(mitarbeiter);

            return Ok(openDrivingTime);
        }
        [HttpGet()]
        [Route("api/user/{userName}/company")]
        public IHttpActionResult GetCompanyData(string userName)
        {
            Firmen firmen = WebTicketLib.GetCompanyData(null, userName);

            return Ok(firmen);
        }

        [HttpPost()]
        [Route("api/user/startdrivingtime")]
        public IHttpActionResult StartDrivingTime(StartStopTravelTimeModel input)
        {
            // The user name arrives in the request body here, so the method itself compares it
            // with the signed-in principal and answers 403 on a mismatch before any lookup or
            // write.
            if (!SignedInUserAttribute.IsSignedInUser(User, input.UserName))
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }

            Mitarbeiter mitarbeiter = WebTicketLib.GetMitarbeiterForUsername(input.UserName);
            // The date string is parsed with the server's current culture before the employee
            // check; text that does not parse throws a FormatException instead of yielding 404.
            DateTime start = DateTime.Parse(input.StartStopTravelDateString);

            if (mitarbeiter == null)
            {
                return NotFound();
            }

            // Called only after the employee exists, so no travel time is started for an unknown
            // user.
            WebTicketLib.StartFahrzeit(mitarbeiter, start);

            return Ok();
        }

        [HttpPost()]
        [Route("api/user/stopdrivingtime")]
        public IHttpActionResult StopDrivingTime(StartStopTravelTimeModel input)
        {
            if (!SignedInUserAttribute.IsSignedInUser(User, input.UserName))
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }

            // Same order as when starting: the date is parsed first, so an unparsable string fails
            // even for an unknown user.
            DateTime stop = DateTime.Parse(input.StartStopTravelDateString);
            Mitarbeiter mitarbeiter = WebTicketLib.GetMitarbeiterForUsername(input.UserName);

            if (mitarbeiter == null)
            {
                return NotFound();
            }

            WebTicketLib.StopFahrzeit(mitarbeiter, stop);

            return Ok();
        }

        [HttpGet()]
        [Route("api/user/{userName}/historicalactivities")]
        public IHttpActionResult HistoricalActivities(string userName)
        {
            Benutzer user = WebTicketLib.GetUser(userName);

            // Historical activities are keyed by the user's code rather than the user name or ID,
            // with surrounding whitespace trimmed before the query.
            List<Aktivitaet> historicalActivities = WebTicketLib.GetHistoricalActivityList(user.Kode.Trim());

            return Ok(historicalActivities);
        }

        [HttpGet()]
        [Route("api/user/{userName}/canEditTimes")]
        public IHttpActionResult CanEditTimes(string userName)
        {
            // Permission checks use the numeric user ID, so the user name is resolved to a user
            // record first.
            decimal userId = WebTicketLib.GetUser(userName).ID;
            bool canEditDeleteTimes = WebTicketLib.CanUserEditDeleteTimes(userId);

            return Ok(canEditDeleteTimes);
        }

        [HttpGet()]
        [Route("api/user/{userName}/canEditContactAndAddress")]
        public IHttpActionResult CanEditContactAndAddress(string userName)
        {
            decimal userId = WebTicketLib.GetUser(userName).ID;
            bool canEditContactAndAddress = WebTicketLib.CanUserEditContactAndAddress(userId);

            return Ok(canEditContactAndAddress);
        }

        [HttpGet()]
        [Route("api/user/{userName}/accesslevel")]
        public IHttpActionResult GetAccessLevel(string userName)
        {
            decimal userId = WebTicketLib.GetUser(userName).ID;
            decimal userAccessLevel = WebTicketLib.GetUserAccessLevel(userId);

            return Ok(userAccessLevel);
        }

        [HttpGet()]
        [Route("api/user/{userName}/userSettings/{key}")]
        public IHttpActionResult GetUserSetting(string userName, string key)
        {
            decimal userId = WebTicketLib.GetUser(userName).ID;
            Radixeinstellung radixeinstellung = WebTicketLib.GetUserSetting(userId, key);

            return Ok(radixeinstellung);
        }

        [HttpGet()]
        [Route("api/user/{userName}/dropdownusers")]
        public IHttpActionResult GetDropDownUsers(string userName)
        {
            decimal userId = WebTicketLib.GetUser(userName).ID;
            List<Mitarbeiter> dropDownUsers = WebTicketLib.GetDropDownUsers(userId);

            return Ok(dropDownUsers);
        }
        [HttpGet()]
        [Route("api/user/{userName}/newActivityCollaborators")]
        public IHttpActionResult GetNewActivityCollaborators(string userName)
        {

            WebTicketingConfig webTicketingConfig = AcsSettings.Settings.WebTicketingConfig;

            decimal userId = WebTicketLib.GetUser(userName).ID;

            // No team is passed for new activities; the configured list setting decides which
            // collaborators come back.
            List<Mitarbeiter> collaboratorsList = WebTicketLib.GetCollaboratorList(userId, null, webTicketingConfig.NewActivityCollaboratorList);

            return Ok(collaboratorsList);
        }
        [HttpGet()]
        [Route("api/user/{userName}/activityPlanningCollaborators/{teamId?}")]
        public IHttpActionResult GetActivityPlanningCollaborators(string userName, string teamId = "")
        {

            WebTicketingConfig webTicketingConfig = AcsSettings.Settings.WebTicketingConfig;

            decimal userId = WebTicketLib.GetUser(userName).ID;

            List<Mitarbeiter> collaboratorsList = WebTicketLib.GetCollaboratorList(userId, teamId, webTicketingConfig.ActivityPlanningCollaboratorList);

            return Ok(collaboratorsList);
        }
    }
}
