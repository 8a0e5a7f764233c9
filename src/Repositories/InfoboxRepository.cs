using ACS.Radix.Interface;
using System.Web;
using WebTicketing.API.Repositories.Interface;

namespace WebTicketing.API.Repositories{
    public class InfoboxRepository : IInfoboxRepository
    {
        /// <summary>
        /// Returns an empty string for every input; none of the parameters are read.
        /// </summary>
        public string UploadFile(string inUserId, ACS.Radix.Interface.Infoboxtyp inTyp, string inId, int inVerzeichnis, HttpPostedFileBase inPostedFile) 
        {
            return string.Empty;
        }
    }
}
