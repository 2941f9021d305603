namespace SocialPlugin {
	/// <summary>
	/// What every social action offers: load the stored session, run, check the session, and take
	/// the login outcome (its type is the platform's own result).
	/// </summary>
	public interface ISocialBase {
		void initToken();
		void execute();
		bool isSessionActive();
		bool isSessionActiveAndLogin();
		void onAuthCallback<T>(T result);
	}
}
