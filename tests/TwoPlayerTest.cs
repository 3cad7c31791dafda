/*
 * Runs the demo assembly twice as separate dotnet processes, a host and a joiner that share one
 * lobby folder through an environment variable, and drives both over standard input. Each Player
 * gathers stdout lines asynchronously into a buffer guarded by a lock; WaitFor polls that buffer
 * from an offset, and List sends "list" and returns only the lines printed after it. Until repeats
 * List until a condition on those lines holds or 20 seconds pass. The test process reads the same
 * folder through the Steam API to check the lobby member count.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Steamworks;
using Xunit;

/// <summary>The README's host and join commands, in two processes, as two players run them.</summary>
public class TwoPlayerTest
{
    private sealed class Player : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new();

        public Player(string mode, string persona, string lobbies, ushort port)
        {
            // Arguments are the assembly path, the mode, 120 and the port; the joiner is given
            // port 0.
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(DemoScene).Assembly.Location}\" {mode} 120 {port}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Both children get the shared lobby folder and each gets its own persona.
            start.Environment["STEAM_STUB_LOBBIES"] = lobbies;
            start.Environment["STEAM_STUB_PERSONA"] = persona;
            _process = Process.Start(start);
            // Output lines arrive on another thread, so appends and reads both lock the builder.
            _process.OutputDataReceived += (_, e) =>
            {
                lock (_output) _output.AppendLine(e.Data);
            };
            _process.BeginOutputReadLine();
        }

        private string Output(int from)
        {
            // Returns only the text appended after offset from, so earlier output cannot satisfy a
            // later wait.
            lock (_output) return _output.ToString(from, _output.Length - from);
        }

        public void WaitFor(string text, int from = 0)
        {
            // Polls every 100 ms for up to 20 s, then asserts, so a timeout fails the test.
            var clock = Stopwatch.StartNew();
            while (!Output(from).Contains(text) && clock.Elapsed.TotalSeconds < 20) Thread.Sleep(100);
            Assert.Contains(text, Output(from));
        }

        public void Send(string line) => _process.StandardInput.WriteLine(line);

        /// <summary>The live objects, as the start lists them.</summary>
        public string[] List()
        {
            // The offset is taken before sending, so only the reply to this list is read.
            int from;
            lock (_output) from = _output.Length;
            Send("list");
            WaitFor("[Hierarchy]", from);
            // The pause lets the rest of the listing arrive after its header line.
            Thread.Sleep(300);
            return Output(from).Split('\n').Select(l => l.Trim()).ToArray();
        }

        public void Quit()
        {
            Send("quit");
            // The process has 20 s to exit on its own after quit.
            Assert.True(_process.WaitForExit(20000));
        }

        public void Dispose()
        {
            // Kills a child that is still running, as after a failed assertion, before releasing
            // it.
            if (!_process.HasExited) _process.Kill();
            _process.Dispose();
        }
    }

    private static string[] Until(Player player, Func<string[], bool> condition)
    {
        var clock = Stopwatch.StartNew();
        var list = player.List();
        while (!condition(list) && clock.Elapsed.TotalSeconds < 20) list = player.List();
        // The last listing is the assertion message, so a failure shows what was seen.
        Assert.True(condition(list), string.Join("\n", list));
        return list;
    }

    private static string LobbyMembers()
    {
        // Refreshes the list in this process and reads the member count of the first lobby, here
        // the host's.
        SteamMatchmaking.RequestLobbyList();
        return SteamMatchmaking.GetLobbyData(SteamMatchmaking.GetLobbyByIndex(0), "cur");
    }

    [Fact]
    public void ASecondPlayerJoinsFromTheLobbyListInASecondProcess()
    {
        // The test process uses the same folder as the children so that its own Steam calls see
        // their lobby.
        string lobbies = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lobbies-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("STEAM_STUB_LOBBIES", lobbies);
        using var host = new Player("host", "Hannah", lobbies, GameTest.FreePort());
        host.WaitFor("Hosting lobby");
        using var joiner = new Player("join", "Jonas", lobbies, 0);
        // The joiner must find the host's lobby by persona with 1 of 4 members before it joins.
        joiner.WaitFor("Joining lobby 'Hannah' (1/4)");
        joiner.WaitFor("Joined the game");

        // Waits until the joiner sees the crate, net id 1 with prefab 4, at 2.5 ahead, and the
        // player label reads 2/4.
        var seen = Until(joiner, l => l.Contains("[CLI] NetObj 1 (id 4) (0.00, 0.00, 2.50)") && l.Contains("Players (0.00, 0.00, 0.00) \"2/4\""));
        Assert.Contains("Label (0.00, 2.20, 0.00) \"Hannah\"", seen);
        Assert.Contains("Label (0.00, 2.20, 0.00) \"Jonas\"", seen);
        // Exactly one camera line is listed on the joiner.
        Assert.Single(seen, l => l.StartsWith("Camera "));
        Assert.Contains("[CLI] Player 1 (Hannah) (0.00, 0.00, 0.00)", seen);
        var objects = seen.Where(l => l.StartsWith("[CLI] NetObj")).ToArray();
        // No net object line appears twice on the joiner.
        Assert.Equal(objects.Length, objects.Distinct().Count());
        Until(host, l => l.Contains("[SRV] Player 2 (Jonas) (0.00, 0.00, 0.00)") && l.Contains("[CLI] Player 2 (Jonas) (0.00, 0.00, 0.00)"));
        Assert.Equal("2", LobbyMembers());

        // The host picks up the crate in front of it and places the block: the joiner sees both.
        host.Send("E");
        // E picks up the crate; the second of waiting lets placement begin before Mouse0 places
        // the block.
        Thread.Sleep(1000);
        host.Send("Mouse0");
        // The joiner must lose the crate and gain a block with prefab id 10.
        Until(joiner, l => !l.Any(o => o.StartsWith("[CLI] NetObj 1 (id 4)")) && l.Any(o => o.StartsWith("[CLI] NetObj") && o.Contains("(id 10)")));

        joiner.Quit();
        // After the joiner quits, its player must vanish on the host and the lobby count must fall
        // back to 1 within 10 s.
        Until(host, l => !l.Any(o => o.Contains("Player 2")));
        var clock = Stopwatch.StartNew();
        while (LobbyMembers() != "1" && clock.Elapsed.TotalSeconds < 10) Thread.Sleep(200);
        Assert.Equal("1", LobbyMembers());
        host.Quit();
    }
}
