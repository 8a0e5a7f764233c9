/*
 * Lists, uploads and downloads infobox files. The integer infoboxType from the route is cast to
 * Infoboxtyp for listing and uploading. Uploads take the first posted file from the underlying
 * ASP.NET request and hand it to an InfoboxRepository held by the controller. Downloads issue an
 * HTTP GET to the Infobox.ashx handler on the same application and stream its response back as an
 * attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.UI.WebControls;
using ACS.Radix.Interface;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;
using WebTicketing.API.Repositories.Interface;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class InfoboxController : ApiController
    {
        /// <summary>
        /// Web API creates a controller per request, so each request gets its own repository
        /// instance.
        /// </summary>
        IInfoboxRepository _infoboxRepo = new Repositories.InfoboxRepository();

        [Route("api/infobox/{infoboxType}/{id}")]
        public IHttpActionResult Get(int infoboxType, string id)
        {
            // A plain cast accepts any int, whether or not it names a defined Infoboxtyp value.
            var type = (Infoboxtyp)infoboxType;
            List<Infoboxdatei> result = WebTicketLib.GetInfoboxList(User.Identity.Name, type, id);

            return Ok(result);
        }

        [HttpPost]
        [Route("api/infobox/{infoboxType}/{id}")]
        public IHttpActionResult UploadFile(int infoboxType, string id)
        {
            // MS_HttpContext holds the HttpContextBase when hosted in ASP.NET. Files[0] takes only
            // the first uploaded file and throws when no file was posted.
            var file = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Files[0];
            _infoboxRepo.UploadFile(User.Identity.Name, (Infoboxtyp)infoboxType, id, 0, file);
            return Ok();
        }

        [HttpGet]
        [Route("api/infobox/download/{documentId}")]
        public HttpResponseMessage DownloadFile(string documentId)
        {
            // Resolves the handler path against the current request's absolute URI and appends the
            // query, so documentId 42 gives the application's Handlers/Infobox.ashx followed by
            // ?art=read&download=true&fileId=42.
            var uri = new Uri(Request.RequestUri, Url.Content("~/Handlers/Infobox.ashx")) + $"?art=read&download=true&fileId={documentId}";

            WebRequest fileRequest = WebRequest.Create(uri);
            fileRequest.Method = "GET";

            WebResponse fileResponse = null;
            try
            {
                fileResponse = fileRequest.GetResponse();

                var filename = fileResponse.Headers["filename"];

                // Int32.Parse throws when the handler sends no content-length header, and that
                // exception reaches the catch block below.
                var contentLength = Int32.Parse(fileResponse.Headers["content-length"]);

                HttpResponseMessage returnResp = new HttpResponseMessage(HttpStatusCode.OK);

                var stream = fileResponse.GetResponseStream();

                // The response stream is wrapped rather than copied, so the WebResponse stays open
                // on success and is read while the content is sent.
                returnResp.Content = new StreamContent(stream);
                returnResp.Content.Headers.Add("x-filename", filename);
                returnResp.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                returnResp.Content.Headers.ContentDisposition.FileName = filename;
                returnResp.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                returnResp.Content.Headers.ContentLength = contentLength;

                return returnResp;
            }
            catch (Exception ex)
            {
                (fileResponse ?? (ex as WebException)?.Response)?.Dispose();
                // The line above disposes either the response already obtained or the one carried
                // by a WebException, freeing the connection before throw; rethrows with the
                // original stack trace.
                throw;
            }
        }
    }
}
