/*
 * Web API endpoints for ticket activities cover activity types, closing one or many activities,
 * time entries, starting and stopping, state changes, signatures, email jobs, notes, quality
 * controls and spare parts. Every action except SaveSignature hands its work to a static
 * WebTicketLib call. Many write actions first resolve the signed-in name into a Benutzer and wrap
 * its Kode and ID in a UserContext that travels with the call. Closing loads the full ticket
 * detail, changes the status of the selected activities in memory, narrows the ticket's activity
 * list to them and saves the ticket back.
 */
using ACS.Radix.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Http;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;

namespace WebTicketing.API.Controllers
{
	/// <summary>
	/// Every action requires an authenticated caller, and several actions use User.Identity.Name to
	/// look up the caller's Benutzer or Mitarbeiter record.
	/// </summary>
	[Authorize]
	public class ActivityController : ApiController
	{
		[HttpGet]
		[Route("api/activity/types")]
		public IHttpActionResult GetTypes()
		{
			var Activities = WebTicketLib.GetAktivitaetenartList(WebTicketLib.GetUser(User.Identity.Name).ID);
			return Ok(Activities);
		}

		[HttpGet]
		[Route("api/activity/timesInvoicingList")]
		public IHttpActionResult GetTimesInvoicingList()
		{
			var smfakturierarts = WebTicketLib.GetSmfakturierartList();
			return Ok(smfakturierarts);
		}

		[HttpPost]
		[Route("api/activity/{id}/close")]
		public IHttpActionResult Close(string id, ActivityClosingVm activityClosingParams)
		{
			//wenn der ticket schon zugeordnet ist hole aktivität aus der liste
			var ticket = WebTicketLib.GetTicketDetail(activityClosingParams.TicketId, null, false);
			// The whole ticket detail is loaded because the status change is saved through
			// SetTicket on the ticket, not on the activity alone.
			var selectedAct = ticket.Aktivitaeten.Where(p => p.ID == id).FirstOrDefault();

			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };
			// StatusType is matched case-sensitively: "CLOSE" gives Abschliessen, "VERIFY" gives
			// Verifiziert, and "NEW" gives Kannfakturiert plus the new activity note and
			// collaborator. Any other value, including null or "close", falls through to
			// Abgeschlossen.
			switch (activityClosingParams.StatusType)
			{
				case "CLOSE":
					selectedAct.Zustandstatus = Zustandstatusenum.Abschliessen;
					break;

				case "VERIFY":
					selectedAct.Zustandstatus = Zustandstatusenum.Verifiziert;
					break;

				case "NEW":
					selectedAct.Zustandstatus = Zustandstatusenum.Kannfakturiert;
					selectedAct.Technischenotizneuesticket = activityClosingParams.NewActivityNote;
					selectedAct.Mitarbidneuesticket = activityClosingParams.NewActivityMitarbeiter;
					break;

				default:
					selectedAct.Zustandstatus = Zustandstatusenum.Abgeschlossen;
					break;
			}

			//aktivität muss auch in der Liste enthalten sein
			ticket.Aktivitaeten = ticket.Aktivitaeten.Where(p => p.ID == id).ToList();

			// The saved ticket's activity list now holds just the activity with this id, and it is
			// saved under the caller's UserContext.
			WebTicketLib.SetTicket(ticket, uc);

			return Ok();
		}

		[HttpPost]
		[Route("api/activity/closeMultiple")]
		public IHttpActionResult CloseMultiple(List<ActivityClosingVm> items)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			// The first item's status is applied to every activity in the batch, and the
			// StatusType of the other items is not read. An empty list gives null here, but then
			// no loop runs.
			var statusType = items.FirstOrDefault()?.StatusType;
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			var tickets = new List<Ticket>();
			// Grouping by ticket means each ticket is loaded and saved once. For example, items
			// T1/A1, T1/A2 and T2/A3 give two GetTicketDetail calls and a tickets list of two.
			foreach (var g in items.GroupBy(p => p.TicketId).Select(g => new { TicketId = g.Key, Items = g.ToList() }))
			{
				var tckActIds = g.Items.Select(p => p.ActivityId).ToList();
				var ticket = WebTicketLib.GetTicketDetail(g.TicketId, null, false);
				// Only the requested activities are kept, so only they reach SetTicketList.
				ticket.Aktivitaeten = ticket.Aktivitaeten.Where(p => tckActIds.Contains(p.ID)).ToList();
				foreach (var act in ticket.Aktivitaeten)
				{
					// This takes the first request item with this activity ID, searching all items
					// rather than only this ticket's group, and reads its note and collaborator
					// for the NEW case.
					var item = items.First(p => p.ActivityId == act.ID);
					//neue Aktivität abschliessen status nach einlesen
					switch (statusType)
					{
						case "CLOSE":
							act.Zustandstatus = Zustandstatusenum.Abschliessen;
							break;

						case "VERIFY":
							act.Zustandstatus = Zustandstatusenum.Verifiziert;
							break;

						case "NEW":
							act.Zustandstatus = Zustandstatusenum.Kannfakturiert;
							act.Technischenotizneuesticket = item.NewActivityNote;
							act.Mitarbidneuesticket = item.NewActivityMitarbeiter;
							break;

						default:
							act.Zustandstatus = Zustandstatusenum.Abgeschlossen;
							break;
					}
				}
				tickets.Add(ticket);
			}

			// All changed tickets go out in a single SetTicketList call, and an empty items list
			// still makes the call with an empty list.
			WebTicketLib.SetTicketList(tickets, uc);

			// Email jobs are created only after the tickets were saved, and only for items whose
			// ReportAddresses is not empty.
			foreach (var item in items)
			{
				if (!string.IsNullOrEmpty(item.ReportAddresses))
				{
					WebTicketLib.CreateEmailJob(item.ActivityId, uc, item.ReportAddresses);
				}
			}

			return Ok();
		}

		[HttpGet]
		[Route("api/activity/{activityId}/times")]
		public List<Zeit> GetActivityTimes(string activityId)
		{
			var times = WebTicketLib.GetZeitenlist(activityId);
			return times;
		}

		[HttpDelete]
		[Route("api/activity/{activityId}/times/{timeId}")]
		public IHttpActionResult DeleteTime(string activityId, string timeId)
		{
			WebTicketLib.DeleteTime(timeId);
			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{activityId}/times")]
		public IHttpActionResult SetActivityTimes(List<Zeit> times)
		{
			WebTicketLib.SetTimes(times);
			return Ok();
		}

		[HttpPost]
		[Route("api/activity/start")]
		public IHttpActionResult StartActivity(StartStopActivityModel input)
		{
			// DateTime.Parse reads the string with the server's current culture and throws
			// FormatException on text it cannot parse, so nothing is started in that case.
			var startStopTime = DateTime.Parse(input.StartStopDateString);
			var c = WebTicketLib.GetMitarbeiterForUsername(User.Identity.Name);
			// The activity is started for the Mitarbeiter matched to the signed-in name, not for
			// the Benutzer.
			WebTicketLib.StartAktivitaet(input.ActivityId, c, startStopTime);
			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{id}/stop")]
		public IHttpActionResult StopActivity(StartStopActivityModel input)
		{
			var startStopTime = DateTime.Parse(input.StartStopDateString);
			var c = WebTicketLib.GetMitarbeiterForUsername(User.Identity.Name);
			// StopAktivitaet receives only the collaborator and the time, not an activity ID.
			WebTicketLib.StopAktivitaet(c, startStopTime);
			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{id}/setstate/{activityState}")]
		public IHttpActionResult SetState(string id, string activityState)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.SetActivityState(id, activityState, uc);

			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{id}/signature")]
		public IHttpActionResult SaveSignature(string id, string base64)
		{
			// Because the path starts with "/", the Uri constructor replaces the whole path of the
			// request URI, so the handler is addressed on the same scheme, host and port as this
			// API.
			var request = WebRequest.Create(new Uri(Request.RequestUri, "/handlers/GrafikCreate.ashx?aktid=" + id));
			request.Method = "POST";
			// The base64 text is sent as the raw request body, and the using block closes the
			// stream before GetResponse is called.
			using (var writer = new System.IO.StreamWriter(request.GetRequestStream())) writer.Write(base64);
			// GetResponse throws a WebException on an error status, so a failing handler surfaces
			// as an error here; otherwise the response is disposed without its body being read.
			request.GetResponse().Dispose();

			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{id}/createemailjob")]
		public IHttpActionResult CreateEmailJob(string id, ReportSendingAddressVm address)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.CreateEmailJob(id, uc, address.EmailFax);
			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{id}/reactivate")]
		public IHttpActionResult ReactivateActivity(string id)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.ReactivateActivityAndTicket(id, uc);

			return Ok();
		}

		[HttpGet]
		[Route("api/activity/{id}/notes/{ticketId}")]
		public IHttpActionResult GetNotes(string id, string ticketId)
		{
			var notes = WebTicketLib.GetSmnotizen(ticketId, id);
			return Ok(notes);
		}

		[HttpPost]
		[Route("api/activity/notes/createmessage")]
		public IHttpActionResult CreateMessage(SendMessageModel input)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);

			// An empty or missing SenderUserId makes the signed-in user the sender.
			var selectedUserId = string.IsNullOrEmpty(input.SenderUserId) ? u.ID : input.SenderUserId;
			WebTicketLib.CreateMessage(input.CollaboratorId, input.UserId, input.Message, selectedUserId);

			return Ok();
		}

		[HttpPost]
		[Route("api/activity/notes/{id}")]
		public IHttpActionResult EditNote(string id, NoteVm note)
		{
			// EditNote and CreateNote make the same WriteSmnotizen call, so what is written
			// depends only on the note body.
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.WriteSmnotizen(note, uc);

			return Ok();
		}

		[HttpPost]
		[Route("api/activity/notes")]
		public IHttpActionResult CreateNote(NoteVm note)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.WriteSmnotizen(note, uc);

			return Ok();
		}

		[HttpPost]
		[Route("api/activity/{id}")]
		public IHttpActionResult SaveActivity(string id, Aktivitaet activity)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.SetActivity(activity, uc);

			return Ok();
		}

		[HttpGet]
		[Route("api/activity/qualitycontrols")]
		public IHttpActionResult GetQualityControls([FromUri] QualityControlsParams parameters)
		{
			// [FromUri] binds ArtIds, SnIds and ActivityIds of the parameters object from the
			// query string.
			var qualityControls = WebTicketLib.GetQualityControls(parameters.ArtIds, parameters.SnIds, parameters.ActivityIds);

			return Ok(qualityControls);
		}

		[HttpGet]
		[Route("api/activity/qualityControlCharacteristics")]
		public IHttpActionResult GetArticleQualityCharacteristics([FromUri] List<string> activityIds)
		{
			var items = WebTicketLib.GetArticleQualityCharacteristics(activityIds);
			// The merkmal list is loaded for the same activity IDs, with an empty list passed as
			// the first argument.
			var qualMMlist = WebTicketLib.GetAktivitaetsqualitaetsmerkmalList(new List<string>(), activityIds);
			foreach (var item in items)
			{
				foreach (var qm in item.Qualitaetsmerkmale)
				{
					//fehlende felder aus der Merkmallist holen
					var mm = qualMMlist.FirstOrDefault(p => p.Qualmerkid == qm.Qualmerkid);
					// A Sollwert matching the item's article is preferred. Only when none exists,
					// or Sollwerte is null, is one looked up by Klaid_Tck.
					var ss = mm.Sollwerte?.FirstOrDefault(p => p.Artid == item.Artid);
					if (ss == null)
					{
						ss = mm.Sollwerte?.FirstOrDefault(p => p.Klaid == item.Klaid_Tck);
					}
				}
			}
			return Ok(items);
		}

		[HttpGet]
		[Route("api/activity/qualityControl/mermalList")]
		public IHttpActionResult GetMerkmalList([FromUri] List<string> activityIds)
		{
			var qualMMlist = WebTicketLib.GetAktivitaetsqualitaetsmerkmalList(new List<string>(), activityIds);
			return Ok(qualMMlist);
		}

		[HttpPost]
		[Route("api/activity/qualitycontrols")]
		public IHttpActionResult SaveQualityControl(Qualitaetskontrolle qualityControl)
		{
			Benutzer u = WebTicketLib.GetUser(User.Identity.Name);
			UserContext uc = new UserContext() { UserCode = u.Kode, UserID = u.ID };

			WebTicketLib.SaveQualityControl(qualityControl, uc);

			return Ok();
		}

		[HttpGet]
		[Route("api/activity/{id}/spareparts/{lang}")]
		public IHttpActionResult GetSpareParts(string id, string lang)
		{
			var spareparts = WebTicketLib.GetSparePartsForActivity(id, lang);

			return Ok(spareparts);
		}
	}
}
