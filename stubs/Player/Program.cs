// Stand-in for the Unity player: loads a scene, runs frames, and takes typed commands from standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

static class Program
{
    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        var scene = args.Length > 0 ? args[0] : "Login";
        SceneManager.LoadScene(scene);
        EngineLoop.Step();
        Console.WriteLine($"[player] scene {SceneManager.GetActiveScene().name} loaded; commands: click, type, choose, drag, hold, wait, show, quit");
        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { if (!Run(line)) break; }
            catch (Exception ex) { Console.WriteLine($"[player] error: {ex.GetType().Name}: {ex.Message}"); }
        }
        EngineLoop.Quit();
        Console.WriteLine("[player] quit");
        return 0;
    }

    static bool Run(string line)
    {
        var verb = line.Split(' ', 2)[0].ToLowerInvariant();
        var rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
        switch (verb)
        {
            case "quit": return false;
            case "wait": Wait(Float(rest)); break;
            case "hold":
                var h = Tokens(rest);
                if (h.Count != 2 || !Enum.TryParse(h[0], true, out KeyCode key)) throw new ArgumentException("usage: hold KEY SECONDS (KEY a KeyCode name: Space, LeftArrow, A, Mouse0 ...)");
                Input.SetKey(key, true);
                Wait(Float(h[1]));
                Input.SetKey(key, false);
                EngineLoop.Step();
                break;
            case "show":
                var roots = rest.Length == 0 ? Object.FindObjectsOfType<Transform>().Where(x => x.parent == null).Select(x => x.gameObject) : new[] { Target(rest) };
                int shown = 0;
                foreach (var r in roots) shown += Show(r, 0);
                if (shown == 0) Console.WriteLine("(nothing active)");
                break;
            case "click": case "type": case "choose": case "drag":
                if (rest.Length == 0) throw new ArgumentException($"usage: {verb} NAME ...");
                var (name, more) = verb == "click" ? (rest, "") : SplitFirst(rest);
                var target = Target(name);
                var arguments = verb == "type" ? new[] { more.Trim('"') } : Tokens(more).ToArray();
                if (!PlayerHooks.Commands.TryGetValue(verb, out var handler)) throw new InvalidOperationException($"'{verb}' is not available (no UI stand-in registered)");
                var reply = handler(target, arguments);
                if (!string.IsNullOrEmpty(reply)) Console.WriteLine("[player] " + reply);
                EngineLoop.Step();
                break;
            default: throw new ArgumentException($"unknown command '{verb}'");
        }
        return !EngineLoop.QuitRequested;
    }

    // Runs frames for the given game seconds, keeping game time near wall-clock time.
    static void Wait(float seconds)
    {
        var clock = Stopwatch.StartNew();
        int frames = Math.Max(1, (int)Math.Round(seconds / EngineLoop.FrameStep));
        for (int i = 1; i <= frames && !EngineLoop.QuitRequested; i++)
        {
            EngineLoop.Step();
            var ahead = TimeSpan.FromSeconds(i * EngineLoop.FrameStep) - clock.Elapsed;
            if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
        }
    }

    static GameObject Target(string name)
    {
        name = name.Trim().Trim('"');
        var numbered = System.Text.RegularExpressions.Regex.Match(name, @"^(.+?)#(\d+)(?:/(.+))?$");
        if (numbered.Success)
        {
            // NAME#N[/CHILD/PATH]: the Nth active object of that name or path, in the order `show` lists them
            var first = numbered.Groups[1].Value;
            var matches = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(t => Tree(t.gameObject))
                .Where(g => g.name == first || Path(g).EndsWith("/" + first)).ToList();
            int nth = int.Parse(numbered.Groups[2].Value);
            if (nth < 1 || nth > matches.Count) throw new ArgumentException($"no active object '{name}' ({matches.Count} named {first})");
            var found = numbered.Groups[3].Success ? matches[nth - 1].transform.Find(numbered.Groups[3].Value) : matches[nth - 1].transform;
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : throw new ArgumentException($"no active object '{name}'");
        }
        var go = GameObject.Find(name)
            ?? Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name || Path(g).EndsWith("/" + name));
        return go ?? throw new ArgumentException($"no active object '{name}'");
    }

    static IEnumerable<GameObject> Tree(GameObject g)
        => g.activeInHierarchy ? new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(c => Tree(c.gameObject))) : Enumerable.Empty<GameObject>();

    static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

    static int Show(GameObject g, int depth)
    {
        if (!g.activeInHierarchy) return 0;
        if (PlayerHooks.Hidden(g)) { Console.WriteLine(new string(' ', depth * 2) + g.name + "  (hidden)"); return 1; }
        var extra = PlayerHooks.Describers.Select(d => d(g)).Where(s => !string.IsNullOrEmpty(s));
        Console.WriteLine(new string(' ', depth * 2) + g.name + string.Concat(extra.Select(s => "  " + s)));
        int n = 1;
        foreach (Transform c in g.transform) n += Show(c.gameObject, depth + 1);
        return n;
    }

    static float Float(string s) => float.Parse(s.Trim(), CultureInfo.InvariantCulture);

    static (string first, string rest) SplitFirst(string s)
    {
        var first = Tokens(s)[0];
        int end = s.StartsWith("\"") ? s.IndexOf('"', 1) + 1 : first.Length;
        return (first, end <= 0 || end >= s.Length ? "" : s.Substring(end).Trim());
    }

    // Words, or "quoted phrases".
    static List<string> Tokens(string s)
    {
        var list = new List<string>();
        for (int i = 0; i < s.Length;)
        {
            if (s[i] == ' ') { i++; continue; }
            int end;
            if (s[i] == '"') { end = s.IndexOf('"', i + 1); if (end < 0) end = s.Length; list.Add(s.Substring(i + 1, end - i - 1)); i = end + 1; }
            else { end = s.IndexOf(' ', i); if (end < 0) end = s.Length; list.Add(s.Substring(i, end - i)); i = end; }
        }
        return list;
    }
}
