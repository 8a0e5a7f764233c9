/*
 * Answers a request for one infobox file. Only with art=read and a fileId that matches a stored
 * file does it decode the stored base64 content and write the raw bytes as an octet stream, with
 * the stored file name in a filename header; every other request gets status 404.
 */
using System;
using System.Web;
using ACS.Radix;
using ACS.Radix.Interface;

namespace WebTicketing.API.Handlers
{
    /// <summary>
    /// Reads a file of the infobox (art=read&amp;fileId=…): its bytes, with its name in the header filename.
    /// </summary>
    public class Infobox : IHttpHandler
    {
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            string fileId = context.Request.QueryString["fileId"];
            Infoboxdatei file = context.Request.QueryString["art"] == "read" ? RadixDatabase.Instance.Get<Infoboxdatei>(f => f.ID == fileId) : null;
            if (file == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] bytes = Convert.FromBase64String(file.Inhalt);
            context.Response.ContentType = "application/octet-stream";
            context.Response.AppendHeader("filename", file.Dateiname);
            context.Response.BinaryWrite(bytes);
        }
    }
}
