using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Riptide;
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene for a test, in a lobby folder of its own, and unloads it after.
/// </summary>
public abstract class GameTest : System.IDisposable
{
    protected DemoScene Scene;
    protected readonly ushort Port = FreePort();

    protected GameTest()
    {
        // Drops the Steam callbacks of earlier scenes, which nothing references any more.
        System.GC.Collect();
        System.Environment.SetEnvironmentVariable("STEAM_STUB_LOBBIES", NewFolder());
        System.Environment.SetEnvironmentVariable("STEAM_STUB_PERSONA", "Tester");
        Scene = DemoScene.Build(Port);
    }

    public void Dispose()
    {
        Scene = null;
        EngineHost.Unload();
        System.GC.Collect();
    }

    protected static string NewFolder() => Path.Combine(Path.GetTempPath(), "lobbies-" + System.Guid.NewGuid().ToString("N"));

    public static ushort FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected static Client Client => NetworkManager.Singleton.Client;
    protected static ServerPlayer HostPlayer => ServerPlayer.List[Client.Id];
    protected static T Get<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    /// <summary>Starts hosting and waits until the host's own player exists and has its snapshot.</summary>
    protected void Host()
    {
        Scene.Network.StartHost();
        RunUntil(() => ClientPlayer.list.ContainsKey(Client.Id));
        Run(0.5f);
    }

    /// <summary>A second player, connected to the host; its messages are never read, so only the host's client runs the handlers.</summary>
    protected Client SecondPlayer(string name)
    {
        var client = new Client();
        client.Connect($"127.0.0.1:{Port}");
        RunUntil(() =>
        {
            client.Update();
            return client.IsConnected;
        });
        client.Send(Message.Create(MessageSendMode.Reliable, ClientToServerId.PlayerName).AddString(name));
        return client;
    }

    protected static void Frame()
    {
        EngineHost.Step(0.05f);
        Thread.Sleep(2);
    }

    protected static void Run(float seconds)
    {
        for (int i = 0; i < System.Math.Ceiling(seconds / 0.05f - 0.001f); i++) Frame();
    }

    protected static void RunUntil(System.Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) Frame();
        Assert.True(condition());
    }

    protected static GameObject Find(string name) => EngineHost.Objects.FirstOrDefault(o => o.name == name);

    protected static GameObject[] Named(string prefix, string suffix = "") =>
        EngineHost.Objects.Where(o => o.name.StartsWith(prefix) && o.name.EndsWith(suffix)).ToArray();

    protected void QuietSpawners()
    {
        foreach (var spawner in Scene.InteractableSpawners.Append(Scene.CoinSpawner)) spawner.enabled = false;
    }
}

/// <summary>The client's view of PlayerCoinPublicUpdate, which the game itself does not show.</summary>
public static class CoinUpdates
{
    public static readonly List<(ushort id, string name, int coins)> Received = new();

    [MessageHandler((ushort)ObjServerToClientId.PlayerCoinPublicUpdate)]
    private static void OnUpdate(Message message) => Received.Add((message.GetUShort(), message.GetString(), message.GetInt()));
}
