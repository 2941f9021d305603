namespace SocialPlugin.TwitterSDK
{
	/// <summary>
	/// Outcome of a tweet compose, also reused for the e-mail request.
	/// </summary>
	public enum TWEET_COMOPOSE_STATUS
	{
		SUCCESS,
		ERROR,
		CANCELLED,
	}
}
