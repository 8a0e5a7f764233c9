/*
 * Checks sign-in and request gating: the token grant and its error answers, refusal over plain
 * HTTP, 401 without a valid token, CORS preflight headers and the test page's buttons. Token
 * requests bypass the fixture cache by calling RequestToken directly.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

[Collection("host")]
public class SignInTests(HostFixture host)
{
    [Fact]
    public async Task TokenOverHttpsThenApiCall()
    {
        // The login name is given in another case than the cached user, and a token is still
        // issued.
        var response = await HostFixture.RequestToken("JDoe", "demo123");
        var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal("bearer", (string)answer["token_type"]);
        // One year in seconds: 365 × 24 × 3600 = 31,536,000.
        Assert.Equal(365 * 24 * 3600, (long)answer["expires_in"]);

        // This call uses the fixture's cached token for the default user, not the token obtained
        // above.
        var test = await host.Get("api/Test");
        Assert.Equal("Jane", (string)test["name"]);
        Assert.Equal("Doe", (string)test["surname"]);
    }

    [Theory]
    [InlineData("jdoe", "wrong")]
    [InlineData("nobody", "demo123")]
    public async Task WrongPasswordOrUnknownUserIsInvalidGrant(string user, string password)
    {
        var response = await HostFixture.RequestToken(user, password);
        var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("invalid_grant", (string)answer["error"]);
        Assert.False(string.IsNullOrEmpty((string)answer["error_description"]));
    }

    [Fact]
    public async Task TokenOverPlainHttpIsRefused()
    {
        // Correct credentials sent to the plain HTTP port are refused with 400, and no token
        // appears in the body.
        var response = await HostFixture.RequestToken("jdoe", "demo123", HostFixture.PlainBase);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.DoesNotContain("access_token", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ApiWithoutOrWithUnknownTokenIsUnauthorized()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/Test", null, null)).StatusCode);
        // A separate client is needed because Send, given a user, always attaches a real token.
        using var client = HostFixture.NewClient();
        client.DefaultRequestHeaders.Add("Authorization", "Bearer not-a-token");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/Test")).StatusCode);
    }

    [Fact]
    public async Task PreflightGetsCorsHeaders()
    {
        using var client = HostFixture.NewClient();
        var request = new HttpRequestMessage(HttpMethod.Options, "api/Test");
        // The answer must echo this origin and allow the authorization header the browser asks
        // for.
        request.Headers.Add("Origin", "https://client.example");
        request.Headers.Add("Access-Control-Request-Method", "GET");
        request.Headers.Add("Access-Control-Request-Headers", "authorization");
        var response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("https://client.example", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Contains("authorization", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
    }

    [Fact]
    public async Task TestPageShowsItsSixButtons()
    {
        using var client = HostFixture.NewClient();
        string page = await client.GetStringAsync("WebForm1.aspx");
        // Only the name attributes are checked, the same ones ClickOnTestPage posts back.
        foreach (string button in new[] { "btTestRunning", "btnSaveConfig", "btnChangeConfig", "btnProtokoll", "btnHTMLConvert", "btnHTMLConvertToText" })
        {
            Assert.Contains($"name=\"{button}\"", page);
        }
    }
}
