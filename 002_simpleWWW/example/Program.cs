// The objects a scene would hold: an HttpApp (SimpleHttpApp) with a SimpleHttp child (and its HttpRequest);
// requests the URL from the command line and prints the reply as a string or as decoded JSON.
using System;
using simpleWWW;
using UnityEngine;

public class ReplyPrinter : MonoBehaviour
{
    public bool done;
    public void OnText(string text) { Console.WriteLine(text); done = true; }
    public void OnJson(object json) { Console.WriteLine(json == null ? "(not JSON)" : System.Text.Json.JsonSerializer.Serialize(json)); done = true; }
    public void OnFail(string name, string message) { Console.Error.WriteLine(name + ": " + message); done = true; }
}

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: Example URL [string|json]"); return 2; }
        bool json = args.Length > 1 && args[1] == "json";

        var app = new GameObject("HttpApp", typeof(SimpleHttpApp));
        var printer = app.AddComponent<ReplyPrinter>();
        var node = new GameObject("Fetch");
        node.transform.SetParent(app.transform);
        var http = node.AddComponent<SimpleHttp>();          // RequireComponent adds its HttpRequest
        http.uniqueName = "fetch";
        http.retType = json ? HttpConstans.eHttpReturnType.JSON : HttpConstans.eHttpReturnType.STRING;
        http.setSuccessDelegate(printer, json ? "OnJson" : "OnText");
        http.setFailDelegate(printer, "OnFail");
        node.GetComponent<HttpRequest>().mainUrl = args[0];

        SimpleHttpApp.getHttp("fetch").request();
        Engine.RunUntil(() => printer.done, 60f);
        return printer.done ? 0 : 1;
    }
}
