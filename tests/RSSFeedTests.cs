/*
 * Builds feeds in memory with the public constructors, with no host or server, and checks the
 * excerpt, category and link lookups on them. A shared three-item feed holds two Travel posts and
 * one Music post, and one extra feed adds an item whose fields are all null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SpacesRssHelper;
using SpacesRssHelper.Enums;
using Xunit;

namespace SpacesRssHelper.Tests
{
    /// <summary>
    /// Jobs 2 to 6 on a feed made with the public constructors
    /// </summary>
    public class RSSFeedTests
    {
        /// <summary>
        /// The link comes from the title, so GetFeedItem can be tested by title, and the null
        /// comments feed means no comment read is possible.
        /// </summary>
        private static RSSItem Item(string title, string category, string description)
        {
            return new RSSItem(title, new Uri("http://alice.spaces.live.com/blog/" + title + ".aspx"), description, category, DateTime.MinValue, 0, null, null);
        }

        /// <summary>
        /// "Travel" appears twice and "Music" once, which tests both the counting and the distinct,
        /// sorted Categories.
        /// </summary>
        private static readonly RSSFeed Feed = new RSSFeed("alice", FeedType.Blog, new Collection<RSSItem>
        {
            Item("a", "Travel", "<div>Trams</div><p>more</p>"),
            Item("b", "Music", "Strings"),
            Item("c", "Travel", "x"),
        });

        [Fact]
        public void Excerpt_IsTheTextInsideTheLeadingDiv()
        {
            Assert.Equal("Trams", Feed.RSSItems[0].Excerpt);
            // A description with no leading div is expected back unchanged as the excerpt.
            Assert.Equal("Strings", Feed.RSSItems[1].Excerpt);
        }

        [Fact]
        public void Categories_AreDistinctAndSorted()
        {
            Assert.Equal(new[] { "Music", "Travel" }, Feed.Categories);
        }

        [Fact]
        public void GetCategoryPostCount_IgnoresCase()
        {
            Assert.Equal(2, Feed.GetCategoryPostCount("TRAVEL"));
            // An unknown category gives 0 rather than an error.
            Assert.Equal(0, Feed.GetCategoryPostCount("Food"));
        }

        [Fact]
        public void GetCategoryRSSItems_IgnoresCase()
        {
            Assert.Equal(new[] { "a", "c" }, Feed.GetCategoryRSSItems("TRAVEL").Select(i => i.Title));
            // An unknown category gives an empty sequence, not null.
            Assert.Empty(Feed.GetCategoryRSSItems("Food"));
        }

        [Fact]
        public void GetFeedItem_FindsTheItemByLink()
        {
            Assert.Equal("b", Feed.GetFeedItem("http://alice.spaces.live.com/blog/b.aspx").Title);
            Assert.Null(Feed.GetFeedItem("http://alice.spaces.live.com/blog/z.aspx"));
        }

        [Fact]
        public void Lookups_PassOverAnItemWithNoCategoryDescriptionOrLink()
        {
            // The bare item comes first, so every lookup must pass over its null category,
            // description and link without throwing.
            RSSFeed feed = new RSSFeed("carol", FeedType.Blog, new Collection<RSSItem>
            {
                new RSSItem("bare", null, null, null, DateTime.MinValue, 0, null, null),
                Item("a", "Travel", "x"),
            });
            Assert.Null(feed.RSSItems[0].Excerpt);
            Assert.Equal(1, feed.GetCategoryPostCount("TRAVEL"));
            Assert.Equal(new[] { "a" }, feed.GetCategoryRSSItems("TRAVEL").Select(i => i.Title));
            Assert.Equal("a", feed.GetFeedItem("http://alice.spaces.live.com/blog/a.aspx").Title);
        }

        [Fact]
        public void GetItemComments_IsNullWithoutACommentsFeed()
        {
            // Item "a" has no comments feed, so the expected result is null.
            Assert.Null(Feed.RSSItems[0].GetItemComments());
        }
    }
}
