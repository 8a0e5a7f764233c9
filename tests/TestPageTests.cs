/*
 * Drives the service's test page through HostFixture.ClickOnTestPage and reads the protocol and
 * setting endpoints. It checks the status output, HTML conversion in both directions, the
 * configuration editor and its save, and that settings changed through HostFixture.WithSetting
 * show up in the utility answers. The class is in the "host" collection, so xUnit hands it the
 * shared HostFixture and does not run it in parallel with other classes in that collection.
 */
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class TestPageTests(HostFixture host)
{
    [Fact]
    public async Task TestRunningShowsVersionPlatformAndTheErp()
    {
        string result = await HostFixture.ClickOnTestPage("btTestRunning");
        Assert.Contains("Interface version", result);
        Assert.Contains("CLR", result);
        Assert.Contains("ERP database running", result);
    }

    [Fact]
    public async Task ProtocolShowsTheLoad()
    {
        Assert.Contains("load ", await HostFixture.Protocol());
    }

    [Fact]
    public async Task HtmlConvertAndBackToText()
    {
        string html = await HostFixture.ClickOnTestPage("btnHTMLConvert", "a < b\nZeile 2");
        // A less-than sign is escaped and the line break becomes a br tag.
        Assert.Equal("a &lt; b<br>Zeile 2", html);
        string text = await HostFixture.ClickOnTestPage("btnHTMLConvertToText", "<p>a &lt; <b>b</b><br>Zeile 2</p>");
        // The way back drops the tags, decodes the entity and turns br into a line break. CRLF is
        // folded to LF so the check holds whichever line ending the server uses.
        Assert.Equal("a < b" + "\n" + "Zeile 2", text.Replace("\r\n", "\n"));
    }

    [Fact]
    public async Task ChangeConfigOpensTheEditorWithChoicesFromTheDatabase()
    {
        string answer = await HostFixture.ClickOnTestPage("btnChangeConfig", wholeAnswer: true);
        Assert.Contains("<option value=\"ZF1\" selected>ANLTYP - Anlagentyp</option>", answer);
        Assert.Contains("<option value=\"ZF2\" selected>ANLZWECK</option>", answer);
        Assert.Contains("<option value=\"IK\">In Kontrolle</option>", answer);
        // The PRIO additional field is not offered as a choice in the editor.
        Assert.DoesNotContain("PRIO", answer);
        Assert.Contains("Servicemanagement.SMZustandNeu", answer);
    }

    [Fact]
    public async Task SaveConfigWritesTheSettings()
    {
        Assert.Equal("Configuration saved.", await HostFixture.ClickOnTestPage("btnSaveConfig", wholeAnswer: true));
        Assert.Contains("update Konfiguration", await HostFixture.Protocol());
    }

    [Fact]
    public async Task SettingSavedInTheEditorChangesTheAnswers()
    {
        // The closing assertion expects ShowCalcButton to be True again once WithSetting has
        // returned, so the third argument is the value in effect afterwards.
        await HostFixture.WithSetting("ShowCalcButton", "False", "True", async () =>
        {
            Assert.False((bool)await host.Get("api/utils/showcalcbutton"));
            // Nested inside the first override, the hidden time codes go from PAUSE;INTERN to just
            // PAUSE, so the list holds a single entry.
            await HostFixture.WithSetting("TimeCodesHiddenInActivityClosingSummary", "PAUSE", "PAUSE;INTERN", async () =>
                Assert.Equal("PAUSE", (string)(await host.Get("api/utils/ActivityTimesHiddenCodes")).Single()));
        });
        Assert.True((bool)await host.Get("api/utils/showcalcbutton"));
    }
}
