/*
 * Holds one reader comment as four values fixed by the four-argument constructor, and the comments
 * feed reader creates one for each closing item tag. Every setter discards its value, so the
 * parameterless constructor leaves null strings and DateTime.MinValue.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace SpacesRssHelper
{
	/// <summary>
	/// Single comment representation
	/// </summary>
    [Serializable]
    public class RSSItemComment
    {
        #region Auto Properties ################################################################################################
        private string authorName_;
        private string authorEmail_;
        private DateTime commentDate_;
        private string comment_; 
        #endregion

        #region Constructors ###################################################################################################
		/// <summary>
		/// Constructor
		/// </summary>
        public RSSItemComment() { }

		/// <summary>
		/// Constructor
		/// </summary>
		public RSSItemComment(string authorName, string authorEmail, DateTime commentDate, string comment)
        {
            // The comments feed reader passes the item's title text as authorName and its author
            // element as authorEmail.
            authorName_ = authorName;
            authorEmail_ = authorEmail;
            // Holds DateTime.MinValue when the comment had no pubDate element, because the reader
            // resets the date after each item.
            commentDate_ = commentDate;
            comment_ = comment;
        }
        #endregion

        #region Public Getter/Setter #################################################################################################
		/// <summary>
		/// Author's name
		/// </summary>
        public string AuthorName
        {
            get { return authorName_; }
            // Assignments are ignored, so the field is set only by the constructor.
            set { }
        }

        public string AuthorEmail
        {
            get { return authorEmail_; }
            set { }
        }

        public DateTime CommentDate
        {
            get { return commentDate_; }
            set { }
        }

        public string Comment
        {
            get { return comment_; }
            set { }
        } 
        #endregion 
    }
    
}
