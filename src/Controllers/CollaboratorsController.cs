/*
 * Returns collaborator lists: either a team's collaborators with the signed-in user's own
 * Mitarbeiter added and duplicates removed by trimmed ID, or the full list. CollaboratorComparer
 * supplies the ID equality used for that deduplication.
 */
using ACS.Radix.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Controllers
{
	[Authorize]
	public class CollaboratorsController : ApiController

	{
		[HttpGet]
		[Route("api/collaborators/{teamId?}")]
		public IHttpActionResult Get(string teamId = null)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			Mitarbeiter m = WebTicketLib.GetMitarbeiterForUsername(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };
			List<Mitarbeiter> allcollaborators = WebTicketLib.GetCollaboratorsForTeam(teamId, uc);
			// The caller's own record is appended so it appears even when the team list lacks it.
			// Distinct keeps the first occurrence, so a team entry with the same ID wins: team ID
			// "M1 " and caller "M1" leave one entry, the team's.
			allcollaborators.Add(m);
			return Ok(allcollaborators.Distinct(new CollaboratorComparer()).ToList());
		}

        [HttpGet]
        [Route("api/collaborators/getlist")]
        public IHttpActionResult GetList()
        {
            List<Mitarbeiter> allcollaborators = WebTicketLib.GetMitarbeiterlist();
			if (allcollaborators == null)
			{
				// A null list from GetMitarbeiterlist becomes a 404, while an empty list still
				// returns 200.
				return NotFound();
			}
            return Ok(allcollaborators);
        }
    }

	public class CollaboratorComparer : IEqualityComparer<Mitarbeiter>
	{
		public bool Equals(Mitarbeiter x, Mitarbeiter y)
		{
			//Check whether the IDs are equal.
			return x.ID.Trim() == y.ID.Trim();
		}

		// If Equals() returns true for a pair of objects 
		// then GetHashCode() must return the same value for these objects.

		public int GetHashCode(Mitarbeiter obj)
		{
			// The hash is taken from the trimmed ID, so IDs that Equals treats as equal, such as
			// "A1" and "A1 ", get the same hash.
			int hashId = obj.ID.Trim().GetHashCode();

			return hashId;
		}
	}

}
