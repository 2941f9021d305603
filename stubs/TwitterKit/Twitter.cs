// Stand-in for Twitter Kit for Unity (TwitterKit.Unity): logs in as one stand-in account, answers its e-mail and "posts" composed tweets locally; nothing leaves this machine.
using System;
using System.Globalization;
using UnityEngine;

namespace TwitterKit.Unity
{
    public class TwitterSession
    {
        public long id { get; private set; }
        public string userName { get; private set; }
        internal TwitterSession(long id, string userName) { this.id = id; this.userName = userName; }
    }

    public class ApiError
    {
        public int code { get; private set; }
        public string message { get; private set; }
        internal ApiError(int code, string message) { this.code = code; this.message = message; }
    }

    public static class Twitter
    {
        const long StandInUserId = 900000000000001;
        const string StandInUserName = "standin_player";
        const string StandInEmail = "standin.player@example.com";

        static bool initialized;
        static long tweetCounter = DateTime.UtcNow.Ticks / 10000;

        public static TwitterSession Session { get; private set; }

        public static void Init()
        {
            initialized = true;
            Debug.Log("[Twitter stand-in] Init");
        }

        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            if (!initialized)
            {
                if (failureCallback != null) failureCallback(new ApiError(-1, "Twitter Kit is not initialized"));
                return;
            }
            // Signs in at once as the fixed account and calls back synchronously; Twitter Kit
            // shows an interactive login and answers asynchronously.
            Session = new TwitterSession(StandInUserId, StandInUserName);
            Debug.Log("[Twitter stand-in] logged in as @" + StandInUserName);
            if (successCallback != null) successCallback(Session);
        }

        public static void RequestEmail(TwitterSession session, Action<string> successCallback, Action<ApiError> failureCallback)
        {
            if (session == null || session != Session)
            {
                if (failureCallback != null) failureCallback(new ApiError(89, "Invalid or expired token."));
                return;
            }
            if (successCallback != null) successCallback(StandInEmail);
        }

        public static void Compose(TwitterSession session, string imageUri, string text, string[] hashtags, Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            if (session == null || session != Session)
            {
                if (failureCallback != null) failureCallback(new ApiError(89, "Invalid or expired token."));
                return;
            }
            // The id comes from a local counter seeded from the clock, and cancelCallback is never
            // called; Twitter Kit shows a composer the user can cancel.
            string tweetId = (++tweetCounter).ToString(CultureInfo.InvariantCulture);
            Debug.Log("[Twitter stand-in] tweet " + tweetId + ": \"" + text + "\" " + string.Join(" ", hashtags ?? new string[0]) + " image " + imageUri);
            if (successCallback != null) successCallback(tweetId);
        }
    }
}
