/*
 * Exercises serial-number endpoints: search by customer, address and term, article lookups, fresh
 * serial numbers, additional fields, parts, accessories, contracts, maintenances and counter
 * readings. Calls go through the shared fixture, and some tests add or delete rows in the shared
 * data. Ids extracts sorted snid values for comparisons that ignore order.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class SerialNumberTests(HostFixture host)
{
    [Fact]
    public async Task SearchMapsTheCustomersSerialNumbersWithTheirFields()
    {
        // The term passed as the literal text "null" still returns the customer's serial numbers,
        // including SN2, which the LA1 query below shows to be tied to that address. Each entry
        // nests its article and an additionalFields object keyed by field name.
        var all = (JArray)await host.Get("api/search/serialnumbers?customerId=K1&kZusAdrId=IGNORE&searchTerm=null&language=de");
        Assert.Contains(all, s => (string)s["snid"] == "SN2");
        var first = all.Single(s => (string)s["snid"] == "SN1");
        Assert.Equal("PUMP-100", (string)first["artikel"]["artkode"]);
        Assert.Equal("Heizung", (string)first["additionalFields"]["anlagentypZusfeld"]["wert"]);
        Assert.Equal("Produktion", (string)first["additionalFields"]["anlagenzweckZusfeld"]["wert"]);

        // A concrete address limits the result to the serial numbers at that address.
        var atAddress = (JArray)await host.Get("api/search/serialnumbers?customerId=K1&kZusAdrId=LA1&searchTerm=&language=de");
        Assert.Equal("SN2", (string)atAddress.Single()["snid"]);
        var byTerm = (JArray)await host.Get("api/search/serialnumbers?customerId=K1&kZusAdrId=IGNORE&searchTerm=m-1201");
        Assert.Equal("SN4", (string)byTerm.Single()["snid"]);
        Assert.Contains((JArray)await host.Get("api/accessdata/serialnumbers/K1"), s => (string)s["snid"] == "SN4");
    }

    [Fact]
    public async Task EmptyAddressMeansTheCustomersOwnWhenSet()
    {
        // The address parameter is present but empty. By default this still includes address-bound
        // SN2; with the setting on it means the customer's own address, so SN1 stays and SN2 drops
        // out.
        const string path = "api/search/serialnumbers?customerId=K1&kZusAdrId=&searchTerm=";
        Assert.Contains("SN2", Ids(await host.Get(path)));
        await HostFixture.WithSetting("LieferadresseEmptyAsAddress", "True", "False", async () =>
        {
            var ids = Ids(await host.Get(path));
            Assert.Contains("SN1", ids);
            Assert.DoesNotContain("SN2", ids);
        });
    }

    [Fact]
    public async Task ArticleListDetailSerialNumbersAndPrices()
    {
        Assert.Equal(new[] { "PUMP-100" }, ((JArray)await host.Get("api/search/articlelist/pumpe")).Select(a => (string)a["artkode"]));
        // The language parameter selects the text language, and exactly one text comes back.
        var article = await host.Get("api/article/ART1?language=EN");
        Assert.Equal("Circulation pump P100", (string)article["artikeltexte"].Single()["text"]);
        Assert.Contains((JArray)await host.Get("api/article/ART4/serialno"), s => (string)s["snid"] == "SN4");
        Assert.Equal(2, ((JArray)await host.Get("api/article/ART1/prices")).Count);
    }

    [Fact]
    public async Task NewSerialNumberIsFreeAndNewEachCall()
    {
        // Two calls must differ from each other and from that one number, so a number is not
        // handed out twice. The number starts with the article code followed by a dash.
        string first = (string)await host.Get("api/article/ART4/getnewserialno");
        string second = (string)await host.Get("api/article/ART4/getnewserialno");
        Assert.StartsWith("MOTOR-7-", first);
        Assert.NotEqual("MOTOR-7-00001", first);
        Assert.NotEqual(first, second);
        // Send is used because Get would fail the test on the expected 500 for an unknown article.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Send(HttpMethod.Get, "api/article/NOPE/getnewserialno", null)).StatusCode);
    }

    [Fact]
    public async Task AdditionalFieldsOfASerialNumber()
    {
        Assert.Equal(2, ((JArray)await host.Get("api/serialno/SN3/additionaldef")).Count);
        Assert.Equal(new[] { "Heizung", "Kühlung" }, ((JArray)await host.Get("api/serialno/additionalvalues/ZF1")).Select(v => (string)v["wert"]));
        // The body is an array of values, each naming its field definition. Only ZF2 gets a value.
        await host.Post("api/serialno/SN3/additional", new[] { new { Zusatzfelderdefinition = new { ZusFeldDefId = "ZF2" }, Wert = "Labor" } });
        Assert.Equal("Labor", (string)((JArray)await host.Get("api/serialno/SN3/additional")).Single()["wert"]);
        var summary = (JArray)await host.Get("api/serialno/SN3/additionalsummary");
        // The summary lists every definition for SN3, each with a value object, and a definition
        // without a stored value has a null wert.
        Assert.Null((string)summary.Single(f => (string)f["additionalFieldDefinition"]["zusFeldDefId"] == "ZF1")["additionalFieldValue"]["wert"]);
        Assert.Equal("Labor", (string)summary.Single(f => (string)f["additionalFieldDefinition"]["zusFeldDefId"] == "ZF2")["additionalFieldValue"]["wert"]);
    }

    [Fact]
    public async Task UnitAndQualityControlFields()
    {
        Assert.Equal("Piece", (string)(await host.Get("api/serialno/SN1/getum/en"))["bezeichnung"]);
        // Repeating serialNoIds sends a list. The answers come back in the order of the ids given,
        // and SN2 has no value, so its field is JSON null.
        var fields = (JArray)await host.Get("api/serialno/qualityControlsAdditional/de?serialNoIds=SN1&serialNoIds=SN2");
        Assert.Equal("Heizung", (string)fields[0]["anlagentypZusfeld"]["wert"]);
        Assert.Equal(JTokenType.Null, fields[1]["anlagentypZusfeld"].Type);
    }

    [Fact]
    public async Task PartsAreListedByTypeAddedAndDeleted()
    {
        Assert.Equal(new[] { "SD1", "SD2" }, ((JArray)await host.Get("api/serialno/detailList/SN1/1")).Select(d => (string)d["id"]));
        // The numeric segment selects the detail type: type 1 for SN1 gives SD1 and SD2, type 0
        // across SN1 and SN3 gives SD3 and SD4.
        Assert.Equal(new[] { "SD3", "SD4" }, ((JArray)await host.Get("api/serialno/detailsList/0?snIds=SN1&snIds=SN3")).Select(d => (string)d["id"]));
        var parts = await host.Get("api/serialno/parts/list/SN1");
        Assert.Equal(2, ((JArray)parts["accessories"]).Count);
        Assert.Equal(2, ((JArray)parts["spareParts"]).Count);

        // Type 1 is filed under spareParts, as the read below shows. The count of exactly 1
        // requires SN3 to have had no parts before.
        await host.Post("api/serialno/parts", new { Snid = "SN3", Artid = "ART3", Menge = 2, SnDetArtType = 1 });
        Assert.Equal(1, (int)await host.Get("api/serialno/parts/count/SN3"));
        string id = (string)(await host.Get("api/serialno/parts/list/SN3"))["spareParts"].Single()["id"];
        Assert.True((await host.Send(HttpMethod.Delete, $"api/serialno/parts/delete/{id}", null)).IsSuccessStatusCode);
        Assert.Equal(0, (int)await host.Get("api/serialno/parts/count/SN3"));
    }

    [Fact]
    public async Task AccessoriesContractsAndMaintenances()
    {
        var accessories = (JArray)await host.Get("api/serialnumber/SN1/accessories?language=en");
        Assert.Equal(new[] { "Connection cable 1 m", "Drive motor 0.7 kW" }, accessories.Select(a => (string)a["artbezeichnung"]));
        Assert.Equal(new[] { "V1", "V2" }, ((JArray)await host.Get("api/serialnumber/SN1/contracts/K1?language=de")).Select(v => (string)v["id"]));
        Assert.Empty((JArray)await host.Get("api/serialnumber/SN1/contracts/K2?language=de"));
        // WA2 is listed before WA1, so this compares the server's order, not the id order.
        Assert.Equal(new[] { "WA2", "WA1" }, ((JArray)await host.Get("api/serialnumber/SN1/maintenances?language=de")).Select(w => (string)w["id"]));
    }

    [Fact]
    public async Task CounterReadingIsRecordedAndListed()
    {
        var counters = (JArray)await host.Get("api/serialnocounters/SN1");
        Assert.Equal(2, counters.Count);
        Assert.Equal(840.0, (double)counters.Single(c => (string)c["id"] == "CNT2")["stand"]);
        // Recording a reading updates the counter's current stand from 840 to 901 and adds an
        // entry to its history, which ends with two readings.
        await host.Post("api/counters/CNT2", new { ID = "CNT2", Snid = "SN1", Stand = 901.0, Datum = "2026-12-14T08:00:00", Bemerkung = "vor Ort" });
        var counter = ((JArray)await host.Get("api/serialnocounters/SN1")).Single(c => (string)c["id"] == "CNT2");
        Assert.Equal(901.0, (double)counter["stand"]);
        Assert.Equal(2, ((JArray)counter["zaehlerstaende"]).Count);
    }

    /// <summary>
    /// Sorts the snid values so that checks ignore the order of the search results.
    /// </summary>
    private static string[] Ids(JToken list) => list.Select(s => (string)s["snid"]).OrderBy(id => id).ToArray();
}
