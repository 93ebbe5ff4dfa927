/*
 * End-to-end tests that start the example host as a separate mono process on a site folder and
 * check substrings of the HTML it prints. Host finds the solution root, fills tests/Site/bin from
 * example/bin once, and then each test renders the example's Default.aspx or a page of the test
 * site with a query string. The test classes cover list quotes, feed quotes, the calendar tile,
 * licence messages, the editor part and page modes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Host processes on one site share Mono's page compilation folder and break each other's builds: run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RandomQuoteWebpart.Tests {
    /// <summary>Renders a page as users run it: the example host on a site folder with a query string.</summary>
    static class Host {
        /// <summary>
        /// Later paths, the process working directory and the bin copy all hang off this folder, so
        /// tests run from any build output folder below the solution.
        /// </summary>
        static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        static string FindRoot(string dir) {
            // Climbs one parent at a time until a folder holds RandomQuote.sln; if no ancestor
            // does, GetDirectoryName reaches null and Path.Combine throws ArgumentNullException,
            // which fails the type initializer.
            return File.Exists(Path.Combine(dir, "RandomQuote.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir));
        }

        /// <summary>
        /// Runs once before Host is first used, so the assemblies are in place before any test
        /// renders a test-site page; existing files are overwritten so a rebuilt example is picked
        /// up.
        /// </summary>
        static Host() {
            // A site folder's bin/ holds the assemblies that its pages use: the test site gets the example's.
            var bin = Directory.CreateDirectory(Path.Combine(Root, "tests", "Site", "bin")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "example", "bin")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
        }

        public static string Feed { get { return Path.Combine(Root, "example", "quotes.rss"); } }

        public static string Render(string site, string page, string query) {
            // Site and page paths are relative to Root, the working directory. The query is quoted
            // so that an empty query still arrives as an empty third argument and a value with
            // spaces, such as "Read more", stays one argument.
            var start = new ProcessStartInfo("mono", "example/bin/WebPartHost.exe " + site + " " + page + " \"" + query + "\"") {
                WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start)) {
                // Standard output is read to the end before WaitForExit, since waiting first could
                // block once the pipe buffer fills with a long page.
                string html = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return html;
            }
        }

        /// <summary>
        /// The example site is the one users run; the test site under tests/Site holds the extra
        /// pages used below.
        /// </summary>
        public static string Example(string query) { return Render("example", "Default.aspx", query); }
        public static string TestSite(string page, string query = "") { return Render("tests/Site", page, query); }
    }

    public class ListQuoteTests {
        [Fact]
        public void TopEntryShowsTheLastItemWithAuthorAndYear() {
            string html = Host.Example("show=top_Entry");
            Assert.Contains("&ldquo;", html);
            Assert.Contains("<span>Premature optimization is the root of all evil.</span>", html);
            Assert.Contains(">Donald Knuth, 1974</p>", html);
        }

        [Fact]
        public void StylingFromTheQueryString() {
            // The options value is quotes=0, since & ends it; style and bgc are separate
            // parameters.
            string html = Host.Example("show=top_Entry&options=quotes=0&style=color:red&bgc=yellow");
            Assert.Contains("quote66s.gif", html);
            Assert.Contains("<span style='color:red'>", html);
            Assert.Contains("background-color:yellow", html);
            Assert.DoesNotContain("&ldquo;", html);
        }

        [Fact]
        public void ViewLimitsTheItems() {
            Assert.Contains("<span>Twain two</span>", Host.TestSite("View.aspx", "show=top_Entry"));
        }

        [Theory]
        [InlineData("example", "Default.aspx", "list=", "No List configured!")]
        [InlineData("example", "Default.aspx", "listcolumn=", "No List column specified!")]
        [InlineData("example", "Default.aspx", "list=Missing", "The specified Sharepoint List could not be found: Missing")]
        [InlineData("tests/Site", "Calendar.aspx", "list=Empty", "The specified Sharepoint List is empty: Empty")]
        [InlineData("tests/Site", "View.aspx", "list=Empty", "Sharepoint View not found: Twain")]
        [InlineData("example", "Default.aspx", "listcolumn=Missing", "The specified Sharepoint List column not be found: Missing")]
        [InlineData("tests/Site", "Site.aspx", "", "The specified Sharepoint site could not be found: nowhere")]
        public void ErrorTexts(string site, string page, string query, string text) {
            // The message must follow the AERQ class attribute directly, so a message wrapped in
            // other markup fails.
            Assert.Contains("class=\"AERQ\">" + text, Host.Render(site, page, query));
        }
    }

    public class FeedQuoteTests {
        [Fact]
        public void FirstItemWithAuthorAndMoreLink() {
            // The feed is read from a local file path given as url; options packs two settings
            // separated by |.
            string html = Host.Example("url=" + Host.Feed + "&listcolumn=author&options=more=Read more|target=_self");
            Assert.Contains("Everything should be made as simple as possible, but not simpler.", html);
            Assert.Contains("Albert Einstein", html);
            Assert.Contains("target=_self>Read more</a>", html);
            Assert.DoesNotContain("Aristotle", html);
        }

        [Fact]
        public void UnreadableFeed() {
            Assert.Contains("Unable to load RSS feed: ", Host.Example("url=" + Host.Feed + ".missing"));
        }
    }

    public class CalendarTests {
        /// <summary>
        /// The expected day and month are taken in Europe/Berlin, so the example site's
        /// SharePoint.xml is expected to name that zone; near midnight this can differ from the
        /// host's result.
        /// </summary>
        static readonly DateTime SiteToday = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"));

        [Fact]
        public void FlatStyleInTheSiteTimeZone() {
            string html = Host.Example("");
            Assert.Contains("class=AERQmonth", html);
            Assert.Contains("&nbsp;" + SiteToday.ToString("MMMM") + "&nbsp;", html);
            Assert.Contains("color:white'>" + SiteToday.Day + "</td>", html);
        }

        [Fact]
        public void StyleFollowsTheVersionAndDatetile() {
            string old = Host.TestSite("Calendar.aspx");
            Assert.DoesNotContain("AERQmonth", old);
            // Splitting on the link prefix gives one more piece than there are links: 8 pieces
            // means 7 WebResource.axd images, as many GIFs as the assembly declares.
            Assert.Equal(8, old.Split(new[] { "/WebResource.axd?d=" }, StringSplitOptions.None).Length);
            Assert.Contains("AERQmonth", Host.TestSite("Calendar.aspx", "options=datetile=1"));
        }

        [Fact]
        public void MetroTile() {
            Assert.Contains("<p class=AERQmetroday style='font-size:24pt;color:white;margin-top:-13px'>" + SiteToday.Day + "</p>", Host.TestSite("Metro.aspx"));
        }
    }

    public class LicenceTests {
        [Fact]
        public void WpModeShowsTheQuoteAndTheEvaluationBanner() {
            string html = Host.Example("show=top_Entry&wp=1");
            Assert.Contains("Premature optimization", html);
            Assert.Contains("<font color=#c00>Evaluation Version</font>", html);
        }

        [Fact]
        public void ExpiredTrialShowsOnlyTheMessageAndLink() {
            string html = Host.Render("example", "Expired.aspx", "");
            Assert.Contains("class=\"AERQ\">30 day Evaluation period has expired!<br><b><a href=", html);
            Assert.DoesNotContain("AEQDquote", html);
        }

        [Fact]
        public void BadKeyInWpMode() {
            string html = Host.Example("wp=1&lk=bad");
            Assert.Contains("<br>Invalid License Key", html);
            Assert.Contains("<font color=#c00>Evaluation Version</font>", html);
        }
    }

    public class EditorPartTests {
        [Fact]
        public void ShowsProductVersionLinkAndTrialLine() {
            string html = Host.Example("");
            // This div is the editor part, which WebPartPage renders after the part itself.
            Assert.Contains("<div id=\"RandomQuote_editorPart\">", html);
            Assert.Contains("FW Random Quotes Web Part", html);
            Assert.Contains("Version 2.0.13", html);
            Assert.Contains("(Details..)</a>", html);
            Assert.Contains("<font color=green>30 day Evaluation period: 30 days left</font>", html);
        }
    }

    public class PageModeTests {
        [Fact]
        public void DisabledRendersNothing() {
            // WebPartPage always writes the part's div with its ClientID and CssClass, so an empty
            // div with an empty class shows the part wrote no contents.
            Assert.Contains("<div id=\"RandomQuote\" class=\"\"></div>", Host.Example("AEdisabled=1"));
            Assert.Contains("<div id=\"RandomQuote\" class=\"\"></div>", Host.TestSite("Disabled.aspx"));
        }

        [Fact]
        public void IframeScript() {
            Assert.Contains("getElementById('AEIF_7').height=", Host.Example("ifr=7"));
        }

        [Fact]
        public void TraceList() {
            Assert.Contains("<li>Period=always", Host.Example("AETrace=1"));
            // The trace reports the major version and build number that the stub reads from the
            // site's buildVersion attribute.
            Assert.Contains("<li>SP Version=16|Build=10337", Host.Example("options=trace=1"));
        }
    }
}
