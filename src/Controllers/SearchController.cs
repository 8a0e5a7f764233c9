/*
 * Search endpoints for customers, serial numbers and articles. Customer search limits results to
 * those visible to the signed-in user's ID. Serial-number search normalizes its inputs, queries
 * WebTicketLib and may narrow the list by configuration. It then joins each hit with its
 * quality-control additional fields to build SerialNoSearchResult rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using ACS.Radix.Interface;
using WebTicketing.API.Configuration;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;
using WebTicketing.API.Util;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class SearchController : ApiController
    {
        [Route("api/search/customers/searchterm")]
        public IHttpActionResult GetVisibleCustomers(string searchTerm)
        {
            Benutzer user = WebTicketLib.GetUser(User.Identity.Name);
            List<Kunde> customerList = WebTicketLib.GetVisibleKundenListe(searchTerm, user.ID);

            return Ok(customerList);
        }

        [Route("api/search/accessdata/customers")]
        public IHttpActionResult GetCustomersWithPassword()
        {


            // Takes no input and returns whatever customer list WebTicketLib gives for access
            // data.
            List<Kunde> customerList = WebTicketLib.GetKundenListeMitZugriffsdaten();

            return Ok(customerList);
        }

        [Route("api/search/serialnumbers")]
        public IHttpActionResult GetSerialNumbers(string customerId, string kZusAdrId, string searchTerm, string language = "de")
        {
            // The literal "IGNORE" is turned into an empty address id below and also disables the
            // later address filter.
            bool ignoreAddr = kZusAdrId == "IGNORE";

            //Here we filter visible articles according to configuration files
            var config = AcsSettings.Settings.WebTicketingConfig;

            // Handles an explicitly empty or null language value, which the parameter default does
            // not cover.
            if (string.IsNullOrEmpty(language))
            {
                language = "de"; //Default language;
            }


            // Nulls become empty strings so that the ToLower call below cannot throw.
            SerialNoSearchVm data = new SerialNoSearchVm
            {
                CustomerId = customerId ?? string.Empty,
                SearchTerm = searchTerm ?? string.Empty
            };


            if (ignoreAddr)
            {
                data.KZusAdrId = string.Empty;
            }
            else
            {
                data.KZusAdrId = kZusAdrId;
            }

            // A term sent as the text "null", in any casing, is treated as no search term.
            if (data.SearchTerm.ToLower() == "null")
            {
                data.SearchTerm = string.Empty;
            }

            List<Seriennummer> serialNoList = WebTicketLib.GetSeriennummerList(data.CustomerId, data.SearchTerm, data.KZusAdrId);

            //In this case we want to filter SNs with customer address as target address
            if (!ignoreAddr && string.IsNullOrEmpty(kZusAdrId) && config.LieferadresseEmptyAsAddress)
            {
                // Runs only when no address was given, IGNORE was not used and the configuration
                // flag LieferadresseEmptyAsAddress is on. For example, an empty kZusAdrId with the
                // flag on keeps only serial numbers whose Kzusadrid is null or empty.
                serialNoList = serialNoList.Where(p => string.IsNullOrEmpty(p.Kzusadrid)).ToList();
            }

            var serialNoIds = serialNoList.Select(p => p.Snid).ToList();

            // One batched lookup for all remaining ids rather than one call per serial number.
            var additionalFields = WebTicketLib.GetQualityControlsAdditionalFields(serialNoIds, language);

            List<SerialNoSearchResult> result = new List<SerialNoSearchResult>();

            foreach (var sn in serialNoList)
            {
                SerialNoSearchResult res = Mapper.AutoMap<Seriennummer, SerialNoSearchResult>(sn);
                // Matched by Snid. A serial number with no entry gets null AdditionalFields, and
                // when several match only the first is used.
                res.AdditionalFields = additionalFields.Where(p => p.SerialNoId == res.Snid).FirstOrDefault();
                result.Add(res);
            }

            return Ok(result);
        }

        [Route("api/search/articlelist/{filter}")]
        public IHttpActionResult GetArticleList(string filter)
        {
            List<Artikel> articleList = WebTicketLib.GetArticleList(filter);

            return Ok(articleList);
        }
    }
}
