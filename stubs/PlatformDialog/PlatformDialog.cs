// Stand-in for the PlatformDialog native alert plug-in: logs the message and answers OK at once.
using System;
using UnityEngine;

public static class PlatformDialog
{
    public enum Type { SubmitOnly }

    public static void Show(string message, Type type, Action onSubmit, Action onCancel)
    {
        Debug.Log("[PlatformDialog stand-in] " + type + ": " + message + " -> OK");
        if (onSubmit != null) onSubmit();
    }
}
