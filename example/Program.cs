// The start: does Unity's part for the game's scripts. It builds the scene in code, then runs the
// frames in real time. Usage: Example host|join [seconds] [port]
// Each line on standard input names a KeyCode pressed for one frame; "list" prints the live objects
// (the Hierarchy window), "quit" ends early.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using UnityEngine.UI;

string mode = args.Length > 0 ? args[0] : "host";
float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 60f;
ushort port = args.Length > 2 ? ushort.Parse(args[2]) : (ushort)7777;
if (mode != "host" && mode != "join")
{
    Console.WriteLine("usage: Example host|join [seconds] [port]");
    return 1;
}

var scene = DemoScene.Build(port);
if (mode == "host") scene.Network.StartHost();

var lines = new ConcurrentQueue<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
double last = 0;
bool joining = mode == "join", quit = false;
while (!quit && clock.Elapsed.TotalSeconds < seconds)
{
    while (lines.TryDequeue(out var line))
    {
        if (line == "quit") quit = true;
        else if (line == "list") PrintObjects();
        else if (Enum.TryParse(line, true, out KeyCode key)) EngineHost.Press(key);
        else if (line.Length > 0) Console.WriteLine($"[Example] Unknown input '{line}'");
    }

    // A joining player clicks the first row that the lobby list shows.
    var row = scene.LobbyList.contentRoot.Cast<Transform>().FirstOrDefault();
    if (joining && row != null)
    {
        var texts = row.GetComponentsInChildren<Text>();
        Console.WriteLine($"[Example] Joining lobby '{texts[0].text}' ({texts[1].text})");
        row.GetComponentsInChildren<Button>()[0].onClick.Invoke();
        joining = false;
    }

    double now = clock.Elapsed.TotalSeconds;
    EngineHost.Step((float)(now - last));
    last = now;
    Thread.Sleep(33);
}
PrintObjects();
EngineHost.Unload();
return 0;

static void PrintObjects()
{
    Console.WriteLine("[Hierarchy]");
    foreach (var go in EngineHost.Objects.Where(o => o.activeInHierarchy))
    {
        var text = go.GetComponent<Text>();
        Console.WriteLine($"  {go.name} {go.transform.position}{(text != null ? $" \"{text.text}\"" : "")}");
    }
}
