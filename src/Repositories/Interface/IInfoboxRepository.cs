/*
 * Declares one upload operation that stores a posted file for an infobox entry and returns a
 * string.
 */
using ACS.Radix.Interface;
using System.Web;

namespace WebTicketing.API.Repositories.Interface
{
    public interface IInfoboxRepository
    {
        string UploadFile(string inUserId, Infoboxtyp inTyp, string inId, int inVerzeichnis, HttpPostedFileBase inPostedFile);
    }
}
