/*
 * Keeps one shared helper, created lazily on the first init or getInstance call, whose constructor
 * initializes the Twitter kit. Each request method builds a new action and starts it straight
 * away.
 */
using UnityEngine;
using System;

using TwitterKit.Unity;

namespace SocialPlugin.TwitterSDK
{
	public class TwitterHelper : MonoBehaviour
	{
		private static TwitterHelper instance;

		private TwitterHelper()
		{
			Twitter.Init();
		}

		public static void init()
		{  
			if(instance == null)
			{
				instance = new TwitterHelper();
			}

		}
		
		
		public static TwitterHelper getInstance()
		{
			init();
			return instance;
		}

		/// <summary>
		/// Each call builds a new action with its own result object, so two requests do not share
		/// state.
		/// </summary>
		public void fetchEmail(Action<FetchEmailResult> callback)
		{
			FetchEmailAction action = new FetchEmailAction (callback);
			action.execute ();
		}

		public void composeTweet(TweetEntry entry, Action<TwitterComposeResult> callback)
		{
			TwitterComposeAction action = new TwitterComposeAction (entry, callback);
			action.execute ();
		}

	}
}
