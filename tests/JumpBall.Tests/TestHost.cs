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

        /// <param name="beforeHost">Runs after the statics' reset, before the host starts (e.g. a server switch the first frame's requests must see).</param>
        public static void Boot(bool secondRun = false, Action beforeHost = null)
        {
            Stop();
            if (PhotonNetwork.room != null) PhotonNetwork.LeaveRoom();   // drops its queued RPCs (static readonly lists)
            ResetStatics();
            if (!secondRun || DataPath == null)
                DataPath = Directory.CreateTempSubdirectory("jumpball-test-").FullName;
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
            Engine.Reset();
            beforeHost?.Invoke();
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
                if (type.TypeInitializer != null) RerunTypeInitializer(type);
            }
        }

        /// <summary>
        /// The static initializer run again (TypeInitializer.Invoke does nothing on .NET 10), through a method that
        /// calls it; static readonly fields keep the values they had, as the JIT may have taken them as constants.
        /// </summary>
        static void RerunTypeInitializer(Type type)
        {
            var keep = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.IsInitOnly).ToArray();
            var method = new System.Reflection.Emit.DynamicMethod("cctor", null, Type.EmptyTypes, type.Module, true);
            var il = method.GetILGenerator();
            var saved = keep.Select(f => { var l = il.DeclareLocal(f.FieldType); il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, f); il.Emit(System.Reflection.Emit.OpCodes.Stloc, l); return l; }).ToArray();
            il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
            for (int i = 0; i < keep.Length; i++) { il.Emit(System.Reflection.Emit.OpCodes.Ldloc, saved[i]); il.Emit(System.Reflection.Emit.OpCodes.Stsfld, keep[i]); }
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            method.Invoke(null, null);
        }
    }

    /// <summary>
    /// A test of the game: the game's output captured in `log` (synchronized, since the server stand-in prints
    /// from its own threads), and the game stopped after the test.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly TextWriter console = Console.Out, writer;
        protected readonly StringWriter log = new StringWriter();

        /// <summary>The output so far, read under the writer's lock.</summary>
        protected string Log { get { lock (writer) return log.ToString(); } }

        protected GameTest() { Console.SetOut(writer = TextWriter.Synchronized(log)); }

        public virtual void Dispose()
        {
            Console.SetOut(console);
            TestHost.Stop();
        }
    }
}
