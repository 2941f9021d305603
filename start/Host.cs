using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>The host's start and stop: the game-server stand-in, the scene and prefab builders, the first scene.</summary>
    public static class Host
    {
        public static string ServerUrl { get; private set; }

        public static void Boot()
        {
            ServerUrl = GameServer.StandInServer.Start();
            Scenes.RegisterAll();
            SceneManager.LoadScene(Scenes.First);
            Engine.RunFrame();
        }

        public static void Stop()
        {
            GameServer.StandInServer.Stop();
        }
    }
}
