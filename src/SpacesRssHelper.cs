using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Serialization;

namespace SpacesRssHelper
{
    #region Enums ########################################################################################################
    namespace Enums
    {
        /// <summary>
        /// Enumeration of Windows Live Spaces feeds 
        /// </summary>
        public enum FeedType
        {
            /// <summary>
            /// Blog links and posts, photo album links, window live sidebar links, Windows Live alerts. (Default value.)
            /// </summary>
            TopLevel,

            /// <summary>
            /// Blog links, window live sidebar links, Windows Live alerts.
            /// </summary>
            Minimal,

            /// <summary>
            /// Blog links and posts.
            /// </summary>
            Blog,

            /// <summary>
            /// Photo album links.
            /// </summary>
            PhotoAlbums,

            /// <summary>
            /// Profile information, window live sidebar links, recent blog posts.
            /// </summary>
            Profile,

            /// <summary>
            /// Friend links.
            /// </summary>
            Friends,

            /// <summary>
            /// List of recently updated Spaces. A space is considered as recently updated if it was changed 
            /// in the last 30 days.
            /// </summary>
            UpdatedSpaces
        };
    } 
    #endregion

    /// <summary>
    /// Object representation of Windows Live Spaces RSS Feed
    /// </summary>
    [Serializable]
    public class RSSFeed
    {
        #region Private Auto Properties ########################################################################################
        private string spacesName_;
        private Enums.FeedType feedType_;
        private Collection<RSSItem> rssItems_;
        #endregion

        #region Public Getter/Setter ##########################################################################################
        /// <summary>
        /// Windows Live Spaces name i.e. http://[LiveSpacesName].spaces.live.com
        /// </summary>
        public string SpacesName
        {
            get { return spacesName_; }
            set { }
        }

        /// <summary>
        /// One of possible Windows Live Spaces RSS feeds
        /// </summary>
        public Enums.FeedType FeedType
        {
            get { return feedType_; }
            set { }
        }

        /// <summary>
        /// Collection of the Windows Live Spaces PRSS feed items
        /// </summary>
        public Collection<RSSItem> RSSItems
        {
            get { return rssItems_; }
            set { }
        }

        /// <summary>
        /// Unique list of categories in current RSS feed
        /// </summary>
        public string[] Categories
        {
            get { return _GetCategories(); }
            set { }
        }
        #endregion

        #region Private Fields #################################################################################################
        private static HttpContext currentContext_ { get { return HttpContext.Current; } }
        #endregion

        #region Constructors ###################################################################################################
        /// <summary>
        /// Constructor
        /// </summary>
        public RSSFeed() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="spacesName">Live Spaces name i.e. http://[LiveSpacesName].spaces.live.com</param>
        /// <param name="feedType"><see cref="SpacesRssHelper.Enums.FeedType"/></param>
        /// <param name="rssItems"><see cref="Collection"/> of <see cref="SpacesRssHelper.RSSItem"/> objects</param>
        public RSSFeed(string spacesName, Enums.FeedType feedType, Collection<RSSItem> rssItems)
        {
            spacesName_ = spacesName;
            feedType_ = feedType;
            rssItems_ = rssItems;
        }
        #endregion   
     
        #region Public Methods #################################################################################################
        /// <summary>
        /// Returns an object representation of a Windows Live Spaces RSS feed
        /// </summary>
        /// <param name="spacesName">Live Spaces name i.e. http://[LiveSpacesName].spaces.live.com</param>
        /// <param name="feedType"><see cref="SpacesRssHelper.Enums.FeedType"/></param>
        /// <param name="cacheDuration">The cache duration, in hours, default value = 24 hours</param>
        /// <returns><see cref="SpacesRssHelper.RSSFeed"/></returns>
        public static RSSFeed GetFeed(string spacesName, Enums.FeedType feedType, int cacheDuration)
        {
            // Returns the cached feed when one exists for the same space and feed type; otherwise
            // it fetches and parses the feed.
            return _GetFeed(spacesName, feedType, cacheDuration);
        }

        /// <summary>
        /// Returns an individual feed item
        /// </summary>
        /// <param name="itemUrl">Absolute URL of a feed item i.e. http://[LiveSpacesName].spaces.live.com/blog/[PostID].aspx <remarks>or</remarks>http://[LiveSpacesName].spaces.live.com/blog/[EntryID].aspx</param>
        /// <returns><see cref="SpacesRssHelper.RSSItem"/></returns>
        public RSSItem GetFeedItem(string itemUrl)
        {
            RSSItem item = null;
            
            // The first item wins. The match is case-insensitive against Link.AbsoluteUri, so
            // itemUrl must be an absolute URL in the same form. Returns null when no item matches.
            foreach(RSSItem rssItem in rssItems_)
            {
                if(rssItem.Link != null && rssItem.Link.AbsoluteUri.Equals(itemUrl, StringComparison.CurrentCultureIgnoreCase))
                {
                    item = rssItem;
                    break;
                }
            }
              
            return item;
        } 

        /// <summary>
        /// Returns the number of times a category appears in the feed
        /// </summary>
        public int GetCategoryPostCount(string categoryName)
        {
            return _GetCategoryPostCount(categoryName);
        }

        /// <summary>
        /// Returns a collection of <see cref="SpacesRssHelper.RSSItem"/> in a given category
        /// </summary>
        public Collection<RSSItem> GetCategoryRSSItems(string categoryName)
        {
            return _GetCategoryRSSItems(categoryName);
        }
        #endregion

        #region Private Methods ##################################################################################################
        /// <summary>
        /// Counts items whose category equals categoryName, ignoring case. Returns zero when none
        /// match.
        /// </summary>
        private int _GetCategoryPostCount(string categoryName)
        {
            int postCount = 0;
            foreach (RSSItem rssItem in rssItems_)
            {
                if (string.Equals(rssItem.Category, categoryName, StringComparison.CurrentCultureIgnoreCase))
                {
                    postCount ++;
                }
            }
            return postCount;
        }

        /// <summary>
        /// Always returns a new collection, which is empty when nothing matches. The items in it
        /// are the same objects the feed holds.
        /// </summary>
        private Collection<RSSItem> _GetCategoryRSSItems(string categoryName)
        {
            Collection<RSSItem> itemCollection = new Collection<RSSItem>();
            foreach (RSSItem rssItem in rssItems_)
            {
                if (string.Equals(rssItem.Category, categoryName, StringComparison.CurrentCultureIgnoreCase))
                {
                    itemCollection.Add(rssItem);
                }
            }
            return itemCollection;
        }

        #region Feed Retrieval #################################################################################################
        /// <summary>
        /// The cache key is the feed's absolute URI alone, so every call for the same space and
        /// feed type shares one entry. The cacheDuration of the call that filled the cache sets the
        /// expiry, and later calls' durations have no effect until it expires.
        /// </summary>
        private static RSSFeed _GetFeed(string spacesName, Enums.FeedType feedType, int cacheDuration)
        {
            Uri feedUri = _GetFeedUri(spacesName, feedType);
            RSSFeed rssFeed =  null;

            if (currentContext_.Cache[feedUri.AbsoluteUri] != null)
            {
                rssFeed = (RSSFeed)currentContext_.Cache[feedUri.AbsoluteUri];
            }
            else
            {
                HttpWebResponse response = null;
                XmlReader xmlReader = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(feedUri);
                    // Timeout is in milliseconds, so 3000 gives the request three seconds.
                    request.Timeout = 3000;

                    response = (HttpWebResponse)request.GetResponse();
                    xmlReader = XmlReader.Create(response.GetResponseStream());
                    // Skips ahead to the first item, so the channel-level title, link and
                    // description are never taken as item values.
                    xmlReader.ReadToDescendant("item");
                    Collection<RSSItem> itemCollection = new Collection<RSSItem>();

                    string title = null;
                    Uri link = null;
                    string description = null;
                    string category = null;
                    DateTime publishDate = DateTime.MinValue;
                    int comments = 0;
                    Uri commentsRssFeed = null;
                    Uri commentEntryForm = null;

                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Names are matched lower-cased with their prefix, for example
                            // "wfw:commentrss". Matching depends on the feed using these exact
                            // prefixes.
                            switch(xmlReader.Name.ToLower())
                            {
                                case "title":
                                    title = xmlReader.ReadString();
                                    break;
                                case "link":
                                    link = new Uri(xmlReader.ReadString());
                                    break;
                                case "description":
                                    description = xmlReader.ReadString();
                                    break;
                                case "category":
                                    category = xmlReader.ReadString();
                                    break;
                                case "pubdate":
                                    // RSS dates are in English whatever the server's culture, so
                                    // they are read with the invariant culture.
                                    publishDate = Convert.ToDateTime(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "slash:comments":
                                    comments = Convert.ToInt16(xmlReader.ReadString(), CultureInfo.CurrentCulture);
                                    break;
                                case "wfw:commentrss":
                                    commentsRssFeed = new Uri(xmlReader.ReadString());
                                    break;
                                case "wfw:comment":
                                    commentEntryForm = new Uri(xmlReader.ReadString());
                                    break;
                            }
                        }
                        // An item is built at its closing tag, and its values are cleared so that
                        // an element the next item lacks is not taken from this one.
                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            if (xmlReader.Name.Equals("item", StringComparison.CurrentCultureIgnoreCase))
                            {
                                itemCollection.Add(new RSSItem(title, link, description, category, publishDate, comments, commentsRssFeed, commentEntryForm));
                                title = description = category = null;
                                link = commentsRssFeed = commentEntryForm = null;
                                publishDate = DateTime.MinValue;
                                comments = 0;
                            }
                        }                        
                    }

                    xmlReader.Close();
                    response.Close();
                    rssFeed = new RSSFeed(spacesName, feedType, itemCollection);

					// Absolute expiry with no sliding window. For example, cacheDuration 24 means
					// the entry expires 24 hours after the fetch, however often it is read.
					currentContext_.Cache.Insert(feedUri.AbsoluteUri, rssFeed, null, DateTime.Now.AddHours(cacheDuration), TimeSpan.Zero);
                        
                }
                catch 
                {
                }
                finally
                {
                    if (xmlReader != null) xmlReader.Close();
                    if (response != null) response.Close();
                }
            }
            return rssFeed;
        }
 
        #endregion

        #region URI Retrieval ###################################################################################################
        private static Uri _GetFeedUri(string spacesName, Enums.FeedType feedType)
        {
            string rssFeedUri = string.Format("http://{0}.spaces.live.com/", spacesName);
            switch(feedType)
            {
                case Enums.FeedType.TopLevel:  
                    rssFeedUri = string.Format("{0}feed.rss", rssFeedUri);
                    break;
                case Enums.FeedType.Minimal: 
                    rssFeedUri = string.Format("{0}minimal/feed.rss", rssFeedUri);
                    break;
                case Enums.FeedType.Blog:
                    rssFeedUri = string.Format("{0}blog/feed.rss", rssFeedUri);
                    break;
                case Enums.FeedType.PhotoAlbums:
                    rssFeedUri = string.Format("{0}photos/feed.rss", rssFeedUri);
                    break;
                case Enums.FeedType.Profile :
                    rssFeedUri = string.Format("{0}profile/feed.rss", rssFeedUri);
                    break;
                case Enums.FeedType.Friends :
                    rssFeedUri = string.Format("{0}friends/feed.rss", rssFeedUri);
                    break;
                case Enums.FeedType.UpdatedSpaces:
                    rssFeedUri = string.Format("{0}changes.aspx", rssFeedUri);
                    break;
            }
            return new Uri(rssFeedUri);             
        }
        #endregion

        /// <summary>
        /// Distinct categories, sorted with the current culture's comparer. Contains is
        /// case-sensitive, so "News" and "news" both appear here, although the category lookups
        /// treat them as one.
        /// </summary>
        private string[] _GetCategories()
        {
            ArrayList arrList = new ArrayList();
            
            foreach (RSSItem rssItem in rssItems_)
            {
                if (!arrList.Contains(rssItem.Category))
                {
                    arrList.Add(rssItem.Category);
                }
            }
            arrList.Sort(new Comparer(CultureInfo.CurrentCulture));
            return (string[])arrList.ToArray(typeof(string));
        }

        #endregion
    }
}
