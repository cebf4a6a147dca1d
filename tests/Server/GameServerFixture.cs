// Server stand-in for tests: GameServerFixture.Start() runs stubs/GameServer on a free 127.0.0.1 port with its own temp store, sets GAME_SERVER_URL and returns it (the same server while it runs); Stop() takes it down, the URL kept (offline); the next Start() brings it back on that port and store; RunUntil(done) steps engine frames until done or 30 s of wall-clock time; the server stops with the test run.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using UnityEngine.StandIn;

// The server stops when the test run ends (a fixture outside any namespace covers the whole assembly).
[SetUpFixture]
public class GameServerRunEnd
{
    [OneTimeTearDown]
    public void StopServer() => Game.Tests.GameServerFixture.Stop();
}

namespace Game.Tests
{
    public static class GameServerFixture
    {
        /// <summary>
        /// Created once per test run, so every restart of the server gets the same store and keeps
        /// earlier tests' users.
        /// </summary>
        static readonly string store = Path.Combine(Directory.CreateTempSubdirectory("gameserver-tests-").FullName, "store.json");
        static Process server;
        static string url;

        public static string Start()
        {
            // While the server runs, every call returns the same URL and sets the variable again.
            if (server != null && !server.HasExited)
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
                return url;
            }
            // Disposes a server that has already exited before a new one is started.
            Stop();
            var dll = typeof(GameServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "GameServerDll").Value;
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The first start passes port 0 so the server picks a free port; later starts pass the
            // URL it reported, so it comes back on that port.
            foreach (var arg in new[] { Path.GetFullPath(dll), "--urls", (url ?? "http://127.0.0.1:0").TrimEnd('/'), "--data", store })
            {
                info.ArgumentList.Add(arg);
            }
            var ready = new TaskCompletionSource<string>();
            server = new Process { StartInfo = info, EnableRaisingEvents = true };
            server.OutputDataReceived += (sender, line) =>
            {
                var at = line.Data?.IndexOf("GAME_SERVER_URL=") ?? -1;
                if (at >= 0)
                {
                    ready.TrySetResult(line.Data.Substring(at + "GAME_SERVER_URL=".Length).TrimEnd(')'));
                }
            };
            server.ErrorDataReceived += (sender, line) => Console.Error.WriteLine(line.Data);
            // An early exit makes the wait below throw at once instead of waiting out the 60 s;
            // after the URL is set, TrySetException does nothing.
            server.Exited += (sender, args) => ready.TrySetException(new InvalidOperationException("GameServer exited before listening: " + dll));
            server.Start();
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            if (!ready.Task.Wait(TimeSpan.FromSeconds(60)))
            {
                Stop();
                throw new TimeoutException("GameServer did not start in 60 s: " + dll);
            }
            url = ready.Task.Result;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
            return url;
        }

        public static void Stop()
        {
            if (server == null)
            {
                return;
            }
            if (!server.HasExited)
            {
                // Kills the whole process tree, so no child process keeps the port.
                server.Kill(true);
                server.WaitForExit();
            }
            server.Dispose();
            server = null;
        }

        // A user as the server keeps it (what it received), from its store file.
        public static JsonNode StoredUser(string name)
            => JsonNode.Parse(File.ReadAllText(store))["users"].AsArray().First(u => (string)u["user_data"]["username"] == name);

        public static bool RunUntil(Func<bool> done, double seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // done() is checked before the timeout, so a condition already true returns true
                // even with zero seconds.
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                EngineLoop.Step();
                Thread.Sleep(1);
            }
            return true;
        }
    }
}
