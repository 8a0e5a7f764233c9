/*
 * Serves read-only GET endpoints that let the client find out feature flags and setting values.
 * Most answers are read straight from the cached AcsSettings object: either the web ticketing
 * configuration or the service-management section of the Radix configuration. The rest are
 * computed by WebTicketLib. Each method returns its single value wrapped in a 200 response.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using WebTicketing.API.Configuration;
using WebTicketing.API.Lib;
using ACS.Radix.Interface;
using System.Web.Http.Description;
using WebTicketing.API.Handlers;

namespace WebTicketing.API.Controllers
{
    public class UtilsController : ApiController
    {
        [Authorize]
        [HttpGet()]
        [Route("api/utils/showcalcbutton")]
        public IHttpActionResult ShowCalcButton()
        {
            bool showCalcButton = AcsSettings.Settings.WebTicketingConfig.ShowCalcButton;
            return Ok(showCalcButton);
        }

        [Authorize]
        [HttpGet()]
        [Route("api/utils/sparePartsServerSideSearch")]
        public IHttpActionResult SparePartsServerSideSearch()
        {
            bool sparePartsServerSideSearch = AcsSettings.Settings.WebTicketingConfig.SparePartsServerSideSearch;
            return Ok(sparePartsServerSideSearch);
        }

        [Authorize]
        [HttpGet()]
        [Route("api/utils/ShowTimesInSummary")]
        public IHttpActionResult ShowTimesInSummary()
        {
            bool showTimesInSummary = WebTicketLib.ShowTimesInSummary();
            return Ok(showTimesInSummary);
        }

        [Authorize]
        [HttpGet()]
        [Route("api/utils/ShowAddEmailOfTicketContact")]
        public IHttpActionResult ShowAddEmailOfTicketContact()
        {
            bool showAddEmailOfTicketContact = WebTicketLib.ShowAddEmailOfTicketContact();
            return Ok(showAddEmailOfTicketContact);
        }

        [Authorize]
        [HttpGet()]
        [Route("api/utils/IsModuleActive/{module}")]
        public IHttpActionResult IsModuleActive(string module)
        {
            // The module name comes straight from the URL segment and is handed to WebTicketLib
            // unchanged.
            bool isModuleActive = WebTicketLib.IsModuleActive(module);
            return Ok(isModuleActive);
        }

        [Authorize]
        [HttpGet()]
        [Route("api/utils/NewActivityStatusId")]
        public IHttpActionResult GetNewActivityStatusId()
        {
            // Returns the configured status id that new activities start in, as a string taken
            // from the service-management section.
            string newActivityStatusId = AcsSettings.Settings.AcsRadixConfig.Servicemanagement.SMZustandNeu;
            return Ok(newActivityStatusId);
        }

        [Authorize]
        [HttpGet()]
        [Route("api/utils/ShowOnlyInvoicedTimes")]
        public IHttpActionResult ShowOnlyInvoicedTimes()
        {
            bool showOnlyInvoicedTimes = AcsSettings.Settings.AcsRadixConfig.Servicemanagement.AktivitaetszeitenNurZuFakturierendeAnzeigen;
            return Ok(showOnlyInvoicedTimes);
        }

        [HttpGet()]
        [Route("api/utils/GoogleMapsApiKey")]
        public IHttpActionResult GoogleMapsApiKey()
        {
            string googleApiKey = WebTicketLib.GetGoogleMapsApiKey();
            return Ok(googleApiKey);
        }

        [HttpGet()]
        [Route("api/utils/ShowExpenses")]
        public IHttpActionResult ShowExpenses()
        {
            bool showExpenses = false;
            // The expense flag is a per-user setting: the signed-in name is resolved to a user ID,
            // and the setting key comes from the configuration.
            Radixeinstellung radixeinstellung = WebTicketLib.GetUserSetting(WebTicketLib.GetUser(User.Identity.Name).ID, AcsSettings.Settings.WebTicketingConfig.ExpensesSettingKey);

            // A missing setting leaves the flag false.
            if (radixeinstellung != null)
            {
                // The value is trimmed and compared exactly, so " 1 " turns expenses on, while
                // "true" or "2" leaves them off.
                showExpenses = radixeinstellung.Value.Trim() == "1";
            }

            return Ok(showExpenses);
        }

        [HttpGet()]
        [Route("api/utils/ActivityTimesHiddenCodes")]
        public IHttpActionResult GetActivityTimesHiddenCodes()
        {
            // The configured codes are split on semicolons with empty entries kept, so "A;B;"
            // becomes ["A", "B", ""].
            var timesCodes = AcsSettings.Settings.WebTicketingConfig.TimeCodesHiddenInActivityClosingSummary.Split(';').ToList();
            return Ok(timesCodes);
        }

        [HttpGet()]
        [Route("api/utils/closeMultipleActivities")]
        public IHttpActionResult CloseMultipleActivities()
        {
            bool closeMultipleActivities = AcsSettings.Settings.AcsRadixConfig.Servicemanagement.AktivitaetMehrfachAbschluss;
            return Ok(closeMultipleActivities);
        }

        [HttpGet()]
        [Route("api/utils/snDetailFunctionality")]
        public IHttpActionResult SnDetailFunctionality()
        {
            bool isActive = AcsSettings.Settings.WebTicketingConfig.SnDetailFunctionality;
            return Ok(isActive);
        }
    }
}
