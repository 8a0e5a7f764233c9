/*
 * Plain data carrier for one access-data entry: its group, serial number, user, notes, contact
 * fields, access level and modification stamp, all as settable properties with no logic.
 */
using System.Web;

namespace WebTicketing.API.Models
{
    public class AccessDataVm
    {
        public string AccessDataGroupId { get; set; }
        public string AccessDataGroup { get; set; }
        public string SerialNumber { get; set; }
        public string User { get; set; }
        /// <summary>
        /// Only a flag; the class itself carries no password value.
        /// </summary>
        public bool PassAvailable { get; set; }
        public string Note { get; set; }
        public string Note2 { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public int AccessLevel { get; set; }
        public string ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string Snid { get; set; }
        public string GroupId { get; set; }
    }
}
