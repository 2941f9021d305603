using System;

namespace SocialPlugin.Facebook{
	/// <summary>
	/// Content of a feed share. FBShareAction only passes link, linkName, linkDescription and
	/// picture to ShareLink.
	/// </summary>
	public class FBFeedShareEntry {
		public string toId;

		/// <summary>
		/// URI that will be opened when a user clicks the link with one of the following prefixes: http://, https://, or fb&lt;app-id&gt;://
		/// </summary>
		public Uri link;
		/// <summary>
		/// The name of the link; corresponds to the name field for the Platform Attachment. If link is set and name is not, we will attempt to scrape the URI for OpenGraph props and use og.title.
		/// </summary>
		public string linkName = string.Empty;
		/// <summary>
		/// The caption of the link (appears beneath the link name). If not specified, this field is automatically populated by the domain name of the link; corresponds to the caption field for the Platform Attachment. If link is set and caption is not, we will attempt to scrape the URI for OpenGraph props and use og.site_name.
		/// </summary>
		public string linkCaption = string.Empty;
		/// <summary>
		/// The description of the link (appears beneath the link caption); corresponds to the description field for the Platform Attachment. If link is set and description is not, we will attempt to scrape the URI for OpenGraph props and use og.description.
		/// </summary>
		public string linkDescription = string.Empty;
		/// <summary>
		/// The URL of a picture to include with the post; corresponds to the media field for the Platform Attachment. This URL must end in an image file suffix of .jpg, .gif or .png. If link is set and picture is not, we will attempt to scrape the URI for OpenGraph props and use og.image.
		/// </summary>
		public Uri picture;
		/// <summary>
		/// Old alias for picture.
		/// </summary>
		public string mediaSource = string.Empty;


		/// <summary>
		/// The shorter constructors chain down and fill the missing text with empty strings and
		/// picture with null.
		/// </summary>
		public FBFeedShareEntry (string toId, Uri link) : this(toId, link, string.Empty, string.Empty, string.Empty) {}

		public FBFeedShareEntry (string toId, Uri link, string linkName, string linkCaption, string linkDescription) : this(toId, link, linkName, linkCaption, linkDescription, null) {}

		public FBFeedShareEntry (string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture) : this(toId, link, linkName, linkCaption, linkDescription, picture, string.Empty) {
		}

		public FBFeedShareEntry (string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource) {
			this.toId = toId;
			this.link = link;
			this.linkName = linkName;
			this.linkCaption = linkCaption;
			this.linkDescription = linkDescription;
			this.picture = picture;
			this.mediaSource = mediaSource;
		}
	}
}
