/*
 * Three plain holders carry Twitter outcomes back to callers: a login result with a session or an
 * error, an email result and a compose result. The email and compose results also carry a status.
 * Fields stay null or at their default until set, so the status tells a reader which field is
 * filled: SUCCESS comes with the email or tweet id, ERROR with the error.
 */
using TwitterKit.Unity;


namespace SocialPlugin.TwitterSDK
{
	/// <summary>
	/// After a successful login the session is set and the error stays null; after a failed login
	/// it is the other way round.
	/// </summary>
	public class TwitterAuthResult
	{
		private TwitterSession mSession;
		private ApiError mError;

		public TwitterAuthResult() {
		}

		public TwitterSession getSession() {
			return mSession;
		}
		
		public void setSession(TwitterSession session) {
			mSession = session;
		}
		
		public ApiError getError() {
			return mError;
		}
		
		public void setError(ApiError error) {
			this.mError = error;
		}
	}

    public class FetchEmailResult
    {
        private string mEmail;
        private ApiError mError;
        /// <summary>
        /// Holds the enum default until setStatus is called. FetchEmailAction sets it on both its
        /// success and its failure path before the callback runs.
        /// </summary>
        private TWEET_COMOPOSE_STATUS mStatus;
        public FetchEmailResult()
        {

        }

        public string getEmail()
        {
            return mEmail;
        }

        public void setEmail(string mail)
        {
            this.mEmail = mail;
        }

        public ApiError getError()
        {
            return mError;
        }

        public void setError(ApiError error)
        {
            this.mError = error;
        }

		public void setStatus(TWEET_COMOPOSE_STATUS status)
		{
			this.mStatus = status;
		}

		public TWEET_COMOPOSE_STATUS getStatus()
		{
			return this.mStatus;
		}
    }

	/// <summary>
	/// A cancelled compose sets only the status, leaving the tweet id and the error null.
	/// </summary>
	public class TwitterComposeResult
	{
		private string tweetId;
		private ApiError mError;
		private TWEET_COMOPOSE_STATUS mStatus;
		public TwitterComposeResult ()
		{
		}

		public string getTweetId() {
			return this.tweetId;
		}
		
		public void setTweetId(string tweetId) {
			this.tweetId = tweetId;
		}
		
		public ApiError getError() {
			return this.mError;
		}
		
		public void setError(ApiError error) {
			this.mError = error;
		}

		public void setStatus(TWEET_COMOPOSE_STATUS status)
		{
			this.mStatus = status;
		}

		public TWEET_COMOPOSE_STATUS getStatus()
		{
			return this.mStatus;
		}
	}
}
