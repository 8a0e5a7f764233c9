/*
 * Reads and writes serial-number counters. GET returns the counter list for a serial number, and
 * POST passes a counter to WebTicketLib.SetZaehlerstand.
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
    public class CountersController : ApiController
    {
        [HttpGet]
        [Route("api/serialnocounters/{serialNoId}")]
        public IHttpActionResult Get(string serialNoId)
        {
            List<Seriennummerzaehler> result = WebTicketLib.GetSeriennummerZaehlerList(serialNoId);

            return Ok(result);
        }

        [HttpPost]
        [Route("api/counters/{id}")]
        public IHttpActionResult Set(Seriennummerzaehler counter)
        {

            // The Seriennummerzaehler is bound from the request body, as Web API does by default
            // for complex types. The endpoint answers 200 with no content once the call returns.
            WebTicketLib.SetZaehlerstand(counter);

            return Ok();
        }
    }
}
