/*
 * Posts a tweet built from a TweetEntry and reports the outcome through one callback. execute
 * composes when a session exists and otherwise starts login. After login, onAuthCallback either
 * runs execute again or passes null if there is still no session. Success, error and cancel each
 * set a status on the same result object before the callback runs; success also sets the tweet id
 * and error sets the error.
 */
using UnityEngine;
using System;

using TwitterKit.Unity;

namespace SocialPlugin.TwitterSDK
{
	public class TwitterComposeAction : TwitterActionBase
	{
		private Action<TwitterComposeResult> callback;
		private TwitterComposeResult result;
		private TweetEntry mTweetEntry;

		public TwitterComposeAction(TweetEntry entry, Action<TwitterComposeResult> callback)
		{
			this.mTweetEntry = entry;
			this.callback = callback;
			this.result = new TwitterComposeResult ();
		}
		
		public override void onAuthCallback<TwitterAuthResult> (TwitterAuthResult result)
		{
			base.onAuthCallback (result);
			if (isSessionActive()) 
			{
				execute();
			}
			else 
			{
				callback.Invoke(null);
			}
		}

		private void TwitterComposeCallback(TwitterComposeResult res)
		{
			callback.Invoke(res);
		}

		public override void execute ()
		{
			if (isSessionActive()) 
			{
				// The image URL, text and hashtags come from the entry exactly as the caller set
				// them, and null values are passed as they are.
				Twitter.Compose (Twitter.Session, mTweetEntry.getImageUrl(), mTweetEntry.getText(), mTweetEntry.getHashTags(),
				                 onComposeSuccess, onComposeError, onComposeCancelled);
			}
			else 
			{
				this.onAuth();
			}
		}

		private void onComposeSuccess(string tweetId)
		{
			this.result.setStatus (TWEET_COMOPOSE_STATUS.SUCCESS);
			this.result.setTweetId (tweetId);
			TwitterComposeCallback (this.result);
		}

		private void onComposeError(ApiError error){
			this.result.setStatus (TWEET_COMOPOSE_STATUS.ERROR);
			this.result.setError (error);
			TwitterComposeCallback (this.result);
		}

		/// <summary>
		/// Cancel sets only the status; the tweet id and error keep their default null.
		/// </summary>
		private void onComposeCancelled() {
			this.result.setStatus (TWEET_COMOPOSE_STATUS.CANCELLED);
			TwitterComposeCallback (this.result);
		}

	}
}
