/*
 * Covers file boxes: listing, multipart upload with the uploader recorded, byte-exact download
 * with file-name headers, and signatures stored as an activity's file. It also checks that an
 * OPTIONS request to the WebForms page gets an empty 200. AssertDownload checks the body bytes
 * together with both places the file name is reported.
 */
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class InfoboxTests(HostFixture host)
{
    [Fact]
    public async Task ListUploadThenDownload()
    {
        // The first route segment selects the box type; 0 paired with ticket T1 lists two files in
        // name order.
        Assert.Equal(new[] { "bericht.txt", "notiz.txt" }, ((JArray)await host.Get("api/infobox/0/T1")).Select(f => (string)f["dateiname"]));
        Assert.Equal(2, ((JArray)await host.Get("api/article/ART1/infobox?userName=jdoe&language=de")).Count);

        // The bytes include 0x00 and 0xFF, so any text conversion on the way would break the
        // byte-for-byte comparison.
        byte[] bytes = { 0x89, 0x50, 0x4E, 0x47, 0x00, 0xFF, 0x10, 0x20 };
        using var client = HostFixture.NewClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await host.Token("mmuster"));
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", "foto.png" } };
        Assert.True((await client.PostAsync("api/infobox/3/SN3", form)).IsSuccessStatusCode);

        // Single requires SN3's box to have been empty before the upload.
        var file = ((JArray)await host.Get("api/infobox/3/SN3")).Single();
        Assert.Equal("foto.png", (string)file["dateiname"]);
        Assert.Equal("mmuster", (string)file["benutzer"]);
        await AssertDownload((string)file["id"], "foto.png", bytes);
    }

    [Fact]
    public async Task SignatureIsStoredInTheActivitysInfobox()
    {
        string activity = (string)(await host.Post("api/ticket", new { CustomerId = "K1", ActivityTypeId = "AA1", Description = "Unterschrift" }))["aktivitaeten"][0]["id"];
        byte[] first = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        byte[] second = Enumerable.Range(0, 7300).Select(i => (byte)(i * 31 % 251)).ToArray();
        // Base64 can contain '+', '/' and '=', so it is escaped for the query string. The second
        // post adds a data-URL prefix.
        await host.Post($"api/activity/{activity}/signature?base64={Uri.EscapeDataString(Convert.ToBase64String(first))}");
        await host.Post($"api/activity/{activity}/signature?base64={Uri.EscapeDataString("data:image/png;base64," + Convert.ToBase64String(second))}");

        // Only one file remains and it holds the second image's bytes. A new signature therefore
        // replaces the old one, and the data-URL prefix is stripped before decoding.
        var file = ((JArray)await host.Get($"api/infobox/1/{activity}")).Single();
        Assert.Equal("Unterschrift.png", (string)file["dateiname"]);
        await AssertDownload((string)file["id"], "Unterschrift.png", second);
    }

    [Fact]
    public async Task OptionsRequestReachingAspNetIsAnsweredEmpty()
    {
        using var client = HostFixture.NewClient();
        var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Options, "WebForm1.aspx"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("", await response.Content.ReadAsStringAsync());
    }

    private async Task AssertDownload(string id, string name, byte[] bytes)
    {
        // Send is used instead of Get because the body is binary, not JSON.
        var response = await host.Send(HttpMethod.Get, $"api/infobox/download/{id}", null);
        Assert.Equal(bytes, await response.Content.ReadAsByteArrayAsync());
        Assert.Equal(name, response.Content.Headers.ContentDisposition.FileName);
        // The name must appear both in Content-Disposition and in the custom x-filename header.
        Assert.Equal(name, response.Headers.GetValues("x-filename").Single());
    }
}
