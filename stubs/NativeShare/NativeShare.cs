// Stand-in for the NativeShare plug-in (old static API): there is no share sheet here, so it logs what would be shared.
using System.IO;
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
    {
        string file = string.IsNullOrEmpty(filePath) ? "none" : filePath + (File.Exists(filePath) ? "" : " (missing)");
        Debug.Log("[NativeShare stand-in] share body=\"" + body + "\" file=" + file + " url=" + url + " subject=\"" + subject + "\" mime=" + mimeType + (chooser ? " chooser=\"" + chooserText + "\"" : ""));
    }
}
