/*
 * Runs the host as a child process for the "host" test collection and gives the tests their HTTP
 * helpers. The constructor blocks until an unauthenticated call is answered with 401. Requests
 * then go through Send, which adds a cached bearer token per user, and through Json, Get and Post,
 * which demand success and parse the body. Static helpers post ASP.NET WebForms pages: the test
 * page's buttons and the settings editor. WithSetting wraps a check between a change and a
 * restore. The collection definition at the end makes every class in the collection share one
 * instance, which Dispose tears down.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebTicketing.Tests;

/// <summary>Starts stubs/host/start once for all tests, on ports of its own, and stops it at the end.</summary>
public sealed class HostFixture : IDisposable
{
    /// <summary>
    /// These must match the ports handed to the start script through HTTPS_PORT and HTTP_PORT
    /// below.
    /// </summary>
    public const string Base = "https://127.0.0.1:8543/";
    public const string PlainBase = "http://127.0.0.1:8180/";
    private readonly Process _host;
    /// <summary>
    /// Filled lazily by Token. It is unsynchronised, which relies on the tests of one xunit
    /// collection not running in parallel.
    /// </summary>
    private readonly Dictionary<string, string> _tokens = new();

    public HostFixture()
    {
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        // UseShellExecute must be false so that the Environment entries set below reach the
        // script.
        var start = new ProcessStartInfo("bash", Path.Combine(root, "stubs/host/start")) { UseShellExecute = false };
        start.Environment["HTTPS_PORT"] = "8543";
        start.Environment["HTTP_PORT"] = "8180";
        start.Environment["FASTCGI_PORT"] = "9100";
        _host = Process.Start(start);
        var deadline = DateTime.Now.AddMinutes(3);
        while (true)
        {
            try
            {
                // A 401 for an unauthenticated call shows that both the server and its
                // authentication are up. Connection failures arrive as AggregateException from
                // .Result and are swallowed until the deadline; after that the filter is false and
                // they propagate. Any other status keeps the loop polling until the timeout below.
                if (Send(HttpMethod.Get, "api/Test", null, null).Result.StatusCode == HttpStatusCode.Unauthorized) break;
            }
            catch (AggregateException) when (DateTime.Now < deadline)
            {
            }
            if (DateTime.Now > deadline) throw new TimeoutException("The host did not answer.");
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Each call builds its own client with a two-minute timeout. The handler accepts any server
    /// certificate.
    /// </summary>
    public static HttpClient NewClient(string baseAddress = Base) => new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
    }) { BaseAddress = new Uri(baseAddress), Timeout = TimeSpan.FromMinutes(2) };

    /// <summary>
    /// OAuth password grant, posted form-encoded to "token" and relative to whichever base is
    /// given, so the plain HTTP port can be tried too.
    /// </summary>
    public static async Task<HttpResponseMessage> RequestToken(string user, string password, string baseAddress = Base)
    {
        using var client = NewClient(baseAddress);
        return await client.PostAsync("token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["username"] = user, ["password"] = password
        }));
    }

    public async Task<string> Token(string user)
    {
        if (!_tokens.TryGetValue(user, out string token))
        {
            // The default user gets one password and every other user the other one. A failed
            // grant leaves the token null, and that null is cached.
            var response = await RequestToken(user, user == "jdoe" ? "demo123" : "muster456");
            token = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"];
            _tokens[user] = token;
        }
        return token;
    }

    /// <summary>A call as the browser client makes it: JSON body, bearer token where a user is given.</summary>
    public async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body, string user = "jdoe")
    {
        using var client = NewClient();
        var request = new HttpRequestMessage(method, path);
        // A null user sends no Authorization header at all, which the unauthenticated checks need.
        if (user != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await Token(user));
        if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        return await client.SendAsync(request);
    }

    /// <summary>Sends the call and reads its JSON answer, failing on any status but success.</summary>
    public async Task<JToken> Json(HttpMethod method, string path, object body = null, string user = "jdoe")
    {
        var response = await Send(method, path, body, user);
        string text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
        // An empty body becomes JSON null instead of a parse error.
        return text.Length == 0 ? JValue.CreateNull() : JToken.Parse(text);
    }

    public Task<JToken> Get(string path, string user = "jdoe") => Json(HttpMethod.Get, path, null, user);

    /// <summary>
    /// A null body is replaced by an empty object, so every POST carries a JSON body.
    /// </summary>
    public Task<JToken> Post(string path, object body = null, string user = "jdoe") => Json(HttpMethod.Post, path, body ?? new { }, user);

    /// <summary>Clicks a button of the test page with the text given in its result box; answers the box's text (or the page it leads to).</summary>
    public static async Task<string> ClickOnTestPage(string button, string text = "", bool wholeAnswer = false)
    {
        using var client = NewClient();
        string page = await client.GetStringAsync("WebForm1.aspx");
        // Reads the value attribute of the input with that name, provided name comes before value
        // in the tag. Without a match it answers an empty string.
        string Value(string name) => WebUtility.HtmlDecode(Regex.Match(page, $"name=\"{name}\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        // A WebForms postback needs the page's view state and event validation. The clicked button
        // is identified by posting its own name and value.
        var form = new Dictionary<string, string>
        {
            ["__VIEWSTATE"] = Value("__VIEWSTATE"), ["__EVENTVALIDATION"] = Value("__EVENTVALIDATION"),
            ["activeTab"] = "", ["meResult"] = text, [button] = Value(button)
        };
        var response = await client.PostAsync("WebForm1.aspx", new FormUrlEncodedContent(form));
        string answer = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, answer);
        // Takes the first textarea's content, non-greedy and across lines, and drops one leading
        // line break. The result is HTML-decoded.
        return wholeAnswer ? answer : WebUtility.HtmlDecode(Regex.Match(answer, "<textarea[^>]*>\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
    }

    public static async Task<string> Protocol() => await ClickOnTestPage("btnProtokoll");

    /// <summary>Saves a setting of WebTicketingConfig in the settings editor; answers the editor's page.</summary>
    public static async Task<string> SaveSetting(string name, string value)
    {
        using var client = NewClient();
        // One field, named with the "WebTicketingConfig:" prefix, carries the single setting being
        // saved.
        var response = await client.PostAsync("Configuration/EditConfig.aspx?cfgType=configtreedb",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["WebTicketingConfig:" + name] = value }));
        string page = await response.Content.ReadAsStringAsync();
        Assert.Contains("Configuration saved.", page);
        return page;
    }

    /// <summary>Runs the check with the setting changed, then sets it back.</summary>
    public static async Task WithSetting(string name, string value, string before, Func<Task> check)
    {
        // The previous value is not read from the host, so the caller must pass it. The finally
        // block restores it even when the check fails, keeping later tests on the expected
        // configuration.
        await SaveSetting(name, value);
        try
        {
            await check();
        }
        finally
        {
            await SaveSetting(name, before);
        }
    }

    public void Dispose()
    {
        // The whole tree is killed because the bash script may have started child processes.
        // WaitForExit holds disposal until it is gone.
        _host.Kill(entireProcessTree: true);
        _host.WaitForExit();
    }
}

/// <summary>
/// Ties the "host" name used by the test classes to a single shared HostFixture.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
