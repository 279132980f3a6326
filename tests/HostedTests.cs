/*
 * Drives the library through the ASP.NET host that the example uses, against a loopback feed
 * server that answers from the sample folder. The class fixture starts the server once and routes
 * the library's requests to it with http_proxy. Each test passes a job to the host, where the
 * library has a request HttpContext and its cache. The job returns one plain value that crosses
 * back for the assert. The server log and the host's cache persist across tests, so a test can see
 * reads made by earlier ones.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using SpacesRssExample;
using SpacesRssHelper;
using SpacesRssHelper.Enums;
using SpacesStandIn;
using Xunit;

namespace SpacesRssHelper.Tests
{
    /// <summary>
    /// The stand-in for Windows Live Spaces on a free loopback port with the sample data, and an
    /// ASP.NET host made as the example makes it
    /// </summary>
    public class HostFixture
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly SpacesHost Host;

        public HostFixture()
        {
            // The path climbs two folders from the test output folder to reach stubs/spaces, so it
            // holds only while tests run from a folder two levels below the repository root.
            string spaces = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "spaces");
            // Port 0 takes a free port, and the server writes one "URL STATUS" line per request
            // into Log, which Requests counts.
            SpacesServer server = new SpacesServer(spaces, 0, Log);
            // This process-wide variable sends the library's web requests to the loopback server,
            // which reads them in proxy form.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
            Host = SpacesHost.Create();
        }

        public int Requests(string url)
        {
            return Regex.Matches(Log.ToString(), "^" + Regex.Escape(url) + " ", RegexOptions.Multiline).Count;
        }
    }

    /// <summary>
    /// Jobs 1 and 7, which fetch from the server and need the ASP.NET host
    /// </summary>
    public class HostedTests : IClassFixture<HostFixture>
    {
        /// <summary>
        /// xUnit makes one HostFixture for the whole class, so every test shares its host, server
        /// and log.
        /// </summary>
        private readonly HostFixture fixture_;

        public HostedTests(HostFixture fixture)
        {
            fixture_ = fixture;
        }

        [Fact]
        public void GetFeed_ReadsEachItem()
        {
            // The lambda captures nothing, so it can run inside the host, and it takes no args, so
            // null is passed.
            object items = fixture_.Host.Run(args =>
            {
                RSSFeed feed = RSSFeed.GetFeed("alice", FeedType.Blog, 24);
                RSSItem item = feed.RSSItems[0];
                // Joining the fields with "|" lets one string cross back and one assert compare
                // them all. ToUniversalTime keeps the expected text independent of the machine's
                // time zone.
                return string.Join("|", feed.RSSItems.Count, item.Title, item.Link, item.Description, item.Category,
                    item.PublishDate.ToUniversalTime().ToString("s"), item.Comments, item.CommentsRssFeed, item.CommentEntryForm);
            }, null);
            Assert.Equal("3|Back from Lisbon|http://alice.spaces.live.com/blog/101.aspx|<div>Trams, tiles and custard tarts.</div><p>More photos soon.</p>|Travel|2026-08-01T10:00:00|2"
                + "|http://alice.spaces.live.com/blog/comments/101.rss|http://alice.spaces.live.com/blog/101.aspx?comment=1", items);
        }

        [Fact]
        public void GetItemComments_ReadsEachComment()
        {
            object comments = fixture_.Host.Run(args => string.Join("\n", RSSFeed.GetFeed("alice", FeedType.Blog, 24).RSSItems[0].GetItemComments()
                .Select(c => string.Join("|", c.AuthorName, c.AuthorEmail, c.CommentDate.ToUniversalTime().ToString("s"), c.Comment))), null);
            Assert.Equal("Bob|bob@example.com|2026-08-02T09:00:00|Which tram did you take?\nCarol|carol@example.com|2026-08-02T12:45:00|Those tarts are the best.", comments);
        }

        [Fact]
        public void GetItemComments_TakesNoValueFromThePreviousComment()
        {
            object dave = fixture_.Host.Run(args =>
            {
                // The third item's second comment has no email, so an empty value must not be
                // filled from the comment before it.
                RSSItemComment comment = RSSFeed.GetFeed("alice", FeedType.Blog, 24).RSSItems[2].GetItemComments()[1];
                return comment.AuthorName + "|" + comment.AuthorEmail;
            }, null);
            Assert.Equal("Dave|", dave);
        }

        [Fact]
        public void Dates_AreReadUnderAServerCultureOtherThanEnglish()
        {
            object dates = fixture_.Host.Run(args =>
            {
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // th-TH uses the Thai Buddhist calendar by default, so a date parsed or formatted
                // under the current culture would come out with a different year.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                try
                {
                    // The feed is dropped from the host's cache under its URL so that GetFeed
                    // parses it again under this culture. Otherwise it would return the copy an
                    // earlier test parsed.
                    HttpContext.Current.Cache.Remove("http://alice.spaces.live.com/blog/feed.rss");
                    RSSItem item = RSSFeed.GetFeed("alice", FeedType.Blog, 24).RSSItems[0];
                    return new[] { item.PublishDate.ToUniversalTime(), item.GetItemComments()[0].CommentDate.ToUniversalTime() };
                }
                finally
                {
                    // Restoring in finally keeps the Thai culture from leaking into later jobs on
                    // this thread, even if the read throws.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }, null);
            Assert.Equal(new[] { new DateTime(2026, 8, 1, 10, 0, 0), new DateTime(2026, 8, 2, 9, 0, 0) }, dates);
        }

        [Fact]
        public void AReadThatFailsLetsGoOfItsConnection()
        {
            // Two reads from one host that held their connections would stop the next read from it.
            object read = fixture_.Host.Run(args =>
            {
                RSSItem good = new RSSItem("good", null, null, null, DateTime.MinValue, 0, new Uri("http://carol.spaces.live.com/feed.rss"), null);
                RSSItem broken = new RSSItem("broken", null, null, null, DateTime.MinValue, 0, new Uri("http://carol.spaces.live.com/blog/feed.rss"), null);
                // The single & evaluates both sides, so both failing reads happen even when the
                // first one does not return null.
                bool failed = RSSFeed.GetFeed("carol", FeedType.Blog, 24) == null & RSSFeed.GetFeed("carol", FeedType.Blog, 24) == null;
                // This read can only succeed if the two failed feed reads released their
                // connections to the same host.
                bool afterFeeds = good.GetItemComments() != null;
                failed &= broken.GetItemComments() == null & broken.GetItemComments() == null;
                return failed + "|" + afterFeeds + "|" + (good.GetItemComments() != null);
            }, null);
            Assert.Equal("True|True|True", read);
        }

        [Fact]
        public void GetFeed_ServesASecondCallFromTheCache()
        {
            // The result of the comparison is ignored. The check is that the server logged one
            // request, counted across the whole class because the cache is shared.
            fixture_.Host.Run(args => RSSFeed.GetFeed("alice", FeedType.TopLevel, 24) == RSSFeed.GetFeed("alice", FeedType.TopLevel, 24), null);
            Assert.Equal(1, fixture_.Requests("http://alice.spaces.live.com/feed.rss"));
        }

        [Fact]
        public void GetFeed_IsNullForASpaceWithNoFeed()
        {
            Assert.Equal(true, fixture_.Host.Run(args => RSSFeed.GetFeed("nobody", FeedType.Blog, 24) == null, null));
            Assert.Equal(1, fixture_.Requests("http://nobody.spaces.live.com/blog/feed.rss"));
        }

        [Fact]
        public void GetFeed_TakesNoValueFromThePreviousItem()
        {
            object photos = fixture_.Host.Run(args =>
            {
                // The second top-level item has no comments, so it must show 0 and an empty
                // comments feed rather than the first item's values.
                RSSItem item = RSSFeed.GetFeed("alice", FeedType.TopLevel, 24).RSSItems[1];
                return item.Comments + "|" + item.CommentsRssFeed;
            }, null);
            Assert.Equal("0|", photos);
        }
    }
}
