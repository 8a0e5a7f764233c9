/*
 * Exercises the ticket endpoints over HTTP through HostFixture.Get, Post and Send against seed
 * data. It covers the employee and plan lists, the customer and serial-number lists, ticket
 * detail, creating a ticket, classifications, additional fields, saving changed tickets and
 * queuing the info report as an email job. Requests take the caller's user name as an optional
 * last argument; without one, jdoe's requests are accepted and mmuster's are refused. Several
 * tests change the shared seed tickets T2 and T3, and the "host" collection keeps them from
 * running in parallel with the other classes that use the same fixture.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class TicketTests(HostFixture host)
{
    [Fact]
    public async Task TicketListIsTheEmployeesTicketsInWorkSorted()
    {
        var list = (JArray)await host.Get("api/ticketlist?userName=jdoe");
        var codes = list.Select(t => (string)t["kode"]).ToList();
        Assert.DoesNotContain("TCK00004", codes);
        // Expected order is TCK00002 first, which has no plan date, then TCK00003 planned for
        // 14.12.2026 10:00, then TCK00001. TCK00004 is left out altogether.
        Assert.True(codes.IndexOf("TCK00002") < codes.IndexOf("TCK00003") && codes.IndexOf("TCK00003") < codes.IndexOf("TCK00001"));
        var planless = list.Single(t => (string)t["kode"] == "TCK00002");
        // A missing plan date comes back as an empty string, not null.
        Assert.Equal("", (string)planless["plandatumzeit"]);
        Assert.Equal("14.12.2026 10:00", (string)list.Single(t => (string)t["kode"] == "TCK00003")["plandatumzeit"]);
        // Asking for another employee's list without acting as that employee is refused.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Send(HttpMethod.Get, "api/ticketlist?userName=mmuster", null)).StatusCode);
    }

    [Fact]
    public async Task PlanListAndPlanningRight()
    {
        var plan = ((JArray)await host.Get("api/ticketlist/plan/jdoe/de")).Select(a => (string)a["id"]).ToList();
        // A4 must come before A1, and A3 must not be in jdoe's plan list.
        Assert.True(plan.IndexOf("A4") < plan.IndexOf("A1"));
        Assert.DoesNotContain("A3", plan);
        Assert.True((bool)await host.Get("api/ticketlist/plan/canset/activity?userName=jdoe"));
        // The planning right differs per user: jdoe has it and mmuster does not.
        Assert.False((bool)await host.Get("api/ticketlist/plan/canset/activity?userName=mmuster", "mmuster"));
    }

    [Fact]
    public async Task CustomerTicketsAndSerialNumberTickets()
    {
        var customer = ((JArray)await host.Get("api/ticketlist/customer/K1")).Select(t => (string)t["id"]).ToList();
        Assert.Contains("T1", customer);
        // K1's list holds T1 but neither T3 nor T4, while the serial-number list for SN1 includes
        // T4 as well.
        Assert.DoesNotContain("T3", customer);
        Assert.DoesNotContain("T4", customer);
        var bySerialNumber = ((JArray)await host.Get("api/serialnumber/SN1/ticketlist?language=de")).Select(t => (string)t["id"]).ToList();
        Assert.Contains("T1", bySerialNumber);
        Assert.Contains("T4", bySerialNumber);
    }

    [Fact]
    public async Task SerialNumberTicketsDatedByLastActivityTimeWhenSet()
    {
        const string setting = "ShowSerialNumberHistoricalTicketsClosingDate";
        // Date picks T4's datum out of a serial-number list.
        DateTime Date(JToken list) => (DateTime)list.Single(t => (string)t["id"] == "T4")["datum"];
        // By default T4 carries no date, which arrives as DateTime.MinValue.
        Assert.Equal(DateTime.MinValue, Date(await host.Get("api/serialnumber/SN1/ticketlist?language=de")));
        // With the setting switched to True, the date becomes 5 October 2026 11:00. Afterwards the
        // setting goes back to False.
        await HostFixture.WithSetting(setting, "True", "False", async () =>
            Assert.Equal(new DateTime(2026, 10, 5, 11, 0, 0), Date(await host.Get("api/serialnumber/SN1/ticketlist?language=de"))));
    }

    [Fact]
    public async Task TicketDetailWithActivitiesAndLastActivityDate()
    {
        // The detail includes the activities, A2 among them, and the classifications, the first of
        // which is under definition KD1.
        var ticket = await host.Get("api/ticket/T1?lang=de");
        Assert.Contains((JArray)ticket["aktivitaeten"], a => (string)a["id"] == "A2");
        Assert.Equal("KD1", (string)ticket["klassifizierungen"][0]["kladefid"]);
        // With loadLastActivityDate=true, datum gets the same 11:00 value that the serial-number
        // setting yields.
        var closed = await host.Get("api/ticket/T4?lang=de&loadLastActivityDate=true");
        Assert.Equal(new DateTime(2026, 10, 5, 11, 0, 0), (DateTime)closed["datum"]);
    }

    [Fact]
    public async Task NewTicketShowsInTheLists()
    {
        // The registers offered for a new ticket come back in exactly this order.
        Assert.Equal(new[] { "GARANTIE", "SERVICE" }, ((JArray)await host.Get("api/ticket/newTicketRegisters")).Select(r => (string)r["kode"]));
        // Posted as mmuster, so the created ticket and its single activity are tied to that user.
        var created = await host.Post("api/ticket", new
        {
            CustomerId = "K2", ContactId = "C5", DestinationId = "LA3", Description = "Lager laut", TechnicalDescription = "Lager prüfen",
            SerialNumberId = "SN3", ActivityTypeId = "AA2", RegisterKode = "GARANTIE",
            Classifications = new[] { new { Kladefid = "KD1", Klaid = "KL2" } }
        }, "mmuster");
        string id = (string)created["id"];
        var detail = await host.Get($"api/ticket/{id}?lang=de");
        Assert.Equal("AA2", (string)detail["aktivitaeten"].Single()["aktartid"]);
        // M2 is mmuster's employee id, as the user tests show, so the first activity is assigned
        // to the creator.
        Assert.Equal("M2", (string)detail["aktivitaeten"].Single()["mitarbid"]);
        Assert.Equal("KL2", (string)detail["klassifizierungen"].Single()["klaid"]);
        // The new ticket appears both in K2's customer list and in mmuster's own ticket list.
        Assert.Contains((JArray)await host.Get("api/ticketlist/customer/K2"), t => (string)t["id"] == id);
        Assert.Contains((JArray)await host.Get("api/ticketlist?userName=mmuster", "mmuster"), t => (string)t["id"] == id);
    }

    [Fact]
    public async Task ClassificationIsListedAndSaved()
    {
        // There are two classification definitions, and KD1 has the items KL1 and KL2.
        Assert.Equal(2, ((JArray)await host.Get("api/ticketlist/getklassifizierungsdef/List")).Count);
        var german = ((JArray)await host.Post("api/ticketlist/getklassifizierungendetaildata/KD1/de")).Select(k => (string)k["klaid"]);
        Assert.Equal(new[] { "KL1", "KL2" }, german);

        // Adding KL4 to T2 answers with the new row, whose definition is KD2.
        var added = await host.Post("api/ticket/classification/KL4", new { Tckid = "T2" });
        Assert.Equal("KD2", (string)added["kladefid"]);
        // Posting KL1 with that row's id replaces the row instead of adding one, so T2 ends with
        // exactly one classification, KL1.
        await host.Post($"api/ticket/classification/KL1/{added["id"]}", new { Tckid = "T2" });
        var classifications = (JArray)(await host.Get("api/ticket/T2?lang=de"))["klassifizierungen"];
        Assert.Equal("KL1", (string)classifications.Single()["klaid"]);
    }

    [Fact]
    public async Task AdditionalFieldsAreReadAndSaved()
    {
        // T3 has two additional field definitions. ZF3 offers Hoch and Normal, and neither field
        // has a value yet.
        Assert.Equal(2, ((JArray)await host.Get("api/ticket/T3/additionaldef")).Count);
        Assert.Equal(new[] { "Hoch", "Normal" }, ((JArray)await host.Get("api/ticket/T3/additionalvalues/ZF3")).Select(v => (string)v["wert"]));
        var summary = (JArray)await host.Get("api/ticket/T3/additionalsummary");
        Assert.Equal(2, summary.Count);
        Assert.All(summary, f => Assert.Null((string)f["additionalFieldValue"]["wert"]));

        await host.Post("api/ticket/T3/additional", new[] { new { Zusatzfelderdefinition = new { ZusFeldDefId = "ZF3" }, Wert = "Normal" } });
        // The second save of ZF3 overwrites the first, leaving one field with Hoch whose
        // definition code is PRIO.
        await host.Post("api/ticket/T3/additional", new[] { new { Zusatzfelderdefinition = new { ZusFeldDefId = "ZF3" }, Wert = "Hoch" } });
        var fields = (JArray)await host.Get("api/ticket/T3/additional");
        Assert.Equal("Hoch", (string)fields.Single()["wert"]);
        Assert.Equal("PRIO", (string)fields.Single()["zusatzfelderdefinition"]["kode"]);
    }

    [Fact]
    public async Task ChangedTicketsAreSaved()
    {
        // The fetched JSON is sent back as it is, with only the changed property edited.
        var ticket = (JObject)await host.Get("api/ticket/T3?lang=de");
        ticket["beschreibung"] = "Pumpe startet sporadisch nicht";
        Assert.True((bool)(await host.Post("api/ticket/T3", ticket))["resultOK"]);
        var other = (JObject)await host.Get("api/ticket/T2?lang=de");
        other["technischebeschreibung"] = "Filter mitnehmen";
        // T3 goes into the batch again with its earlier description change still in place, so both
        // edits must survive.
        ticket["technischebeschreibung"] = "Motor prüfen";
        // setList saves several tickets in one call and reports a single resultOK.
        Assert.True((bool)(await host.Post("api/ticket/setList/", new[] { ticket, other }))["resultOK"]);

        Assert.Equal("Pumpe startet sporadisch nicht", (string)(await host.Get("api/ticket/T3?lang=de"))["beschreibung"]);
        Assert.Equal("Motor prüfen", (string)(await host.Get("api/ticket/T3?lang=de"))["technischebeschreibung"]);
        Assert.Equal("Filter mitnehmen", (string)(await host.Get("api/ticket/T2?lang=de"))["technischebeschreibung"]);
    }

    [Fact]
    public async Task TicketInfoReportBecomesAnEmailJob()
    {
        // The report ids come back as one semicolon-separated string.
        Assert.Equal("R100;R200", (string)await host.Get("api/ticket/getticketinforeport"));
        // The two calls, without and with a report id, are expected to yield protocol inserts for
        // R100 and R200.
        await host.Post("api/ticket/T2/sendticketinforeport");
        await host.Post("api/ticket/T2/sendticketinforeport/R200");
        string protocol = await HostFixture.Protocol();
        // Assert.Matches takes a regex whose .* does not cross line breaks, so the job data must
        // be on the same line as the insert.
        Assert.Matches("insert Emailjob .*\"Tckid\":\"T2\",\"Aktid\":null,\"Reportid\":\"R100\",\"Adressen\":\"jane.doe@example.com\"", protocol);
        Assert.Contains("\"Tckid\":\"T2\",\"Aktid\":null,\"Reportid\":\"R200\"", protocol);
    }
}
