/*
 * Exercises the customer-facing API through the shared host: customer search, addresses and new
 * delivery destinations, contacts, access data with their passwords, and currency and country
 * lists. Every call goes through the fixture's JSON helpers, which fail the test on any
 * non-success status. Several tests create or change records in the shared data, so later reads
 * only assert on what they added. Id lists are compared sorted through Ids, while the other lists
 * are compared in the order the server returns them.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class CustomerTests(HostFixture host)
{
    [Fact]
    public async Task CustomerSearchShowsOnlyTheUsersCompany()
    {
        // A search term narrows the result to one customer. An empty term returns both customers
        // the user may see, the same set the access-data customer search gives.
        Assert.Equal(new[] { "K1" }, Ids(await host.Get("api/search/customers/searchterm?searchTerm=acme")));
        Assert.Equal(new[] { "K1", "K2" }, Ids(await host.Get("api/search/customers/searchterm?searchTerm=")));
        Assert.Equal(new[] { "K1", "K2" }, Ids(await host.Get("api/search/accessdata/customers")));
    }

    [Fact]
    public async Task CustomerAddressesAndNewDestination()
    {
        Assert.Equal("A1", (string)(await host.Get("api/customer/K1"))["adrid"]);
        // Delivery addresses of the customer, as opposed to the main address id read just above.
        Assert.Equal(new[] { "LA1", "LA2" }, Ids(await host.Get("api/addresses/K1")));
        // Adds a destination to the second customer. The check below searches by name instead of
        // counting, because other rows stay in the list.
        await host.Post("api/customer/destinations", new { CustomerId = "K2", Destination = new { Name = "Beta Halle 5", Ort = "Zug" } });
        Assert.Contains((JArray)await host.Get("api/addresses/K2"), a => (string)a["name"] == "Beta Halle 5");
    }

    [Fact]
    public async Task ContactsOfTheCustomerOrAnAddressActiveOnly()
    {
        Assert.Equal(new[] { "C1", "C3", "C4" }, Ids(await host.Get("api/contacts/K1/IGNORE")));
        Assert.Equal(new[] { "C3" }, Ids(await host.Get("api/contacts/K1/LA1")));
        Assert.Equal(new[] { "C1", "C3", "C4" }, Ids(await host.Get("api/contacts/K1")));
        Assert.Equal("Bruno", (string)(await host.Get("api/contact/C2"))["vorname"]);
        // With the setting on, an omitted address means the customer's own address, so C3, which
        // the LA1 query shows, falls out. The setting is written back to False afterwards.
        await HostFixture.WithSetting("LieferadresseEmptyAsAddress", "True", "False", async () =>
            Assert.Equal(new[] { "C1", "C4" }, Ids(await host.Get("api/contacts/K1"))));
    }

    [Fact]
    public async Task ContactsAreCreatedAndSaved()
    {
        await host.Post("api/customer/contacts", new { CustomerId = "K1", Contact = new { Vorname = "Xaver", Nachname = "Xander", Adrid = "LA2" } });
        // Single requires that LA2 had no active contact before this test.
        var created = (JObject)((JArray)await host.Get("api/contacts/K1/LA2")).Single();
        Assert.Equal("Xaver", (string)created["vorname"]);
        // The whole fetched object is posted back with only the flag changed. The contact then
        // vanishes from the address list but can still be read directly, with the flag set.
        created["inaktiv"] = 1;
        await host.Post("api/customer/contacts/save", created);
        Assert.Empty((JArray)await host.Get("api/contacts/K1/LA2"));
        Assert.Equal(1, (int)(await host.Get($"api/contact/{created["id"]}"))["inaktiv"]);
    }

    [Fact]
    public async Task AccessDataOnlyOfTheUsersGroupsWithoutPasswords()
    {
        var all = (JArray)await host.Get("api/accessdata/K1");
        Assert.Equal(new[] { "G1", "G2" }, all.Select(a => (string)a["groupId"]));
        // Passwords must not appear anywhere in the list. The passAvailable flag reports only
        // whether one is stored.
        Assert.DoesNotContain("Secret", all.ToString());
        Assert.True((bool)all[0]["passAvailable"]);
        // The second user sees only G1, here and in the group lists below. For the default user
        // the usergroups call is empty even though it sees both groups.
        Assert.Equal(new[] { "G1" }, ((JArray)await host.Get("api/accessdata/K1", "mmuster")).Select(a => (string)a["groupId"]));
        Assert.Empty((JArray)await host.Get("api/accessdata"));
        Assert.Equal(2, ((JArray)await host.Get("api/accessdata/groups")).Count);
        Assert.Equal(new[] { "G1" }, ((JArray)await host.Get("api/accessdata/groups", "mmuster")).Select(g => (string)g["kzdgrpid"]));
        Assert.Empty((JArray)await host.Get("api/accessdata/usergroups"));
        Assert.Equal(new[] { "G1" }, ((JArray)await host.Get("api/accessdata/usergroups", "mmuster")).Select(g => (string)g));
    }

    [Fact]
    public async Task PasswordIsDecryptedUpToTheUsersLevel()
    {
        // A level 2 password is returned in clear to the default user. The second user gets the
        // denial text as a JSON string with a success status, because Get would fail on any other
        // status.
        Assert.Equal("Plc-Secret-2", (string)await host.Get("api/accessdata/password/ZG2/2"));
        Assert.Equal("Access denied. Lower data access level!", (string)await host.Get("api/accessdata/password/ZG2/2", "mmuster"));
    }

    [Fact]
    public async Task PasswordsAreChangedAndGenerated()
    {
        // An empty id makes the save create a record. The description comes back as "note" and the
        // group code resolves to G2.
        var record = new { id = "", accessDataGroupCode = "STEUERUNG", serialNumberId = "SN3", accessLevel = 1, user = "plc", email = "", url = "http://plc", description = "SPS Halle", description2 = "", customerId = "K2" };
        await host.Post("api/accessdata/saverecord", record);
        var saved = ((JArray)await host.Get("api/accessdata/K2")).Single(a => (string)a["note"] == "SPS Halle");
        Assert.Equal("G2", (string)saved["groupId"]);
        Assert.False((bool)saved["passAvailable"]);
        string id = (string)saved["accessDataGroupId"];
        // The `with` copy keeps every member and adds the new id, so the same post now updates the
        // existing record.
        await host.Post("api/accessdata/saverecord", record with { id = id, description = "SPS Halle 3" });
        Assert.Contains((JArray)await host.Get("api/accessdata/K2"), a => (string)a["accessDataGroupId"] == id && (string)a["note"] == "SPS Halle 3");

        await host.Post("api/accessdata/modifypassword", new { newPassword = "Neu-123", dataAccessGroupId = id });
        Assert.Equal("Neu-123", (string)await host.Get($"api/accessdata/password/{id}/1"));
        // Generation replaces the password just set. The read-back must have the requested 16
        // characters and differ from the old value.
        await host.Post("api/accessdata/generatepassword", new { length = 16, dataAccessGroupId = id });
        string generated = (string)await host.Get($"api/accessdata/password/{id}/1");
        Assert.Equal(16, generated.Length);
        Assert.NotEqual("Neu-123", generated);
        await host.Post("api/accessdata/saveval/anything");
    }

    [Fact]
    public async Task CurrenciesAndCountries()
    {
        // Order matters here: the countries come back unsorted, so the server's order is compared
        // as it stands.
        Assert.Equal(new[] { "CHF", "EUR" }, ((JArray)await host.Get("api/currencies")).Select(c => (string)c["kode"]));
        Assert.Equal(new[] { "CH", "DE", "AT" }, ((JArray)await host.Get("api/country/")).Select(c => (string)c));
    }

    /// <summary>
    /// Sorts the ids so that comparisons do not depend on the order the server returns them in.
    /// </summary>
    private static string[] Ids(JToken list) => list.Select(c => (string)c["id"]).OrderBy(id => id).ToArray();
}
