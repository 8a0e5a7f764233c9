/*
 * Exposes ticket operations on routes under api/ticket; each action passes route, query or body
 * values to a static WebTicketLib call and returns the result through Ok. Most actions first look
 * up the signed-in user with WebTicketLib.GetUser(User.Identity.Name) and pass a UserContext built
 * from that user's Kode and ID. The controller keeps no state between requests. Its only logic of
 * its own joins field definitions with stored values and clears serial-number search terms.
 * Exceptions from library calls are uncaught and propagate, except in SaveSerialNumber, which
 * turns them into a 400 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using ACS.Radix.Interface;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;

namespace WebTicketing.API.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller, and User.Identity.Name, used for the user
    /// lookups below, comes from that identity.
    /// </summary>
    [Authorize]
    public class TicketController : ApiController
    {
        [HttpGet]
        [Route("api/ticket/{dokId}/additional")]
        public IHttpActionResult GetAdditionalFields(string dokId)
        {
            // Stored values are read by document id alone, with no user context.
            var resultList = WebTicketLib.GetTicketAdditionalFields(dokId);
            return Ok(resultList);
        }

        [HttpGet]
        [Route("api/ticket/{ticketId}/additionaldef")]
        public IHttpActionResult GetAdditionalFieldDefinitions(string ticketId)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            // The definitions depend only on the caller's UserContext.
            var resultList = WebTicketLib.GetTicketAdditionalFieldDefinitions(new UserContext { UserCode = user.Kode, UserID = user.ID });
            return Ok(resultList);
        }

        [HttpGet]
        [Route("api/ticket/{dokId}/additionalsummary")]
        public IHttpActionResult GetAdditionalFieldSummary(string dokId)
        {
            // Builds one view model per definition, so definitions without a stored value still
            // reach the client.
            var additionalFieldVms = new List<AdditionalFieldVm>();
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var definitions = WebTicketLib.GetTicketAdditionalFieldDefinitions(new UserContext { UserCode = user.Kode, UserID = user.ID });
            var additionalFields = WebTicketLib.GetTicketAdditionalFields(dokId);
            // The output keeps the definition order, and stored values with no matching definition
            // are dropped. Example: definitions A and B with stored values for A and C give two
            // entries: A with its value and B with an empty Zusatzfelder.
            foreach (var def in definitions)
            {
                // If several stored values share a definition id, only the first one in the list
                // is used.
                var field = additionalFields.Where(p => p.Zusatzfelderdefinition.ZusFeldDefId == def.ZusFeldDefId).FirstOrDefault();
                // An empty Zusatzfelder replaces null, so each entry carries a value object.
                field = field == null ? new ACS.Radix.Interface.Zusatzfelder() : field;
                additionalFieldVms.Add(new AdditionalFieldVm { AdditionalFieldDefinition = def, AdditionalFieldValue = field });
            }
            return Ok(additionalFieldVms);
        }

        [HttpGet]
        [Route("api/ticket/{dokId}/additionalvalues/{zusfeldDef}")]
        public IHttpActionResult GetAdditionalFieldsValues(string dokId, string zusfeldDef)
        {
            var resultList = WebTicketLib.GetTicketAdditionalFieldValues(dokId, zusfeldDef);
            return Ok(resultList);
        }

        /// <summary>
        /// This action has no verb attribute, so Web API picks GET from the "Get" name prefix. lang
        /// has no default, so it must be in the query string; loadLastActivityDate is false when
        /// omitted.
        /// </summary>
        [Route("api/ticket/{ticketId}")]
        public IHttpActionResult Get(string ticketId, string lang, bool loadLastActivityDate = false)
        {
            var ticket = WebTicketLib.GetTicketDetail(ticketId, lang, loadLastActivityDate);
            return Ok(ticket);
        }


        [HttpPost]
        [Route("api/ticket/classification/{klaId}/{ticketClassificationId?}")]
        public IHttpActionResult UpdateClassificationAssignToTicket(string klaId, Ticketklassifizierung ticketClassification, string ticketClassificationId = "")
        {
            // Returns 400 before any user lookup when klaId is null or empty.
            if (string.IsNullOrEmpty(klaId))
            {
                return BadRequest("TicketId or KlaId are empty");
            }
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            var result = WebTicketLib.SaveTicketClassification(ticketClassificationId, klaId, userContext, ticketClassification);
            return Ok(result);
        }

        /// <summary>
        /// Web API maps this to POST from the method name. Unlike most actions, it passes the whole
        /// user object instead of a UserContext.
        /// </summary>
        [Route("api/ticket")]
        public IHttpActionResult Post(TicketVM newTicket)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var result = WebTicketLib.CreateTicket(newTicket, user);
            return Ok(result);
        }

        [Route("api/ticket/serialNumbers/{ticketId}/{inNurErsatzteile}/{serverSideSearch}/{inSprid}/{searchTerm?}")]
        public IHttpActionResult GetSerialNumbers(string ticketId, string inNurErsatzteile, bool serverSideSearch, string inSprid, string searchTerm = "")
        {
            // The search term reaches the library only when serverSideSearch is true. Example:
            // serverSideSearch=false with searchTerm "abc" sends "".
            searchTerm = serverSideSearch ? searchTerm : "";
            // The library receives the user name itself, not a UserContext.
            var resultList = WebTicketLib.GetErsatzteileList(User.Identity.Name, ticketId, inNurErsatzteile, inSprid, searchTerm);
            return Ok(resultList);
        }

        /// <summary>
        /// Overload of the action above, selected by its route, which adds a depot id.
        /// </summary>
        [Route("api/ticket/serialNumbersByDepot/{depotId}/{ticketId}/{inNurErsatzteile}/{serverSideSearch}/{inSprid}/{searchTerm?}")]
        public IHttpActionResult GetSerialNumbers(string depotId, string ticketId, string inNurErsatzteile, bool serverSideSearch, string inSprid, string searchTerm = "")
        {
            searchTerm = serverSideSearch ? searchTerm : "";
            var resultList = WebTicketLib.GetErsatzteileListByDepotId(User.Identity.Name, depotId, ticketId, inNurErsatzteile, inSprid, searchTerm);
            return Ok(resultList);
        }

        [HttpGet]
        [Route("api/ticket/serialNumbersCalcCount")]
        public IHttpActionResult GetSerialNumbersCalcCount(string ticketId, string depotId)
        {
            // Only the user's Kode is passed; ticketId and depotId come from the query string.
            var resListCount = WebTicketLib.GetKalkErsatzteileCount(WebTicketLib.GetUser(User.Identity.Name).Kode, depotId, ticketId);
            return Ok(resListCount);
        }

        [HttpGet]
        [Route("api/ticket/serialNumbersCalc")]
        public IHttpActionResult GetSerialNumbersCalc(string ticketId, string depotId, string inSprid)
        {
            var resultList = WebTicketLib.GetKalkErsatzteileList(WebTicketLib.GetUser(User.Identity.Name).Kode, depotId, ticketId, inSprid);
            return Ok(resultList);
        }

        [Route("api/ticket/warehouses")]
        public IHttpActionResult GetWarehouseList()
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            // The true argument is forwarded unchanged to GetDepotList.
            var resultList = WebTicketLib.GetDepotList(new UserContext { UserCode = user.Kode, UserID = user.ID }, true);
            // Sorts ascending by Depotkode. OrderBy is stable, so depots with equal codes keep the
            // library's order.
            resultList = resultList.OrderBy(s => s.Depotkode).ToList();

            return Ok(resultList);
        }

        [Route("api/ticket/getticketinforeport")]
        public IHttpActionResult GetValueFromConfiguration()
        {
            // Returns the raw configuration value stored under "TicketInfoReportIDs".
            var reportId = WebTicketLib.GetValueFromConfiguration("TicketInfoReportIDs");
            return Ok(reportId);
        }

        [HttpPost]
        [Route("api/ticket/{ticketId}/sendticketinforeport/{reportId?}")]
        public IHttpActionResult SendTicketInfoWithReportId(string ticketId, string reportId = "")
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };


            // The report goes to the signed-in user's Email. reportId is "" when the optional
            // route segment is omitted. Nothing is returned beyond a bodyless 200.
            WebTicketLib.SendTicketInfoWithReportId(ticketId, userContext, user.Email, reportId);

            return Ok();
        }

        [HttpPost]
        [Route("api/ticket/saveserialnumber")]
        public IHttpActionResult SaveSerialNumber(BuchenErsatzteil serialNumberToSave)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            // Only SetErsatzteil is inside the try block. A failure in GetUser above is not turned
            // into a 400.
            try
            {
                WebTicketLib.SetErsatzteil(serialNumberToSave, new UserContext { UserCode = user.Kode, UserID = user.ID });
            }
            catch (Exception ex)
            {
                // The exception message goes to the client as the 400 body.
                return BadRequest(ex.Message);
            }
            return Ok();
        }

        [HttpDelete]
        [Route("api/ticket/spareparts/{id}")]
        public IHttpActionResult DeleteSparePart(string id)
        {
            // Deletes by id without a user context.
            WebTicketLib.DeleteErsatzteil(id);
            return Ok();
        }

        [HttpPost]
        [Route("api/ticket/changeserialnowithdata")]
        public IHttpActionResult ChangeSerialNoWithData(NewTicketArticleSerialNumberVm model)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            // Unpacks the view model into separate arguments; the library result is returned to
            // the client.
            var result = WebTicketLib.SetTicketArticleSerialNumberWithData(model.TicketId, model.TicketArticleId, model.SerialNumber, model.ArticleId, model.ManufacturerSerialNumber, model.Description, userContext);
            return Ok(result);
        }

        [HttpPost]
        [Route("api/ticket/changeserialno")]
        public IHttpActionResult ChangeSerialNo(ChangeSerialNoVm model)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            var result = WebTicketLib.SetTicketartikelSeriennummer(model.TicketId, model.TicketArticleId, model.SerialNoId, userContext);

            return Ok(result);
        }

        [HttpPost]
        [Route("api/ticket/createticketarticle")]
        public IHttpActionResult CreateTicketArticle(CreateTicketArticleModel model)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            WebTicketLib.CreateTicketArticle(model.InTckID, model.InSnID, model.InSeriennummer, model.InArtID, model.InHerstellerseriennummer, model.InBemerkung, userContext);

            // Returns the request model it received, not a library result.
            return Ok(model);
        }

        [HttpDelete]
        [Route("api/ticket/deleteticketarticle/{id}")]
        public IHttpActionResult DeleteTicketArticle(string id)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            // Unlike DeleteSparePart, this delete passes the caller's UserContext.
            WebTicketLib.DeleteTicketArticle(id, userContext);
            return Ok();
        }

        [HttpPost]
        [Route("api/ticket/{dokid}/additional")]
        public IHttpActionResult SetAdditionalFields(string dokid, List<Zusatzfelder> additionalFields)
        {
            // The body list is saved against the document id from the route.
            WebTicketLib.SaveTicketAdditionalFields(additionalFields, dokid);
            return Ok();
        }

        /// <summary>
        /// Shares its route template with the GET action Get and is told apart by verb. The ticket
        /// itself comes from the request body.
        /// </summary>
        [HttpPost]
        [Route("api/ticket/{id}")]
        public IHttpActionResult SetTicket(Ticket ticket)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            var result = WebTicketLib.SetTicket(ticket, userContext);
            return Ok(result);
        }

        [HttpPost]
        [Route("api/ticket/setList/")]
        public IHttpActionResult SetTicketList(List<Ticket> tickets)
        {
            var user = WebTicketLib.GetUser(User.Identity.Name);
            var userContext = new UserContext { UserCode = user.Kode, UserID = user.ID };
            // Batch form of SetTicket: the whole list is passed in one call with one UserContext.
            var result = WebTicketLib.SetTicketList(tickets, userContext);
            return Ok(result);
        }

        [HttpGet]
        [Route("api/ticket/newTicketRegisters")]
        public IHttpActionResult GetNewTicketRegisterList()
        {
            // The library receives only the caller's user name.
            var resultList = WebTicketLib.GetNewTicketRegisterList(User.Identity.Name);
            return Ok(resultList);
        }
    }
}
