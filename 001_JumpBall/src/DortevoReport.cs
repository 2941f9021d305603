/*
 * A static bridge from game code to Java analytics and login plugins on Android, whose handles are
 * created lazily through AndroidJavaObject and AndroidJavaClass. Send serializes an event
 * dictionary to JSON with LitJson and passes the event name and that string to a static plugin
 * method. The Facebook and Twitter login methods pass the player's account data to a Java login
 * object through CallStatic.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
public class DortevoReport {
    static AndroidJavaObject _holaAnalysis =null;
    public static void SetFacebookInfo(string facebookOpenId, string eMail)
    {

    }

    public static void Send(string eventName,Dictionary<string,object> eventDictionary){
        // The plugin receives the whole event as a single JSON string rather than as a Java map.
        string value = JsonMapper.ToJson(eventDictionary);

        JumpBallHolaAnalysis.CallStatic("logKeyMap", eventName, value);
    }

    public static void LogPaymentWithPlayerId(string playerId, string gameAccountServer, string receiptDataString)
    {

    }

    public static void GuestLogin(string playerId)
    {

    }

    public static void FacebookLogin(string playerId, string openId, string openToken)
    {
        HolaLogin.CallStatic("facebookLogin", playerId, openId, openToken);
    }

    /// <summary>
    /// twitterId is passed to Java as a long, alongside the three strings.
    /// </summary>
    public static void TwitterLogin(string playerId, long twitterId, string twitterUserName,
                                       string twitterAuthToken)
    {
        HolaLogin.CallStatic("twitterLogin", playerId, twitterId, twitterUserName, twitterAuthToken);
    }

    /// <summary>
    /// Builds a java.util.HashMap by calling its put method through raw JNI, once per entry. Every
    /// value is cast to string, so a non-string value throws InvalidCastException. Each key and
    /// value is wrapped in a java.lang.String that is disposed right after its put.
    /// </summary>
    static AndroidJavaObject DictionaryToAndroidMap(Dictionary<string, object> attributes)
    {
        AndroidJavaObject map = new AndroidJavaObject("java.util.HashMap");

        System.IntPtr method_Put = AndroidJNIHelper.GetMethodID(map.GetRawClass(),
                                                                "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
        object[] args = new object[2];

        foreach (string key in attributes.Keys)
        {
            string value = (string)attributes[key];
            Debug.LogErrorFormat("key={0},value={1}", key, value);

            using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", key))
            {
                using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", value))
                {
                    args[0] = k;
                    args[1] = v;

                    AndroidJNI.CallObjectMethod(map.GetRawObject(), method_Put, AndroidJNIHelper.CreateJNIArgArray(args));
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Each plugin handle is created on first access and then reused for later calls.
    /// </summary>
    static AndroidJavaObject HolaAnalysis
    {
        get
        {
            if (_holaAnalysis == null)
            {
                _holaAnalysis = new AndroidJavaObject("com.hola.sdk.HolaAnalysis");
            }

            return _holaAnalysis;
        }
    }

    static AndroidJavaObject _holaLogin =null ;

    static AndroidJavaObject HolaLogin
    {
        get
        {
            if (_holaLogin == null)
            {
                _holaLogin = new AndroidJavaObject("com.hola.account.HolaLogin");
            }
            return _holaLogin;
        }
    }

    static AndroidJavaClass _jumpBallHolaAnalysis;
    static AndroidJavaClass JumpBallHolaAnalysis
    {
        get
        {
            if (_jumpBallHolaAnalysis == null)
            {
                _jumpBallHolaAnalysis = new AndroidJavaClass("plugin.jumpball.talrevex.com.jumpballplugin.JumpBallHolaAnalysis");
            }
            return _jumpBallHolaAnalysis;
        }
    }
}
