/*
 * Returns the maintenance list for a serial number, passing the route id and the query-string
 * language to WebTicketLib unchanged.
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
    public class MaintenanceController : ApiController
    {
        [Route("api/serialnumber/{id}/maintenances")]
        public IHttpActionResult Get(string id, string language)
        {
            List<SeriennummerWartung> maintenances = WebTicketLib.GetSeriennummerWartungsList(id, language);

            return Ok(maintenances);
        }
    }
}
