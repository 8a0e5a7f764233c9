/*
 * Stores an uploaded file in the database as an Infoboxdatei row tied to an entity by type and id,
 * with the content Base64-encoded in Inhalt.
 */
using ACS.Radix;
using ACS.Radix.Interface;
using System;
using System.IO;
using System.Web;
using WebTicketing.API.Repositories.Interface;

namespace WebTicketing.API.Repositories{
    public class InfoboxRepository : IInfoboxRepository
    {
        /// <summary>
        /// Stores the posted file in the infobox of the entity; returns the new file's id.
        /// </summary>
        public string UploadFile(string inUserId, ACS.Radix.Interface.Infoboxtyp inTyp, string inId, int inVerzeichnis, HttpPostedFileBase inPostedFile) 
        {
            // Asks for ContentLength bytes; ReadBytes returns fewer if the stream ends early, and
            // Groesse then records the count actually read.
            var bytes = new BinaryReader(inPostedFile.InputStream).ReadBytes(inPostedFile.ContentLength);
            // The id is generated before the insert so it can be returned. Path.GetFileName keeps
            // only the name part, so C:\docs\a.pdf becomes a.pdf.
            var file = new Infoboxdatei
            {
                ID = RadixDatabase.Instance.NewId(),
                Typ = inTyp,
                Bezugid = inId,
                Verzeichnis = inVerzeichnis,
                Dateiname = Path.GetFileName(inPostedFile.FileName),
                Groesse = bytes.Length,
                Datum = DateTime.Now,
                Benutzer = inUserId,
                Inhalt = Convert.ToBase64String(bytes)
            };
            RadixDatabase.Instance.Insert(file);
            return file.ID;
        }
    }
}
