using System;
using System.IO;
using System.Web;
using ACS.Radix;
using ACS.Radix.Interface;

namespace WebTicketing.API.Handlers
{
    /// <summary>
    /// Stores the posted image (base64, or a data URL) as the signature file in the infobox of the
    /// activity aktid, in place of an earlier one.
    /// </summary>
    public class GrafikCreate : IHttpHandler
    {
        public const string SignatureFileName = "Unterschrift.png";

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            string aktId = context.Request.QueryString["aktid"];
            string image = new StreamReader(context.Request.InputStream).ReadToEnd();
            image = image.Substring(image.LastIndexOf(',') + 1).Trim();
            var file = new Infoboxdatei
            {
                ID = RadixDatabase.Instance.NewId(),
                Typ = Infoboxtyp.Aktivitaet,
                Bezugid = aktId,
                Dateiname = SignatureFileName,
                Groesse = Convert.FromBase64String(image).Length,
                Datum = DateTime.Now,
                Inhalt = image
            };
            RadixDatabase.Instance.Delete<Infoboxdatei>(f => f.Typ == Infoboxtyp.Aktivitaet && f.Bezugid == aktId && f.Dateiname == SignatureFileName);
            RadixDatabase.Instance.Insert(file);
        }
    }
}
