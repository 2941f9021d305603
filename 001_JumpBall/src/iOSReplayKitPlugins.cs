/*
 * Binds four native broadcast and recording functions through "__Internal", which on iOS resolves
 * to code linked into the app itself. The public Unity-prefixed wrappers have empty bodies and
 * make no native call.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using UnityEngine.UI;
using LitJson;

public static class iOSReplayKitPlugins
{
	[DllImport ("__Internal", EntryPoint="startBroadcast")]
    private static extern void startBroadcast ();

	[DllImport ("__Internal", EntryPoint="stopBroadcast")]
    private static extern void stopBroadcast ();

	[DllImport ("__Internal", EntryPoint="startRecord")]
    private static extern void startRecord ();

	[DllImport ("__Internal", EntryPoint="stopRecord")]
    private static extern void stopRecord ();

    public static void UnityStartBroadcast ()
    {
        
    }

    public static void UnityStopBroadcast ()
    {
        
    }

    public static void UnityStartRecord ()
    {
        
    }

    public static void UnityStopRecord ()
    {
        
    }
}
