/*
 * Drives the result page over HTTP with encrypted pipe-separated replies and checks the rendered
 * status, loader label and timer state, plus the text the PG log gained during each request. Each
 * test builds a query with Url, sends it through Send, and reads the page with the regex helpers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UPIKit;
using Xunit;

// The jobs of the result page, tried over HTTP against the site that "./run.sh test" starts.
public class ResultPageTests
{
    const string Page = "http://127.0.0.1:8080/resultupihdfc.aspx";
    static readonly string Src = Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "src");
    /// <summary>
    /// Uses the merchant key from the site's own Web.config so the page can decrypt the test's
    /// queries; First throws if the setting is absent.
    /// </summary>
    static readonly string Key = XDocument.Load(Path.Combine(Src, "Web.config")).Descendants("add")
        .First(a => (string)a.Attribute("key") == "PG_UPIHDFC_MERCHANT_KEY").Attribute("value").Value;
    static readonly string LogPath = Path.Combine(Src, "App_Data", "PG.log");

    readonly HttpClient client = new HttpClient();
    string log; // what the PG log gained during the last request

    static string ThisFile([CallerFilePath] string path = "") => path;

    static string Url(string reply) => Page + "?UPIRes=" + UPISecurity.Encrypt(reply, Key) + "&MerchantId=" + UPISecurity.Encrypt("MER42", Key);

    /// <summary>
    /// Returns the first capture group, or null when the pattern is absent. An element rendered
    /// empty gives "" instead, which the last test tells apart from null.
    /// </summary>
    static string Find(string page, string pattern)
    {
        Match match = Regex.Match(page, pattern);
        return match.Success ? match.Groups[1].Value : null;
    }

    static string Status(string page) => Find(page, "<div id=\"divTransactionStatus\">(.*?)</div>");

    static string Loader(string page) => Find(page, "<span id=\"lblUPIHDFCTransLoader\">(.*?)</span>");

    /// <summary>
    /// Treats the timer's serialized {"enabled":true, setting in the page script as the timer still
    /// running.
    /// </summary>
    static bool TimerOn(string page) => page.Contains("{\"enabled\":true,");

    string Send(HttpRequestMessage request)
    {
        // Takes the log's byte length before the request and decodes only the bytes added once the
        // response has arrived, so each test sees just its own entries. This assumes the log only
        // grows meanwhile.
        int before = File.Exists(LogPath) ? File.ReadAllBytes(LogPath).Length : 0;
        string page = client.SendAsync(request).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        byte[] after = File.Exists(LogPath) ? File.ReadAllBytes(LogPath) : new byte[0];
        log = Encoding.UTF8.GetString(after, before, after.Length - before);
        return page;
    }

    string Get(string url) => Send(new HttpRequestMessage(HttpMethod.Get, url));

    [Fact]
    public void FailedCollectRequestShowsProcessedResponseAndStopsTimer()
    {
        string page = Get(Url("T1|U1|10.00|FAILED|Invalid <VPA>|d|U30|-|payer@upi|9|10|11|12|ACC1"));
        Assert.Contains("<div id=\"divUPIHDFCTransComplete\">", page);
        Assert.Null(Loader(page));
        Assert.Equal("Transaction reference number : U1<br />Transaction status : Invalid &lt;VPA&gt;", Status(page));
        Assert.False(TimerOn(page));
        Assert.Contains("Collect Request Initialization Status", log);
        Assert.Contains("Response recorded for Invalid UPI ID", log);
    }

    [Fact]
    public void CollectRequestInProcessShowsBothReferencesAndStopsTimer()
    {
        string page = Get(Url("T2|U2|10.00|SUCCESS|Sent|d|00|-|payer@upi|9|10|11|12|ACC1"));
        Assert.Equal("Your Transaction with Refernece No: T2 and UPI Ref No: U2 is in Process, Kindly check the status in Funds Report/Funds View", Status(page));
        Assert.False(TimerOn(page));
    }

    [Fact]
    public void ReplyWithoutReferenceShowsFailureOnLoadAndOnEachTick()
    {
        string url = Url("T3||10.00|SUCCESS|Waiting <b>|d|00|-|payer@upi|9|10|11|12|ACC1");
        string page = Get(url);
        // Replays the page's view state and event validation with UPITimer as the event target, so
        // the post back to the same URL runs as a timer tick.
        var tick = new Dictionary<string, string>
        {
            { "__EVENTTARGET", "UPITimer" }, { "__EVENTARGUMENT", "" },
            { "__VIEWSTATE", Find(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"") },
            { "__EVENTVALIDATION", Find(page, "id=\"__EVENTVALIDATION\" value=\"([^\"]*)\"") },
        };
        string ticked = Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(tick) });
        Assert.Contains("GetUPITick | Trans Request ACK Status: SUCCESS", log);
        foreach (string shown in new[] { page, ticked })
        {
            Assert.Equal("Transaction reference number : T3<br />Transaction status : FAILURE", Status(shown));
            Assert.Equal("Waiting &lt;b&gt;", Loader(shown));
            Assert.True(TimerOn(shown));
        }
    }

    [Fact]
    public void MistakesInTheReplyAreLoggedAndShowNoStatus()
    {
        // Five fields instead of fourteen leave the status empty and put an index-out-of-range
        // message in the log.
        string page = Get(Url("T4|U4|10.00|SUCCESS|Sent"));
        Assert.Equal("", Status(page));
        Assert.Contains("GetUPITick | Index was outside the bounds of the array.", log);

        page = Get(Page + "?UPIRes=00112233445566778899aabbccddeeff&MerchantId=00");
        Assert.Equal("", Status(page));
        // Exactly one line was gained, with Page_Load in LogWriter's method field.
        Assert.Matches(@"^[^\n]* \| Page_Load \| [^\n]+\n$", log);

        // With no query string, the loader and status render empty and the completion panel is
        // absent.
        page = Get(Page);
        Assert.Equal("", Loader(page));
        Assert.Equal("", Status(page));
        Assert.DoesNotContain("divUPIHDFCTransComplete", page);
    }
}
