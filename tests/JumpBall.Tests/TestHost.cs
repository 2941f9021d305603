using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JumpBall.Tests
{
    /// <summary>
    /// A fresh game in this process, started as the start does (Start.Host.Boot): the game's and the
    /// stand-ins' statics (the engine core's own are reset by Engine.Reset) back to their first values, a new data folder (PlayerPrefs, persistentDataPath,
    /// the server stand-in's record) unless the last one is kept for a second run, the engine reset.
    /// </summary>
    public static class TestHost
    {
        public static string DataPath { get; private set; }

        public static void Boot(bool secondRun = false)
        {
            Stop();
            ResetStatics();
            if (!secondRun || DataPath == null)
                DataPath = Directory.CreateTempSubdirectory("jumpball-test-").FullName;
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
            Engine.Reset();
            Start.Host.Boot();
        }

        public static void Stop()
        {
            Start.Host.Stop();
        }

        /// <summary>Runs frames until cond holds, failing the test after maxSeconds of simulated time.</summary>
        public static void RunUntil(Func<bool> cond, float maxSeconds, string what)
        {
            Assert.True(Engine.RunUntil(cond, maxSeconds), "timed out waiting for " + what);
        }

        /// <summary>Runs one of the start's commands (call, type, wait, screen), as a player's tap.</summary>
        public static void Tap(string command) => Start.Program.Command(command);

        /// <summary>
        /// Static fields of the game, the start and the stand-ins (the engine core resets itself) back to their
        /// first values: every writable static field to its default, then the static initializer again.
        /// </summary>
        static void ResetStatics()
        {
            var assemblies = new[] { typeof(NetworkManager).Assembly, typeof(Start.Host).Assembly, typeof(PhotonNetwork).Assembly };
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                if (type.ContainsGenericParameters || type.Namespace == "UnityEngine" || type.Namespace == "UnityEngine.SceneManagement") continue;
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                type.TypeInitializer?.Invoke(null, null);
            }
        }
    }
}
