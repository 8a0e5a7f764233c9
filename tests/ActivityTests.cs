/*
 * Xunit tests that drive the activity endpoints of the running host over HTTP through the shared
 * HostFixture and check the JSON it returns. Most tests first create a fresh ticket with NewTicket
 * and then act only on it, so the changes they make don't reach other tests. The rest read fixed
 * seed records (A1, A4, SN3, ART1) that no test changes. Writes that leave no readable trace, such
 * as mail jobs and messages, are checked against the text HostFixture.Protocol returns. Asserted
 * codes and numbers are the states and seed values the host is expected to produce.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

/// <summary>
/// All tests in the "host" collection share one HostFixture and don't run in parallel with each
/// other. That is why each test creates its own ticket rather than editing shared ones.
/// </summary>
[Collection("host")]
public class ActivityTests(HostFixture host)
{
    [Fact]
    public async Task TypesAndInvoicingKinds()
    {
        // The activity types must be exactly REP then WAR, in this order.
        Assert.Equal(new[] { "REP", "WAR" }, ((JArray)await host.Get("api/activity/types")).Select(t => (string)t["kode"]));
        Assert.Equal(2, ((JArray)await host.Get("api/activity/timesInvoicingList")).Count);
    }

    [Fact]
    public async Task StartedActivityTimeIsStoppedAndListed()
    {
        var (_, activity) = await NewTicket();
        // Start and stop take a "yyyy-MM-dd HH:mm" string. The stop at 11:15 must come back as
        // that exact DateTime.
        await host.Post("api/activity/start", new { ActivityId = activity, StartStopDateString = "2026-12-14 10:00" });
        // Single fails unless starting created exactly one time entry. Its end is still null while
        // the activity runs.
        Assert.Null((string)(await host.Get($"api/activity/{activity}/times")).Single()["ende"]);
        await host.Post($"api/activity/{activity}/stop", new { ActivityId = activity, StartStopDateString = "2026-12-14 11:15" });
        var time = (await host.Get($"api/activity/{activity}/times")).Single();
        // M1 is named in neither request, so this pins the employee the host books started times
        // to.
        Assert.Equal("M1", (string)time["mitarbid"]);
        Assert.Equal(new DateTime(2026, 12, 14, 11, 15, 0), (DateTime)time["ende"]);
    }

    [Fact]
    public async Task TimesAreSavedChangedAndDeleted()
    {
        var (_, activity) = await NewTicket();
        await host.Post($"api/activity/{activity}/times", new[] { new { Aktid = activity, Mitarbid = "M1", Beginn = "2026-12-13T08:00:00", Ende = "2026-12-13T09:00:00", Zeitkode = "ARBEIT" } });
        // The time is read back to get its id and lower-case field names, then its end is moved
        // from 9:00 to 10:00.
        var time = (JObject)(await host.Get($"api/activity/{activity}/times")).Single();
        time["ende"] = "2026-12-13T10:00:00";
        // Posting the row with its id must replace it. If it were added as a second row, Single
        // below would throw.
        await host.Post($"api/activity/{activity}/times", new[] { time });
        Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), (DateTime)(await host.Get($"api/activity/{activity}/times")).Single()["ende"]);

        // The delete has no body, and success is judged only by the status code. The empty list
        // afterwards shows the row was removed.
        Assert.True((await host.Send(HttpMethod.Delete, $"api/activity/{activity}/times/{time["id"]}", null)).IsSuccessStatusCode);
        Assert.Empty((JArray)await host.Get($"api/activity/{activity}/times"));
    }

    [Fact]
    public async Task CloseEndsTheActivityAndTheTicket()
    {
        var (ticket, activity) = await NewTicket();
        // CLOSE on a ticket's only activity must set the activity's zustandstatus to 1 and the
        // whole ticket's to 4.
        await host.Post($"api/activity/{activity}/close", new { ActivityId = activity, TicketId = ticket, StatusType = "CLOSE" });
        var detail = await host.Get($"api/ticket/{ticket}?lang=de");
        Assert.Equal(1, (int)detail["aktivitaeten"].Single()["zustandstatus"]);
        Assert.Equal(4, (int)detail["zustandstatus"]);
    }

    [Fact]
    public async Task VerifySendsTheActivityToControl()
    {
        var (ticket, activity) = await NewTicket();
        // VERIFY instead leaves the activity at zustandstatus 2 with state code IK.
        await host.Post($"api/activity/{activity}/close", new { ActivityId = activity, TicketId = ticket, StatusType = "VERIFY" });
        var stored = (await host.Get($"api/ticket/{ticket}?lang=de"))["aktivitaeten"].Single();
        Assert.Equal(2, (int)stored["zustandstatus"]);
        Assert.Equal("IK", (string)stored["smzustandkode"]);
    }

    [Fact]
    public async Task NewGivesAFollowUpTicketForTheEmployeeNamed()
    {
        var (ticket, activity) = await NewTicket();
        // The Guid makes the note unique, so only the follow-up ticket this run created can match
        // it among all of customer K2's tickets.
        string note = "Folgeauftrag " + Guid.NewGuid();
        await host.Post($"api/activity/{activity}/close", new { ActivityId = activity, TicketId = ticket, StatusType = "NEW", NewActivityNote = note, NewActivityMitarbeiter = "M3" });
        // NEW gives the closed activity zustandstatus 3 and opens a follow-up ticket.
        Assert.Equal(3, (int)(await host.Get($"api/ticket/{ticket}?lang=de"))["aktivitaeten"].Single()["zustandstatus"]);

        JToken followUp = null;
        // The list rows carry no description, so each ticket's detail is fetched. If several
        // matched, the last one would win.
        foreach (var row in (JArray)await host.Get("api/ticketlist/customer/K2"))
        {
            var candidate = await host.Get($"api/ticket/{row["id"]}?lang=de");
            if ((string)candidate["technischebeschreibung"] == note) followUp = candidate;
        }
        Assert.NotNull(followUp);
        // The follow-up's single activity must belong to the employee named in
        // NewActivityMitarbeiter, not to the caller.
        Assert.Equal("M3", (string)followUp["aktivitaeten"].Single()["mitarbid"]);
    }

    [Fact]
    public async Task OtherStateClosesTheActivityAloneAndLeavesTheOthers()
    {
        var (ticket, first) = await NewTicket();
        var detail = (JObject)await host.Get($"api/ticket/{ticket}?lang=de");
        // A second activity is built by cloning the first one's JSON under a new id and posting
        // it. The ticket then has two open activities.
        var second = (JObject)detail["aktivitaeten"][0].DeepClone();
        second["id"] = "second-of-" + ticket;
        await host.Post($"api/activity/{second["id"]}", second);

        // DONE closes only the named activity (zustandstatus 4). Because the second activity stays
        // at 0, the ticket stays at 0 too, unlike CLOSE on a single activity.
        await host.Post($"api/activity/{first}/close", new { ActivityId = first, TicketId = ticket, StatusType = "DONE" });
        detail = (JObject)await host.Get($"api/ticket/{ticket}?lang=de");
        Assert.Equal(4, (int)detail["aktivitaeten"].Single(a => (string)a["id"] == first)["zustandstatus"]);
        Assert.Equal(0, (int)detail["aktivitaeten"].Single(a => (string)a["id"] == (string)second["id"])["zustandstatus"]);
        Assert.Equal(0, (int)detail["zustandstatus"]);
    }

    [Fact]
    public async Task CloseMultipleClosesEachAndMailsItsReport()
    {
        var (ticket1, activity1) = await NewTicket();
        var (ticket2, activity2) = await NewTicket();
        // Both close requests go in one call, each with its own report address, so the protocol
        // check below shows the addresses weren't mixed up.
        await host.Post("api/activity/closeMultiple", new[]
        {
            new { ActivityId = activity1, TicketId = ticket1, StatusType = "CLOSE", ReportAddresses = "a@customer.example" },
            new { ActivityId = activity2, TicketId = ticket2, StatusType = "CLOSE", ReportAddresses = "b@customer.example" }
        });
        Assert.Equal(4, (int)(await host.Get($"api/ticket/{ticket1}?lang=de"))["zustandstatus"]);
        Assert.Equal(4, (int)(await host.Get($"api/ticket/{ticket2}?lang=de"))["zustandstatus"]);
        string protocol = await HostFixture.Protocol();
        // These fragments depend on the logged row's property names and their order. Reportid is
        // null because no report was named.
        Assert.Contains($"\"Aktid\":\"{activity1}\",\"Reportid\":null,\"Adressen\":\"a@customer.example\"", protocol);
        Assert.Contains($"\"Aktid\":\"{activity2}\",\"Reportid\":null,\"Adressen\":\"b@customer.example\"", protocol);
    }

    [Fact]
    public async Task StateReactivationAndEmailJob()
    {
        var (ticket, activity) = await NewTicket();
        // setstate takes the state code from the route and has no body.
        await host.Post($"api/activity/{activity}/setstate/ZB");
        Assert.Equal("ZB", (string)(await host.Get($"api/ticket/{ticket}?lang=de"))["aktivitaeten"].Single()["smzustandkode"]);

        await host.Post($"api/activity/{activity}/close", new { ActivityId = activity, TicketId = ticket, StatusType = "CLOSE" });
        // Reactivating a closed activity sets the activity and the ticket back to zustandstatus 0.
        // It must also set state IB, not the ZB chosen before the close.
        await host.Post($"api/activity/{activity}/reactivate");
        var detail = await host.Get($"api/ticket/{ticket}?lang=de");
        Assert.Equal(0, (int)detail["zustandstatus"]);
        Assert.Equal(0, (int)detail["aktivitaeten"].Single()["zustandstatus"]);
        Assert.Equal("IB", (string)detail["aktivitaeten"].Single()["smzustandkode"]);

        // An email job needs only the address. The ticket and activity ids in the logged row come
        // from the route and from the activity itself.
        await host.Post($"api/activity/{activity}/createemailjob", new { EmailFax = "report@customer.example" });
        Assert.Contains($"\"Tckid\":\"{ticket}\",\"Aktid\":\"{activity}\",\"Reportid\":null,\"Adressen\":\"report@customer.example\"", await HostFixture.Protocol());
    }

    [Fact]
    public async Task NotesAreWrittenChangedAndMessagesSent()
    {
        var (ticket, activity) = await NewTicket();
        await host.Post("api/activity/notes", new { Tckid = ticket, Aktid = activity, Notiz = "Teil bestellt" });
        var note = (JObject)(await host.Get($"api/activity/{activity}/notes/{ticket}")).Single();
        // No employee is sent with the note, so this pins the employee code the host fills in for
        // the caller.
        Assert.Equal("JD", (string)note["mitarbkode"]);
        note["notiz"] = "Teil geliefert";
        // The note is posted back under its smnotizid. The Single below then shows it was changed,
        // not copied.
        await host.Post($"api/activity/notes/{note["smnotizid"]}", note);
        Assert.Equal("Teil geliefert", (string)(await host.Get($"api/activity/{activity}/notes/{ticket}")).Single()["notiz"]);

        // Both messages have UserId 2. Without SenderUserId the sender logged is 1, and with it
        // the sender is 2, so the sender comes only from SenderUserId.
        await host.Post("api/activity/notes/createmessage", new { CollaboratorId = "M3", UserId = "2", Message = "Bitte zurückrufen" });
        await host.Post("api/activity/notes/createmessage", new { CollaboratorId = "M3", UserId = "2", Message = "Im Namen von Max", SenderUserId = "2" });
        string protocol = await HostFixture.Protocol();
        Assert.Contains("\"Absenderbenid\":\"1\",\"Text\":\"Bitte zurückrufen\"", protocol);
        Assert.Contains("\"Absenderbenid\":\"2\",\"Text\":\"Im Namen von Max\"", protocol);
    }

    [Fact]
    public async Task ChangedActivityIsSaved()
    {
        var (ticket, activity) = await NewTicket();
        var stored = (JObject)(await host.Get($"api/ticket/{ticket}?lang=de"))["aktivitaeten"].Single();
        stored["beschreibung"] = "Geändert";
        await host.Post($"api/activity/{activity}", stored);
        Assert.Equal("Geändert", (string)(await host.Get($"api/ticket/{ticket}?lang=de"))["aktivitaeten"].Single()["beschreibung"]);
    }

    [Fact]
    public async Task QualityControlCharacteristicsAndRecords()
    {
        // Article ART1 of activity A1 must list its characteristics as QM1 then QM2, in this
        // order.
        var characteristics = (await host.Get("api/activity/qualityControlCharacteristics?activityIds=A1")).Single();
        Assert.Equal("ART1", (string)characteristics["artid"]);
        var ids = characteristics["qualitaetsmerkmale"].Select(m => (string)m["qualmerkid"]).ToList();
        Assert.Equal(new[] { "QM1", "QM2" }, ids);
        var merkmale = ((JArray)await host.Get("api/activity/qualityControl/mermalList?activityIds=A1")).Select(m => (string)m["qualmerkid"]);
        // Xunit's Subset takes the superset first, so the characteristic list must contain every
        // id found above. It may contain more.
        Assert.Subset(merkmale.ToHashSet(), ids.ToHashSet());

        // The record names no user, so this pins the user name the host stores with it.
        await host.Post("api/activity/qualitycontrols", new { Aktid = "A4", Snid = "SN3", Artid = "ART1", Qualmerkid = "QM1", Wert = "3.9 bar" });
        var records = (JArray)await host.Get("api/activity/qualitycontrols?ActivityIds=A4&SnIds=SN3");
        Assert.Equal("3.9 bar", (string)records.Single()["wert"]);
        Assert.Equal("JDOE", (string)records.Single()["benutzer"]);
        // A1 with ART1 must hold exactly two records in the seed data. The record added above is
        // on A4, so it doesn't change this count.
        Assert.Equal(2, ((JArray)await host.Get("api/activity/qualitycontrols?ActivityIds=A1&ArtIds=ART1")).Count);
    }

    [Fact]
    public async Task SparePartsBookedOnTheActivity()
    {
        // The language comes last in the route. With en, part names are read in English.
        var parts = (JArray)await host.Get("api/activity/A1/spareparts/en");
        Assert.Contains(parts, p => (string)p["artbezeichnung"] == "Seal 20 mm");
    }

    private async Task<(string Ticket, string Activity)> NewTicket()
    {
        // Each call creates a new ticket for customer K2 with contact C5, serial number SN3 and
        // activity type AA1. It returns the ticket's id and the id of its first activity, which
        // the host creates along with the ticket.
        var created = await host.Post("api/ticket", new { CustomerId = "K2", ContactId = "C5", SerialNumberId = "SN3", ActivityTypeId = "AA1", Description = "Testauftrag" });
        return ((string)created["id"], (string)created["aktivitaeten"][0]["id"]);
    }
}
