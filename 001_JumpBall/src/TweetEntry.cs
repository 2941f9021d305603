/*
 * Mutable holder for the image URL, text and hashtags that TwitterComposeAction reads when it
 * composes a tweet. Each field is null until its setter is called.
 */
using UnityEngine;

public class TweetEntry
{
	private string mImageUrl;
	private string mText;
	private string[] mHashTags;

	public TweetEntry()
	{
	}


	public string getImageUrl() {
		return this.mImageUrl;
	}
	
	public void setImageUrl(string mImageUrl) {
		this.mImageUrl = mImageUrl;
	}
	
	public string getText() {
		return this.mText;
	}
	
	public void setText(string mText) {
		this.mText = mText;
	}
	
	public string[] getHashTags() {
		return this.mHashTags;
	}
	
	/// <summary>
	/// Stores the caller's array itself, so later changes to that array show up here.
	/// </summary>
	public void setHashTags(string[] mHashTags) {
		this.mHashTags = mHashTags;
	}
}
