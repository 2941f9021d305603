// The start: what the host program (the engine) does for the game. It starts the game-server stand-in,
// registers the scenes and prefabs, loads the first scene and runs frames, taking a player's taps from
// standard input, one a line:
//   call Type.Method [args]   the public method on the active component of that type, as its button would
//                             (Type[member=value].Method: the one whose public field or property has that value;
//                             a static method needs no live component; "quoted args" keep their spaces)
//   type ObjectName text      types into the InputField (or Text) on that object
//   tap Path                  presses the Button on that active object (Root/Child/... or a name), for buttons wired in code
//   wait seconds              runs frames for that much simulated time
//   screen                    prints each active Text's object name and text (and each visible TextMesh's)
//   quit
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Boot();
            string line;
            while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
            {
                try { if (!Command(line.Trim())) break; }
                catch (Exception e) { Console.WriteLine("start: " + line + ": " + (e.InnerException ?? e).Message); }
            }
            Host.Stop();
            return 0;
        }

        /// <summary>Runs one command; false on quit.</summary>
        public static bool Command(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return true;
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "quit": return false;
                case "wait": Engine.RunFor(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
                case "screen":
                    foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.gameObject.activeInHierarchy))
                        Console.WriteLine("screen: " + t.gameObject.name + ": " + t.text);
                    foreach (var m in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(m => m.gameObject.activeInHierarchy && m.color.a > 0))
                        Console.WriteLine("screen: " + m.gameObject.name + ": " + m.text);
                    break;
                case "type":
                    var go = GameObject.Find(parts[1]) ?? throw new Exception("no object " + parts[1]);
                    var text = parts.Length > 2 ? parts[2] : "";
                    var input = go.GetComponent<InputField>();
                    if (input != null) input.text = text; else go.GetComponent<Text>().text = text;
                    Engine.RunFrame();
                    break;
                case "tap":
                    var button = (GameObject.Find(parts[1]) ?? throw new Exception("no object " + parts[1])).GetComponent<Button>()
                        ?? throw new Exception(parts[1] + " has no Button");
                    if (!button.interactable) throw new Exception(parts[1] + " is not interactable");
                    button.onClick.Invoke();
                    Engine.RunFrame();
                    break;
                case "call":
                    Call(parts[1], Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).Skip(2).ToArray());
                    Engine.RunFrame();
                    break;
                default: Console.WriteLine("start: unknown command " + parts[0]); break;
            }
            return true;
        }

        /// <summary>Calls Type.Method on the active component of that type, converting the arguments.</summary>
        public static object Call(string target, params string[] args)
        {
            // Type[member=value].Method: the active component whose public field or property has that value.
            string[] filter = null;
            int open = target.IndexOf('['), close = target.IndexOf(']');
            if (open > 0 && close > open) { filter = target.Substring(open + 1, close - open - 1).Split('=', 2); target = target.Remove(open, close - open + 1); }
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new Exception("no type " + typeName);
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                ?? throw new Exception("no method " + target + " taking " + args.Length + " arguments");
            var component = method.IsStatic ? null : (filter == null ? UnityEngine.Object.FindObjectOfType(type) : UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault(c =>
                    System.Convert.ToString((object)type.GetField(filter[0])?.GetValue(c) ?? type.GetProperty(filter[0])?.GetValue(c), CultureInfo.InvariantCulture) == filter[1]))
                ?? throw new Exception("no active " + typeName + (filter == null ? "" : " with " + string.Join("=", filter)));
            var ps = method.GetParameters();
            var values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            return method.Invoke(method.IsStatic ? null : component, values);
        }

        static object Convert(string s, Type t)
        {
            if (t.IsEnum) return Enum.Parse(t, s, true);
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }
}
