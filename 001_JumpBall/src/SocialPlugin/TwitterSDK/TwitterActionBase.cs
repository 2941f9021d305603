/*
 * Provides the login flow shared by Twitter actions. onAuth calls LogIn only when there is no
 * session and otherwise reuses the current one. Either way, the session or the error is wrapped in
 * a TwitterAuthResult and passed to onAuthCallback, which subclasses override. Session state is
 * read from the static Twitter.Session, so every action sees the same login.
 */
using UnityEngine;
using TwitterKit.Unity;

namespace SocialPlugin.TwitterSDK
{
	public abstract class TwitterActionBase : MonoBehaviour, ISocialBase
	{
		protected TwitterActionBase ()
		{
			
		}
		
		public void initToken ()
		{
		}
		
		public void onAuth ()
		{
			if (!isSessionActive()) {
				Twitter.LogIn(this.LoginComplete, this.LoginFailure);
			} else {
                LoginComplete(Twitter.Session);
			}
		}
		
		public virtual void onAuthCallback<TwitterAuthResult> (TwitterAuthResult result)
		{

		}
		
		public virtual void execute ()
		{

		}

		private void LoginComplete(TwitterSession session) {
			TwitterAuthResult result = new TwitterAuthResult ();
			result.setSession (session);
            onAuthCallback(result);
		}

		private void LoginFailure(ApiError error) {
			TwitterAuthResult result = new TwitterAuthResult ();
			result.setError (error);
            onAuthCallback(result);
		}
		
		/// <summary>
		/// A session counts as active whenever Twitter.Session is not null.
		/// </summary>
		public bool isSessionActive ()
		{
			TwitterSession session = Twitter.Session;
			return !(session == null);
		}
		
		/// <summary>
		/// Always returns the same value as isSessionActive.
		/// </summary>
		public bool isSessionActiveAndLogin ()
		{
			bool result = false;
			if (isSessionActive ()) {
				result = true;
			} else {
				result = false;
			}
			return result;
		}
	}
}
