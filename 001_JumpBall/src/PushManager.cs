using UnityEngine;

/// <summary>
/// Push notifications do not exist on this platform: asking for the permission is logged and
/// denied, and nothing is registered.
/// </summary>
public static class PushManager
{
	public static void RequestPushPermission()
	{
		Debug.Log("PushManager: push notifications are not available here; permission denied.");
	}
}
