using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Xml;

namespace SpacesRssHelper
{
    /// <summary>
    /// One feed item. Its values are fixed at construction, and it can fetch its own comments on
    /// demand.
    /// </summary>
    public class RSSItem
    {
        #region Private Auto Properties #####################################################################################################

        private string title_;
        private Uri link_;
        private string description_;
        private string category_;
        private DateTime publishDate_;
        private int comments_;
        private Uri commentsRssFeed_;
        private Uri commentEntryForm_;
        
        #endregion

        #region Public Getter/Setter ##########################################################################################################
        /// <summary>
        /// Title of RSS Item
        /// </summary>
        public string Title
        {
            get { return title_; }
            set { }

        }
        /// <summary>
        /// Absolute URL of the RSS Item
        /// </summary>
        public Uri Link
        {
            get { return link_; }
            set { }
        }
        /// <summary>
        /// Returns the post excerpt as HTML i.e. preceeding the first &lt;/div&gt;
        /// </summary>
        public string Description
        {
            get { return description_; }
            set { }
        }
        /// <summary>
        /// Returns the post excerpt (non hyperlinked text)
        /// </summary>
        public string Excerpt
        {
            get
            {
                // When "</div>" occurs after position 0, the text from index 5 up to that tag is
                // returned. For example, "<div>Hello</div>" gives IndexOf 10, then Substring(5, 5)
                // = "Hello". In all other cases the whole description, or null, is returned.
                int excerptLength = description_ == null ? -1 : description_.IndexOf("</div>");
                if (excerptLength > 0)
                {
                    return description_.Substring(5, (excerptLength - 5));
                }
                else
                {
                    return description_;
                }
            }
            set { }
        }
        /// <summary>
        /// Category the post is posted under
        /// </summary>
        public string Category
        {
            get { return category_; }
            set { }
        }
        /// <summary>
        /// The date the post was published
        /// </summary>
        public DateTime PublishDate
        {
            get { return publishDate_; }
            set { }
        }
        /// <summary>
        /// The number of comments the blog post has received
        /// </summary>
        public int Comments
        {
            get { return comments_; }
            set { }
        }
        /// <summary>
        /// Absolute URL of the Comments RSS Feed
        /// </summary>
        public Uri CommentsRssFeed
        {
            get { return commentsRssFeed_; }
            set { }
        }
        /// <summary>
        /// Absolute URL of the Comment Entry form i.e. to enable users to post comments.
        /// </summary>
        public Uri CommentEntryForm
        {
            get { return commentEntryForm_; }
            set { }
        }
        #endregion

        #region Constructors ###################################################################################################################
        /// <summary>
        /// Constructor
        /// </summary>
        public RSSItem() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title"><see cref="SpacesRssHelper.RSSItem.Title"/></param>
        /// <param name="link"><see cref="SpacesRssHelper.RSSItem.Link"/></param>
        /// <param name="description"><see cref="SpacesRssHelper.RSSItem.Description"/></param>
        /// <param name="category"><see cref="SpacesRssHelper.RSSItem.Category"/></param>
        /// <param name="publishDate"><see cref="SpacesRssHelper.RSSItem.PublishDate"/></param>
        /// <param name="comments"><see cref="SpacesRssHelper.RSSItem.Comments"/></param>
        /// <param name="commentsRssFeed"><see cref="SpacesRssHelper.RSSItem.CommentsRssFeed"/></param>
        /// <param name="commentEntryForm"><see cref="SpacesRssHelper.RSSItem.CommentEntryForm"/></param>
        public RSSItem(string title, Uri link, string description, string category, DateTime publishDate, int comments, Uri commentsRssFeed, Uri commentEntryForm)
        {
            title_ = title;
            link_ = link;
            description_ = description;
            category_ = category;
            publishDate_ = publishDate;
            comments_ = comments;
            commentsRssFeed_ = commentsRssFeed;
            commentEntryForm_ = commentEntryForm;
        }
        #endregion

        #region Public Methods ##################################################################################################################
        /// <summary>
        /// Returns a collection of <see cref="SpacesRssHelper.RSSItemComment"/>
        /// </summary>
        /// <returns><see cref="Collection{T}"/><see cref="SpacesRssHelper.RSSItemComment"/></returns>        
        public Collection<RSSItemComment> GetItemComments()
        {
            return _GetItemComments();
        }
        #endregion

        #region Private Methods ################################################################################################################
        /// <summary>
        /// Returns null when the item has no comments feed URL. Each call makes a new request,
        /// because the result is not cached.
        /// </summary>
        private Collection<RSSItemComment> _GetItemComments()
        {
            if (commentsRssFeed_ == null)
            {
	            return null;
            }
            
            HttpWebResponse response = null;
            XmlReader xmlReader = null;
			try
        	{
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(commentsRssFeed_);
                // Same three-second limit as the main feed request.
                request.Timeout = 3000;

                response = (HttpWebResponse)request.GetResponse();
                xmlReader = XmlReader.Create(response.GetResponseStream());
                // Starts at the first item, so the channel's own title is not read as a comment
                // title.
                xmlReader.ReadToDescendant("item");
                Collection<RSSItemComment> commentCollection = new Collection<RSSItemComment>();

                string title = null;
                string author = null;
                DateTime publishDate = DateTime.MinValue;
                string comment = null;
                
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        switch(xmlReader.Name.ToLower())
                        {
                            case "title": 
                                title = xmlReader.ReadString();
                                break;
                            case "author": 
                                author = xmlReader.ReadString();
                                break;
                            case "pubdate":
                                // Read with the invariant culture, as for the main feed's dates.
                                publishDate = Convert.ToDateTime(xmlReader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "live:commentbody":
                                comment = xmlReader.ReadString();
                                break;
                        }
                    }
                    // A comment is built at each closing item tag, and its values are cleared so
                    // that an element the next comment lacks is not taken from this one.
                    if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (xmlReader.Name.Equals("item", StringComparison.CurrentCultureIgnoreCase))
                        {
                            commentCollection.Add(new RSSItemComment(title, author, publishDate, comment));
                            title = author = comment = null;
                            publishDate = DateTime.MinValue;
                        }
                    }                        
                }

                xmlReader.Close();
                response.Close();
                return commentCollection;
            }
            catch 
            { 
			return null;
			}
            finally
            {
                if (xmlReader != null) xmlReader.Close();
                if (response != null) response.Close();
            }
        }
		#endregion
	}
}
