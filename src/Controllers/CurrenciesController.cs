/*
 * Serves the currency list from WebTicketLib as a GET endpoint for authorized callers, returning
 * the Waehrung list unchanged.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.UI.WebControls;
using ACS.Radix.Interface;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class CurrenciesController : ApiController
    {
        [HttpGet]
        [Route("api/currencies")]
        public IHttpActionResult Get()
        {
            List<Waehrung> currencies = WebTicketLib.GetCurrencyList();

            return Ok(currencies);
        }
    }
}
