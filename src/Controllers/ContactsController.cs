using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using ACS.Radix.Interface;
using WebTicketing.API.Configuration;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class ContactsController : ApiController
    {
        /// <summary>
        /// Retrieves a list of Contacts for specified address or a whole customer
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="addressId"></param>
        /// <returns></returns>
        [Route("api/contacts/{customerId}/{addressId?}")]
        public IHttpActionResult Get(string customerId, string addressId = null)
        {
            List<Kontakt> contacts;
            var config = AcsSettings.Settings.WebTicketingConfig;

            // "IGNORE" is a sentinel for the warehouse list. It must be tested before the
            // non-empty check, or it would be looked up as a real address id.
            if (addressId == "IGNORE") //Special handler for warehouse list. In this case we need all contacts for the entire customer
            {
                contacts = WebTicketLib.GetAllContactsForCustomer(customerId);
            }
            else if (!string.IsNullOrEmpty(addressId))
            {
                //Retrieve actual contacts for address
                contacts = WebTicketLib.GetContactsForAddress(addressId);
            }
            else if (config.LieferadresseEmptyAsAddress)
            {
                //Retrieve customer address and then the contacts for that address
                Kunde customer = WebTicketLib.GetKunde(customerId);
                // If no customer is found, contacts stays null and the client receives Ok with a
                // null body.
                contacts = customer != null ? WebTicketLib.GetContactsForAddress(customer.Adrid) : null;
            }
            else
            {
                contacts = WebTicketLib.GetAllContactsForCustomer(customerId);
            }

            // Only active contacts (Inaktiv == 0) are returned, sorted by first name. A null list
            // passes through as null.
            contacts = contacts?.Where(c => c.Inaktiv == 0).OrderBy(o => o.Vorname).ToList();
            
            return Ok(contacts);
        }

        /// <summary>
        /// Retrieves contact by contact id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("api/contact/{id}")]
        public IHttpActionResult GetContactById(string id)
        {
            Kontakt contact = WebTicketLib.GetContactById(id);

            return Ok(contact);
        }
    }
}
