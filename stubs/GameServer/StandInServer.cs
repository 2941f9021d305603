// Stand-in for the game's servers (REST backend, remote config, files): a plain HttpListener on 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;

namespace GameServer
{
    public static class StandInServer
    {
        static HttpListener s_Listener;

        /// <summary>Starts on a free port of 127.0.0.1, points GAME_SERVER_URL at it, and returns its base URL.</summary>
        public static string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            s_Listener = new HttpListener();
            s_Listener.Prefixes.Add(url);
            s_Listener.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", url.TrimEnd('/'));
            return url;
        }

        public static void Stop()
        {
            if (s_Listener != null) s_Listener.Close();
            s_Listener = null;
        }
    }
}
