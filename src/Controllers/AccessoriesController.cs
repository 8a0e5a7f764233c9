/*
 * For an authenticated caller, returns the library's detail list for one serial number, with
 * language read from the query string.
 */
using System.Web.Http;
using Newtonsoft.Json;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
  [Authorize]
  public class AccessoriesController : ApiController
  {
    [Route("api/serialnumber/{id}/accessories")]
    public IHttpActionResult Get(string id, string language)
    {
      var res = WebTicketLib.GetSeriennummerDetailList(id, language);

      return Ok(res);
    }
  }
}
