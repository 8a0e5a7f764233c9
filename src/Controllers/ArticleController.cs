/*
 * Read endpoints for an article return its details with the texts narrowed to one language, its
 * infobox files, its serial number, a newly generated serial number and its prices. Each endpoint
 * passes the route ID to a WebTicketLib call.
 */
using ACS.Radix.Interface;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class ArticleController : ApiController
    {
        [Route("api/article/{id}")]
        public IHttpActionResult Get(string id, string language)
        {
            var article = WebTicketLib.GetArticleDetails(id);
            // Language matching ignores case and surrounding spaces, so language=" de" keeps a
            // text whose Sprid is "DE ".
            article.Artikeltexte = article.Artikeltexte.Where(p => p.Sprid.ToUpper().Trim() == language.ToUpper().Trim()).ToList();
          
            return Ok(article);
        }

        [Route("api/article/{id}/infobox")]
        public IHttpActionResult GetInfobox(string userName, string language, string id)
        {
            // The infobox list is looked up for the userName taken from the query string.
            var infoboxFiles = WebTicketLib.GetInfoboxList(userName, Infoboxtyp.Artikel, id);
            return Ok(infoboxFiles);
        }

        [HttpGet]
        [Route("api/article/{id}/serialno")]
        public IHttpActionResult GetSerialNumber(string id)
        {
            var serialNo = WebTicketLib.GetSerialNumberForArticle(id);

            return Ok(serialNo);
        }

        [Route("api/article/{id}/getnewserialno")]
        public IHttpActionResult GetNewSerialNo(string id)
        {
            Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
            // The caller's Benutzer is turned into a UserContext because generating a new number
            // is done on the caller's behalf.
            UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };
            try
            {
                var serialNo = WebTicketLib.GetNewSerialNumber(id, uc);

                return Ok(serialNo);
            }
            catch (Exception ex)
            {
                // Any exception raised while generating the number is returned as a 500 response
                // that carries the exception.
                return InternalServerError(ex);
            }
        }

        [HttpGet]
        [Route("api/article/{id}/prices")]
        public IHttpActionResult GetPrices(string id)
        {
            var prices = WebTicketLib.GetArticlePrices(id);

            return Ok(prices);
        }
    }
}
