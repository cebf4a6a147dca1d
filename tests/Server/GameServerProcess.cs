using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Game.Tests.Server
{
    // The server stand-in (stubs/GameServer, built with the solution) started once for the test run on a free loopback
    // port with an empty store in a temporary folder, stopped when the run ends. Url ends with "/" (GAME_SERVER_URL).
    public static class GameServerProcess
    {
        static Process process;
        static string url;

        public static string Url
        {
            get
            {
                lock (typeof(GameServerProcess))
                {
                    return url ??= Start();
                }
            }
        }

        // A loopback URL where nothing listens: the game sees no connection.
        public static string DeadUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        static string Start()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Game.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new FileNotFoundException("Game.sln");
            var dll = Directory.GetFiles(Path.Combine(root, "stubs", "GameServer", "bin"), "GameServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            var store = Path.Combine(Directory.CreateTempSubdirectory("gameserver-tests-").FullName, "store.json");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { dll, "--urls", "http://127.0.0.1:0", "--data", store })
                info.ArgumentList.Add(arg);
            process = Process.Start(info);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch (InvalidOperationException) { } };
            for (string line; (line = process.StandardOutput.ReadLine()) != null;)
            {
                int at = line.IndexOf("GAME_SERVER_URL=", StringComparison.Ordinal);
                if (at >= 0)
                {
                    _ = process.StandardOutput.ReadToEndAsync();
                    return line.Substring(at + "GAME_SERVER_URL=".Length).TrimEnd(')', ' ');
                }
            }
            throw new InvalidOperationException("the game server stand-in did not start");
        }
    }
}
