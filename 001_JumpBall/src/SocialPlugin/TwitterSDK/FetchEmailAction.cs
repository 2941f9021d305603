/*
 * Asks Twitter for the signed-in user's email and reports the outcome through one callback,
 * logging in first if there is no session. After login, onAuthCallback runs execute again. On
 * success or on an API error, the same FetchEmailResult is passed back with its status set. A
 * failed login passes null instead.
 */
using UnityEngine;
using System;

using TwitterKit.Unity;

namespace SocialPlugin.TwitterSDK
{
	public class FetchEmailAction : TwitterActionBase
	{
		private Action<FetchEmailResult> callback;
		private FetchEmailResult result;

		public FetchEmailAction(Action<FetchEmailResult> callback)
		{
			this.callback = callback;
			this.result = new FetchEmailResult ();
		}

		/// <summary>
		/// Whether to retry or to report null depends on Twitter.Session, not on the contents of
		/// the result passed in.
		/// </summary>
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

		private void EmailFetchCallback(FetchEmailResult res)
		{
            callback.Invoke(res);
		}

		public override void execute ()
		{
			if (isSessionActive()) 
			{
				Twitter.RequestEmail (Twitter.Session, RequestEmailComplete, RequestEmailFailure);
			}
			else 
			{
				this.onAuth();
			}
		}

		private void RequestEmailComplete(string email)
		{
			result.setStatus (TWEET_COMOPOSE_STATUS.SUCCESS);
			result.setEmail (email);
            EmailFetchCallback(result);
		}

		private void RequestEmailFailure(ApiError error)
		{
            result.setStatus(TWEET_COMOPOSE_STATUS.ERROR);
            result.setError(error);
            EmailFetchCallback(result);
		}

	}
}
