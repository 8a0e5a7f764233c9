/*
 * Holds the detail rows of one serial number and splits them by SnDetArtType into two derived
 * views: type 0 and type 1.
 */
using System.Collections.Generic;
using System.Linq;
using ACS.Radix.Interface;

namespace WebTicketing.API.Models
{
    public class SerialNoParts
    {
        public string SnId { get; set; }

        public List<SnDetails> DetailList { get; set; }
        /// <summary>
        /// Rebuilt as a new list on every read; a null DetailList yields null rather than an empty
        /// list.
        /// </summary>
        public List<SnDetails> Accessories
        {
            get
            {
                return DetailList?.Where(p => p.SnDetArtType == 0).ToList();
            }
        }

        public List<SnDetails> SpareParts
        {
            get
            {
                return DetailList?.Where(p => p.SnDetArtType == 1).ToList();
            }
        }
    }
}
