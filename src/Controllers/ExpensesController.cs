/*
 * Exposes expense lookups (types, payment means, per-employee lists) and the operations to save
 * and delete an expense. Both write endpoints first look up the signed-in user by identity name.
 * They pass that user's code and ID to WebTicketLib as a UserContext, so every write carries the
 * caller while the reads need no user.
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
    public class ExpensesController : ApiController
    {
        [HttpGet]
        [Route("api/expenses/types")]
        public IHttpActionResult GetTypes()
        {
            List<Mitarbeiterspesenart> typesList = WebTicketLib.GetMitarbeiterspesenartListe();

            return Ok(typesList);
        }

        [HttpGet]
        [Route("api/expenses/paymentTypes")]
        public IHttpActionResult GetPaymentTypes()
        {
            List<Mitarbeiterspesenzahlmittel> paymentsList = WebTicketLib.GetMitarbeiterspesenzahlmittelListe();

            return Ok(paymentsList);
        }

        /// <summary>
        /// Deletion is a POST to api/expenses/{expenseId}. The GET further down uses the same
        /// template shape, api/expenses/{mitarbId}, and the two are told apart only by HTTP method.
        /// </summary>
        [HttpPost]
        [Route("api/expenses/{expenseId}")]
        public IHttpActionResult Delete(string expenseId)
        {
            Benutzer user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };

            WebTicketLib.DeleteMitarbeiterspesen(expenseId, userContext);

            return Ok();
        }


        [HttpGet]
        [Route("api/expenses/{mitarbId}")]
        public IHttpActionResult Get(string mitarbId)
        {
            // The route value is used as the employee id whose expenses are listed.
            List<Mitarbeiterspesen> result = WebTicketLib.GetMitarbeiterspesenListe(mitarbId);

            return Ok(result);
        }

        [HttpPost]
        [Route("api/expenses")]
        public IHttpActionResult Save(Mitarbeiterspesen expense)
        {
            Benutzer user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };

            // The Mitarbeiterspesen is bound from the request body and written together with the
            // caller's context.
            WebTicketLib.WriteMitarbeiterspesen(expense, userContext);

            return Ok();
        }
    }
}
