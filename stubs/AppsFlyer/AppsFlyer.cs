// Stand-in for the AppsFlyer Unity SDK: no attribution service here; it logs what it is given and keeps the tracked events for tests.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    /// <summary>Every trackRichEvent call of this process, in order (for tests).</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void setAppID(string appID) { Debug.Log("[AppsFlyer stand-in] setAppID " + appID); }

    public static void init(string devKey) { Debug.Log("[AppsFlyer stand-in] init " + devKey); }

    public static void loadConversionData(string callbackObject) { Debug.Log("[AppsFlyer stand-in] loadConversionData " + callbackObject + " (no conversion data here)"); }

    public static void setIsSandbox(bool isSandbox) { Debug.Log("[AppsFlyer stand-in] setIsSandbox " + isSandbox); }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = eventValues != null ? new Dictionary<string, string>(eventValues) : new Dictionary<string, string>();
        lock (TrackedEvents) TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, values));
        var parts = new List<string>();
        foreach (var kv in values) parts.Add(kv.Key + "=" + kv.Value);
        Debug.Log("[AppsFlyer stand-in] trackRichEvent " + eventName + " {" + string.Join(", ", parts) + "}");
    }
}
