/*
 * Exercises spare parts on ticket T1: which depot items can be booked, how two settings widen that
 * list, parts proposed from the serial numbers' part lists, the warehouse list, and booking and
 * deleting against stock. Stock reads ART4's stock from depot D2's list, and Articles reads a
 * ticket's articles. Tests that change stock or tickets restore stock or remove what they created,
 * though new tickets remain.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class SparePartTests(HostFixture host)
{
    [Fact]
    public async Task BookableSparePartsOfTheUsersDepot()
    {
        // With the numeric segment 1, both parts come from depot D1 and are sorted by code. With 0
        // and false, MOTOR-7 is absent. A trailing term filters, and the true flag narrows "seal"
        // from two matches to one.
        var parts = (JArray)await host.Get("api/ticket/serialNumbers/T1/1/false/en");
        Assert.Equal(new[] { "FILT-5", "SEAL-20" }, parts.Select(p => (string)p["artkode"]));
        Assert.All(parts, p => Assert.Equal("D1", (string)p["depotid"]));
        Assert.Equal("Seal 20 mm", (string)parts.Last()["artbezeichnung"]);

        var all = ((JArray)await host.Get("api/ticket/serialNumbers/T1/0/false/de")).Select(p => (string)p["artkode"]);
        Assert.DoesNotContain("MOTOR-7", all);
        Assert.Equal(new[] { "SEAL-20" }, ((JArray)await host.Get("api/ticket/serialNumbers/T1/0/true/en/seal")).Select(p => (string)p["artkode"]));
        Assert.Equal(2, ((JArray)await host.Get("api/ticket/serialNumbers/T1/0/false/en/seal")).Count);
    }

    [Fact]
    public async Task SettingsShowPartsOutOfStockAndSkipTheSparePartFlag()
    {
        const string path = "api/ticket/serialNumbers/T1/1/false/de";
        // The outer setting adds MOTOR-7 to the list; the nested one raises the count to 5. The
        // inner setting is restored before the outer one.
        await HostFixture.WithSetting("ShowUnavailableSparePartItems", "True", "False", async () =>
        {
            Assert.Equal(new[] { "FILT-5", "MOTOR-7", "SEAL-20" }, ((JArray)await host.Get(path)).Select(p => (string)p["artkode"]));
            await HostFixture.WithSetting("KeineAbfrageErsatzteilZuArtikelstamm", "1", "0", async () =>
                Assert.Equal(5, ((JArray)await host.Get(path)).Count));
        });
    }

    [Fact]
    public async Task BookableSparePartsOfTheDepotGiven()
    {
        var parts = (JArray)await host.Get("api/ticket/serialNumbersByDepot/D2/T1/1/false/de");
        Assert.Equal(new[] { "MOTOR-7", "SEAL-20" }, parts.Select(p => (string)p["artkode"]));
    }

    [Fact]
    public async Task PartsProposedFromTheSerialNumbersPartLists()
    {
        // The count matches the proposal list, which asks for 2 of ART2. An unknown ticket gives
        // 0, not an error.
        Assert.Equal(2, (int)await host.Get("api/ticket/serialNumbersCalcCount?ticketId=T1&depotId=D1"));
        var proposed = (JArray)await host.Get("api/ticket/serialNumbersCalc?ticketId=T1&depotId=D1&inSprid=de");
        Assert.Equal(2m, (decimal)proposed.Single(p => (string)p["artid"] == "ART2")["menge"]);
        Assert.Equal(0, (int)await host.Get("api/ticket/serialNumbersCalcCount?ticketId=T4x&depotId=D1"));
    }

    [Fact]
    public async Task WarehousesOrderedByCode()
    {
        Assert.Equal(new[] { "HAUPTLAGER", "WAGEN-JD" }, ((JArray)await host.Get("api/ticket/warehouses")).Select(d => (string)d["depotkode"]));
    }

    [Fact]
    public async Task BookingTakesFromStockAndDeletingReturnsIt()
    {
        // Booking 2 of ART4 from D2 lowers the stock to 1, so it started at 3, which the deletion
        // restores. The booking lands on activity A1 under employee M1.
        await host.Post("api/ticket/saveserialnumber", new { Tckid = "T1", Artid = "ART4", Depotid = "D2", Menge = 2 });
        Assert.Equal(1m, await Stock("ART4"));
        var booking = ((JArray)await host.Get("api/activity/A1/spareparts/de")).Single(b => (string)b["artid"] == "ART4");
        Assert.Equal("M1", (string)booking["mitarbid"]);

        // A second request for 2 with only 1 left is rejected with 400 and a message naming the
        // remaining quantity. The unknown article is rejected too, and stock stays at 1.
        var tooMany = await host.Send(HttpMethod.Post, "api/ticket/saveserialnumber", new { Tckid = "T1", Artid = "ART4", Depotid = "D2", Menge = 2 });
        Assert.Equal(HttpStatusCode.BadRequest, tooMany.StatusCode);
        Assert.Contains("Only 1", await tooMany.Content.ReadAsStringAsync());
        var unknown = await host.Send(HttpMethod.Post, "api/ticket/saveserialnumber", new { Tckid = "T1", Artid = "NOPE", Menge = 1 });
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Equal(1m, await Stock("ART4"));

        // Deleting the booking returns its quantity to D2's stock.
        Assert.True((await host.Send(HttpMethod.Delete, $"api/ticket/spareparts/{booking["id"]}", null)).IsSuccessStatusCode);
        Assert.Equal(3m, await Stock("ART4"));
        Assert.DoesNotContain((JArray)await host.Get("api/activity/A1/spareparts/de"), b => (string)b["artid"] == "ART4");
    }

    [Fact]
    public async Task TicketArticlesAreCreatedChangedAndDeleted()
    {
        var created = await host.Post("api/ticket", new { CustomerId = "K1", SerialNumberId = "SN1", ActivityTypeId = "AA1", Description = "Artikeltest" });
        string ticket = (string)created["id"];
        // The article is added without a serial number. The serial number is then set from SN2,
        // whose number appears on the ticket article.
        await host.Post("api/ticket/createticketarticle", new { InTckID = ticket, InArtID = "ART1", InBemerkung = "ohne Nummer" });
        string article = (string)(await Articles(ticket)).Single()["id"];

        await host.Post("api/ticket/changeserialno", new { TicketId = ticket, TicketArticleId = article, SerialNoId = "SN2" });
        Assert.Equal("PUMP-100-00002", (string)(await Articles(ticket)).Single()["seriennummer"]);

        // Changing with data creates a serial number under ART1, which then shows up in that
        // article's serial number list, and links it to the ticket article.
        var result = await host.Post("api/ticket/changeserialnowithdata", new { TicketId = ticket, TicketArticleId = article, ArticleId = "ART1", SerialNumber = "PUMP-100-09999", ManufacturerSerialNumber = "X-99999", Description = "nachgetragen" });
        Assert.True((bool)result["resultOK"]);
        var changed = (await Articles(ticket)).Single();
        Assert.Equal("X-99999", (string)changed["herstellerseriennummer"]);
        Assert.Contains((JArray)await host.Get("api/article/ART1/serialno"), s => (string)s["snid"] == (string)changed["snid"]);

        Assert.True((await host.Send(HttpMethod.Delete, $"api/ticket/deleteticketarticle/{article}", null)).IsSuccessStatusCode);
        Assert.Empty(await Articles(ticket));
    }

    /// <summary>
    /// Single fails if ART4 is missing from D2's list, so this helper can only read a stock that
    /// the list includes.
    /// </summary>
    private async Task<decimal> Stock(string article) =>
        (decimal)((JArray)await host.Get("api/ticket/serialNumbersByDepot/D2/T1/1/false/de")).Single(p => (string)p["artid"] == article)["bestand"];

    /// <summary>
    /// The ticket's articles are read from its detail, fetched in German.
    /// </summary>
    private async Task<JArray> Articles(string ticket) => (JArray)(await host.Get($"api/ticket/{ticket}?lang=de"))["ticketartikel"];
}
