/*
 * Reads a customer, and creates destinations and contacts from posted view models. The contact
 * endpoints first resolve the signed-in user by identity name through WebTicketLib.GetUser. Saving
 * a contact wraps that user's code and ID in a UserContext, while creating one passes the Benutzer
 * itself.
 */
using System.Web.Http;
using ACS.Radix.Interface;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class CustomerController : ApiController
    {
        [HttpGet]
        [Route("api/customer/{id}")]
        public IHttpActionResult Get(string id)
        {
            Kunde kunde = WebTicketLib.GetKunde(id);

            return Ok(kunde);
        }

        [HttpPost]
        [Route("api/customer/destinations")]
        public IHttpActionResult CreateDestination(NewDestinationVm newDestination)
        {
            // Both the customer id and the destination come from the NewDestinationVm posted in
            // the body.
            WebTicketLib.CreateDestination(newDestination.CustomerId, newDestination.Destination);

            return Ok();
        }

        [HttpPost]
        [Route("api/customer/contacts/save")]
        public IHttpActionResult SaveContact(Kontakt contact)
        {
            Benutzer user = WebTicketLib.GetUser(User.Identity.Name);
            // The library receives only the user's Kode and ID, not the whole Benutzer.
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };

            WebTicketLib.SaveContact(contact, userContext);

            return Ok();
        }

        [HttpPost]
        [Route("api/customer/contacts")]
        public IHttpActionResult CreateContact(NewContactVm newContact)
        {
            Benutzer user = WebTicketLib.GetUser(User.Identity.Name);

            // The customer id and contact come from the NewContactVm body.
            WebTicketLib.CreateContact(newContact.CustomerId, newContact.Contact, user);

            return Ok();
        }
    }
}
