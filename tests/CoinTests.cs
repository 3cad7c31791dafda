/*
 * Drives a hosted game through the shared GameTest harness to check coin pickup. One test lets the
 * coin spawner place a single coin, moves the host player onto it, and expects the pickup report,
 * the server-side coin count, and the coin's removal from both the client and server copies. The
 * other spawns a coin and two blocks and gives the blocks server-trigger behaviours. It then
 * checks three things: an untagged collider despawns nothing, the host player despawns both
 * blocks, and nothing is collected once the server is stopped.
 */
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using Xunit;

public class CoinTests : GameTest
{
    [Fact]
    public void APlayerWalkingIntoACoinCollectsItThroughTheServerTrigger()
    {
        CoinUpdates.Received.Clear();
        Scene.CoinSpawner.transform.position = new Vector3(-3f, 0f, 0f);
        // A zero box size and a total of one make the test expect exactly one coin, at the
        // spawner's position (-3, 0, 0), where the host player is moved next.
        Scene.CoinSpawner.boxSize = Vector3.zero;
        Scene.CoinSpawner.maxTotal = 1;
        Host();
        RunUntil(() => Named("[CLI] NetObj", "(id 1)").Length == 1);

        HostPlayer.transform.position = new Vector3(-3f, 0f, 0f);
        RunUntil(() => CoinUpdates.Received.Count == 1);
        Assert.Equal((Client.Id, "Tester", 1), CoinUpdates.Received[0]);
        Assert.Equal(1, HostPlayer.GetComponent<ServerPlayerCoins>().Current);
        RunUntil(() => Named("[CLI] NetObj", "(id 1)").Length == 0);
        Assert.Empty(Named("[SRV] NetObj", "(id 1)"));
    }

    [Fact]
    public void ServerTriggersNeedATaggedColliderAndARunningServer()
    {
        QuietSpawners();
        Host();
        var spawner = NetworkSpawnServer.Instance;
        uint coin = spawner.Spawn(DemoScene.CoinId, new Vector3(6f, 0f, 0f), Quaternion.identity);
        uint relayed = spawner.Spawn(DemoScene.BlockId, new Vector3(9f, 0f, 0f), Quaternion.identity);
        var relayedCopy = Find($"[SRV] NetObj {relayed} (id 10)");
        relayedCopy.AddComponent<DespawnOnServerTrigger>();
        relayedCopy.AddComponent<ServerTriggerRelay>();
        uint tagged = spawner.Spawn(DemoScene.BlockId, new Vector3(12f, 0f, 0f), Quaternion.identity);
        Find($"[SRV] NetObj {tagged} (id 10)").AddComponent<CoinServerBehaviour>();

        // A fresh GameObject keeps the default "Untagged" tag, so its collider passing over the
        // coin and both blocks at x 6, 9 and 12 must despawn none of them.
        var stranger = new GameObject("Untagged").AddComponent<BoxCollider>();
        foreach (float x in new[] { 6f, 9f, 12f })
        {
            stranger.transform.position = new Vector3(x, 0f, 0f);
            Run(0.1f);
        }
        Assert.True(spawner.IsSpawned(coin) && spawner.IsSpawned(relayed) && spawner.IsSpawned(tagged));

        HostPlayer.transform.position = new Vector3(9f, 0f, 0f);
        Run(0.1f);
        Assert.False(spawner.IsSpawned(relayed));
        HostPlayer.transform.position = new Vector3(12f, 0f, 0f);
        Run(0.1f);
        Assert.False(spawner.IsSpawned(tagged));

        // With the server stopped, the host player reaching the coin at x 6 must leave it spawned
        // and the player's count at zero.
        NetworkManager.Singleton.Server.Stop();
        HostPlayer.transform.position = new Vector3(6f, 0f, 0f);
        Run(0.1f);
        Assert.True(spawner.IsSpawned(coin));
        Assert.Equal(0, HostPlayer.GetComponent<ServerPlayerCoins>().Current);
    }
}
