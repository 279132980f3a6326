using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Web;
using System.Web.Hosting;
using SpacesRssHelper;
using SpacesRssHelper.Enums;

namespace SpacesRssExample
{
    /// <summary>
    /// Does the ASP.NET host's part for the library outside a web server: an application host, and
    /// in it a request's HttpContext, as a page has.
    /// </summary>
    public class SpacesHost : MarshalByRefObject
    {
        #region Public Methods #################################################################################################
        /// <summary>
        /// Makes an ASP.NET application host over the folder that holds this assembly's bin/
        /// </summary>
        public static SpacesHost Create()
        {
            string binFolder = Path.GetDirectoryName(typeof(SpacesHost).Assembly.Location);
            return (SpacesHost)ApplicationHost.CreateApplicationHost(typeof(SpacesHost), "/", Path.GetDirectoryName(binFolder));
        }

        /// <summary>
        /// Calls job with args in the host, inside a request's HttpContext
        /// </summary>
        /// <param name="job">A static method or a lambda that captures nothing, so that it can cross into the host</param>
        public object Run(Func<string[], object> job, string[] args)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            return job(args);
        }
        #endregion
    }

    /// <summary>
    /// Prints a space's feed: mono example/bin/SpacesRssExample.exe SPACE [FEEDTYPE [ITEMURL]]
    /// </summary>
    public static class Program
    {
        #region Public Methods #################################################################################################
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SpacesRssExample.exe SPACE [FEEDTYPE [ITEMURL]]");
                return 2;
            }
            return (int)SpacesHost.Create().Run(PrintFeed, args);
        }

        /// <summary>
        /// Prints the feed's items with their comments, its categories and the item at ITEMURL
        /// </summary>
        public static object PrintFeed(string[] args)
        {
            FeedType feedType = args.Length > 1 ? (FeedType)Enum.Parse(typeof(FeedType), args[1], true) : FeedType.TopLevel;
            RSSFeed feed = RSSFeed.GetFeed(args[0], feedType, 24);
            if (feed == null)
            {
                Console.WriteLine("The {0} feed of {1} could not be read.", feedType, args[0]);
                return 1;
            }

            foreach (RSSItem item in feed.RSSItems)
            {
                Console.WriteLine("{0}\n  {1:yyyy-MM-dd HH:mm} | {2} | {3} comments\n  {4}", item.Title, item.PublishDate, item.Category, item.Comments, item.Excerpt);
                Collection<RSSItemComment> comments = item.GetItemComments();
                if (comments != null)
                {
                    foreach (RSSItemComment comment in comments)
                    {
                        Console.WriteLine("  - {0} <{1}> {2:yyyy-MM-dd HH:mm}: {3}", comment.AuthorName, comment.AuthorEmail, comment.CommentDate, comment.Comment);
                    }
                }
            }

            foreach (string category in feed.Categories)
            {
                Console.WriteLine("Category {0}: {1} posts", category, feed.GetCategoryPostCount(category));
                foreach (RSSItem item in feed.GetCategoryRSSItems(category))
                {
                    Console.WriteLine("  {0}", item.Title);
                }
            }

            if (args.Length > 2)
            {
                RSSItem item = feed.GetFeedItem(args[2]);
                Console.WriteLine(item == null ? "No item links to " + args[2] : "Item at " + args[2] + ": " + item.Title);
            }
            return 0;
        }
        #endregion
    }
}
