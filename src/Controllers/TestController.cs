/*
 * Authorized endpoint at api/Test that returns a fixed anonymous object with Name and Surname, so
 * only authenticated callers get a 200 response.
 */
using System.Web.Http;

namespace WebTicketing.API.Controllers
{
    [RoutePrefix("api/Test")]
    public class TestController : ApiController
    {
        [Route("")]
        [Authorize]
        public IHttpActionResult Get()
        {
            var obj = new { Name = "Jane", Surname="Doe"};
            return Ok(obj);
        }
    }
}
