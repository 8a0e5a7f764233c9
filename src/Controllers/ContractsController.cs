/*
 * Exposes one authorized GET endpoint that returns the contract list for a serial number and
 * customer. It hands the route values and the language straight to WebTicketLib and returns the
 * resulting list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.UI.WebControls;
using ACS.Radix.Interface;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class ContractsController : ApiController
    {
        /// <summary>
        /// Gets contracts for the given SerialNo
        /// </summary>
        /// <param name="id"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        [Route("api/serialnumber/{id}/contracts/{customerId}")]
        public IHttpActionResult Get(string id, string customerId, string language)
        {
            // language is not in the route template, so Web API binds it from the query string.
            // DateTime.MinValue is passed as the fourth argument.
            List<SeriennummerVertrag> contracts = WebTicketLib.GetSeriennummerVertragList(id, customerId, language, DateTime.MinValue);
            
            return Ok(contracts);
        }
    }
}
