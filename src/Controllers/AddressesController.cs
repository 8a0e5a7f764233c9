/*
 * Returns the result of GetLieferadressenListeFromKunid for the customerId route value to
 * authenticated callers.
 */
using ACS.Radix.Interface;
using System.Net.Http;
using System.Web.Http;
using WebTicketing.API.Lib;


namespace WebTicketing.API.Controllers
{
	[Authorize]
	public class AddressesController : ApiController
	{
		[Route("api/addresses/{customerId}")]
		public IHttpActionResult Get(string customerId)
		{
			var addresses = WebTicketLib.GetLieferadressenListeFromKunid(customerId);
			return Ok(addresses);
		}
	}
}
