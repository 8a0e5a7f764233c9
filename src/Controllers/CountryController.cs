/*
 * Returns country keys as an upper-cased string list, built from what WebTicketLib.GetCountries
 * yields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class CountryController : ApiController
    {
        [HttpGet]
        [Route("api/country/")]
        public List<string> Get()
        {
            var countries = WebTicketLib.GetCountries();

            // Only each entry's Key is kept, so a key "de" becomes "DE".
            var result = countries.Select(a => a.Key.ToUpper()).ToList();

            return result;
        }
    }
}
