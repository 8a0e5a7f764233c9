/*
 * Checks the user endpoints and the utility flags over HTTP through HostFixture. It covers looking
 * up the user, employee and company, starting and stopping travel time and activities, finished
 * activities, rights and access level, user settings, employee and collaborator lists, licences,
 * expenses, and flags read from the settings. Calls made as mmuster pass that name as the last
 * argument; the rest run as the default caller, and the Forbidden checks show that this caller is
 * refused mmuster's data.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class UserTests(HostFixture host)
{
    [Fact]
    public async Task UserEmployeeAndCompany()
    {
        // User names are matched regardless of case, as JDoe and MMUSTER show.
        Assert.Equal("M1", (string)(await host.Get("api/user/JDoe/getuser"))["mitarbid"]);
        Assert.Equal("Jane", (string)(await host.Get("api/user/jdoe/mitarbeiter"))["vorname"]);
        Assert.Equal("M2", (string)await host.Get("api/user/MMUSTER/mitarbeiterid", "mmuster"));
        Assert.Equal("Service Partner AG", (string)(await host.Get("api/user/jdoe/company"))["name"]);
        // Another user's record, requested without acting as that user, is forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Send(HttpMethod.Get, "api/user/mmuster/getuser", null)).StatusCode);
    }

    [Fact]
    public async Task TravelTimeStartsAndStops()
    {
        // Starting travel time for mmuster without acting as mmuster is refused and opens nothing.
        var byAnother = await host.Send(HttpMethod.Post, "api/user/startdrivingtime", new { UserName = "mmuster", StartStopTravelDateString = "2026-12-14 06:00" });
        Assert.Equal(HttpStatusCode.Forbidden, byAnother.StatusCode);
        // With no open travel time the answer is a JSON null, not an error.
        Assert.Equal(JTokenType.Null, (await host.Get("api/user/mmuster/opendrivingtime", "mmuster")).Type);
        await host.Post("api/user/startdrivingtime", new { UserName = "mmuster", StartStopTravelDateString = "2026-12-14 07:00" }, "mmuster");
        var open = await host.Get("api/user/mmuster/opendrivingtime", "mmuster");
        Assert.True((bool)open["fahrzeit"]);
        // The open entry is flagged as travel time and begins at the posted 07:00.
        Assert.Equal(new DateTime(2026, 12, 14, 7, 0, 0), (DateTime)open["beginn"]);

        await host.Post("api/user/stopdrivingtime", new { UserName = "mmuster", StartStopTravelDateString = "2026-12-14 07:45" }, "mmuster");
        // Stopping at 07:45 closes the entry, so no open travel time is left.
        Assert.Equal(JTokenType.Null, (await host.Get("api/user/mmuster/opendrivingtime", "mmuster")).Type);
    }

    [Fact]
    public async Task OpenActivityIsTheRunningTimeEntry()
    {
        await host.Post("api/activity/start", new { ActivityId = "A2", StartStopDateString = "2026-12-14 08:00" }, "mmuster");
        // Between start and stop, the running time entry is the open activity; after the stop
        // there is none.
        Assert.Equal("A2", (string)(await host.Get("api/user/mmuster/openactivity", "mmuster"))["aktid"]);
        await host.Post("api/activity/A2/stop", new { ActivityId = "A2", StartStopDateString = "2026-12-14 09:00" }, "mmuster");
        Assert.Equal(JTokenType.Null, (await host.Get("api/user/mmuster/openactivity", "mmuster")).Type);
    }

    [Fact]
    public async Task HistoricalActivitiesAreTheFinishedOnes()
    {
        var activities = (JArray)await host.Get("api/user/jdoe/historicalactivities");
        Assert.Contains(activities, a => (string)a["id"] == "A5");
        // Every historical activity has a non-zero zustandstatus.
        Assert.All(activities, a => Assert.NotEqual(0, (int)a["zustandstatus"]));
    }

    [Fact]
    public async Task RightsAndAccessLevelComeFromTheUser()
    {
        // jdoe may edit times but not contacts and addresses; mmuster is the reverse.
        Assert.True((bool)await host.Get("api/user/jdoe/canEditTimes"));
        Assert.False((bool)await host.Get("api/user/mmuster/canEditTimes", "mmuster"));
        Assert.False((bool)await host.Get("api/user/jdoe/canEditContactAndAddress"));
        Assert.True((bool)await host.Get("api/user/mmuster/canEditContactAndAddress", "mmuster"));
        // The access level arrives as a number, 2 for jdoe.
        Assert.Equal(2m, (decimal)await host.Get("api/user/jdoe/accesslevel"));
    }

    [Fact]
    public async Task UserSettingDecidesShowExpenses()
    {
        Assert.Equal("1", (string)(await host.Get("api/user/jdoe/userSettings/WT_SPESEN"))["value"]);
        // jdoe's WT_SPESEN setting is 1, and ShowExpenses is true for jdoe but false for mmuster.
        Assert.True((bool)await host.Get("api/utils/ShowExpenses"));
        Assert.False((bool)await host.Get("api/utils/ShowExpenses", "mmuster"));
    }

    [Fact]
    public async Task EmployeeListsFollowTheirSettings()
    {
        // jdoe's dropdown is limited to M1 and M2, while mmuster's has three entries. jdoe's
        // planning collaborators also number three.
        Assert.Equal(new[] { "M1", "M2" }, Ids(await host.Get("api/user/jdoe/dropdownusers")));
        Assert.Equal(3, ((JArray)await host.Get("api/user/mmuster/dropdownusers", "mmuster")).Count);
        Assert.Equal(new[] { "M1", "M2" }, Ids(await host.Get("api/user/jdoe/newActivityCollaborators")));
        Assert.Equal(3, ((JArray)await host.Get("api/user/jdoe/activityPlanningCollaborators")).Count);
    }

    [Fact]
    public async Task CollaboratorsAreTheTeamAndTheCaller()
    {
        // TEAM2 gives M1 and M3, and the list without a team gives M1 and M2. getlist returns
        // three employees.
        Assert.Equal(new[] { "M1", "M3" }, Ids(await host.Get("api/collaborators/TEAM2")));
        Assert.Equal(new[] { "M1", "M2" }, Ids(await host.Get("api/collaborators")));
        Assert.Equal(3, ((JArray)await host.Get("api/collaborators/getlist")).Count);
    }

    [Fact]
    public async Task NoLicenceIsGranted()
    {
        // No licences are granted, so the TICKET module is reported inactive.
        Assert.Empty((JArray)await host.Get("api/user/jdoe/licenses"));
        Assert.False((bool)await host.Get("api/utils/IsModuleActive/TICKET"));
    }

    [Fact]
    public async Task UtilityFlagsComeFromTheSettings()
    {
        // ShowCalcButton is True here. TestPageTests sets it to False only inside WithSetting, and
        // the shared collection keeps the two from running at the same time.
        Assert.True((bool)await host.Get("api/utils/showcalcbutton"));
        Assert.False((bool)await host.Get("api/utils/sparePartsServerSideSearch"));
        Assert.True((bool)await host.Get("api/utils/ShowTimesInSummary"));
        Assert.True((bool)await host.Get("api/utils/ShowAddEmailOfTicketContact"));
        Assert.Equal("NEU", (string)await host.Get("api/utils/NewActivityStatusId"));
        Assert.False((bool)await host.Get("api/utils/ShowOnlyInvoicedTimes"));
        Assert.Equal("maps-key-of-the-seed-data", (string)await host.Get("api/utils/GoogleMapsApiKey"));
        // The stored PAUSE;INTERN comes back split into two entries.
        Assert.Equal(new[] { "PAUSE", "INTERN" }, ((JArray)await host.Get("api/utils/ActivityTimesHiddenCodes")).Select(c => (string)c));
        Assert.True((bool)await host.Get("api/utils/closeMultipleActivities"));
        Assert.True((bool)await host.Get("api/utils/snDetailFunctionality"));
    }

    [Fact]
    public async Task ExpensesAreSavedChangedAndDeleted()
    {
        Assert.Equal(2, ((JArray)await host.Get("api/expenses/types")).Count);
        Assert.Equal(2, ((JArray)await host.Get("api/expenses/paymentTypes")).Count);

        // The new 80.5 expense is M3's only one, so Single finds it.
        await host.Post("api/expenses", new { Mitarbid = "M3", Datum = "2026-12-10", Spesenartid = "SA1", Betrag = 80.5m });
        var saved = (JObject)((JArray)await host.Get("api/expenses/M3")).Single();
        saved["betrag"] = 90m;
        // Posting the read row back with its id updates it in place; the list still holds one row,
        // now at 90.
        await host.Post("api/expenses", saved);
        Assert.Equal(90m, (decimal)((JArray)await host.Get("api/expenses/M3")).Single()["betrag"]);

        // A post to the expense's id with no body deletes it, leaving M3 with no expenses.
        await host.Post($"api/expenses/{saved["id"]}");
        Assert.Empty((JArray)await host.Get("api/expenses/M3"));
    }

    /// <summary>
    /// Sorts the ids so comparisons do not depend on the order the server sends.
    /// </summary>
    private static string[] Ids(JToken list) => list.Select(m => (string)m["id"]).OrderBy(id => id).ToArray();
}
