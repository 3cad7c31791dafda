/*
 * Follows the server spawner and the coin auto spawner from the host's side. Objects are found by
 * the names their copies get, "[SRV] NetObj {netId} (id {prefabId})" and the same with "[CLI]",
 * and are tracked from spawn through the join snapshot to despawn. The auto spawner tests move it
 * to (10, 0, 10) and step time in chunks of 2.05 s, which is 41 frames, so each chunk is expected
 * to hold one spawn tick.
 */
using System.Collections.Generic;
using System.Linq;
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using Xunit;

public class SpawnTests : GameTest
{
    private static NetworkSpawnServer Spawner => NetworkSpawnServer.Instance;

    [Fact]
    public void SpawnedObjectsReachTheClientAtTheirPoseAndDespawnFromBoth()
    {
        QuietSpawners();
        Host();

        var rotation = Quaternion.Euler(0f, 90f, 0f);
        uint netId = Spawner.Spawn(DemoScene.BlockId, new Vector3(2f, 0f, 5f), rotation);
        var server = Find($"[SRV] NetObj {netId} (id 10)");
        // The server copy's link carries the returned net id and the block's prefab id.
        Assert.Equal((netId, DemoScene.BlockId), (server.GetComponent<NetworkSpawnLink>().NetId, server.GetComponent<NetworkSpawnLink>().PrefabId));
        RunUntil(() => Find($"[CLI] NetObj {netId} (id 10)") != null);
        var client = Find($"[CLI] NetObj {netId} (id 10)");
        Assert.Equal(netId, client.GetComponent<ClientNetObjectLink>().NetId);
        // The client copy must match the server's position and the exact rotation given at spawn.
        Assert.Equal((server.transform.position, rotation), (client.transform.position, client.transform.rotation));

        Spawner.Despawn(netId);
        RunUntil(() => Named("[CLI] NetObj").Length == 0);
        Assert.Empty(Named("[SRV] NetObj"));

        // Unknown prefab id 99 returns net id 0, and nothing reaches the client.
        Assert.Equal(0u, Spawner.Spawn(99, Vector3.zero, Quaternion.identity));
        Run(0.5f);
        Assert.Empty(Named("[CLI] NetObj"));
    }

    [Fact]
    public void TheSnapshotBringsEarlierObjectsOnceAndLaterSpawnsFollow()
    {
        QuietSpawners();
        // Starts hosting without Host(), so a block can be spawned before the client is connected.
        Scene.Network.StartHost();
        Spawner.Spawn(DemoScene.BlockId, new Vector3(3f, 0f, 3f), Quaternion.identity);
        RunUntil(() => Client.IsConnected);
        // Connected, but the snapshot is not asked for until the local player exists.
        Spawner.Spawn(DemoScene.BlockId, new Vector3(5f, 0f, 3f), Quaternion.identity);
        // Both blocks reach the client; the one spawned before connecting arrives through the
        // snapshot.
        RunUntil(() => Named("[CLI] NetObj").Length == 2);
        Spawner.Spawn(DemoScene.BlockId, new Vector3(7f, 0f, 3f), Quaternion.identity);
        Run(1f);

        // Net ids 1 to 3 appear once each after sorting, so the snapshot repeated no object.
        Assert.Equal(new[] { "[CLI] NetObj 1 (id 10)", "[CLI] NetObj 2 (id 10)", "[CLI] NetObj 3 (id 10)" },
            Named("[CLI] NetObj").Select(o => o.name).OrderBy(n => n));
    }

    [Fact]
    public void TheAutoSpawnerSpawnsInItsBoxOnEachIntervalWhileAServerRuns()
    {
        var spawner = Scene.CoinSpawner;
        spawner.transform.position = new Vector3(10f, 0f, 10f);
        spawner.lifetimeSeconds = 3f;
        // Three seconds without a running server spawn nothing.
        Run(3f);
        Assert.Empty(Named("[SRV] NetObj"));

        var seen = new Dictionary<string, Quaternion>();
        void Look()
        {
            // Keyed by name, so seen keeps every coin that ever appeared, even after it despawns.
            foreach (var coin in Named("[SRV] NetObj", "(id 1)")) seen[coin.name] = coin.transform.rotation;
        }

        Scene.Network.StartHost();
        Frame();
        Look();
        Run(2.05f);
        Look();
        // The first frame of hosting and the 2.05 s after it give two coins.
        Assert.Equal(2, seen.Count);
        Run(2.05f);
        Look();
        // Three spawned; the first despawned after its three seconds.
        Assert.Equal(3, seen.Count);
        Assert.Equal(2, Named("[SRV] NetObj", "(id 1)").Length);
        Assert.All(Named("[SRV] NetObj", "(id 1)"), coin =>
        {
            var p = coin.transform.position;
            // Each live coin sits at y 0, within 2 units of (10, 0, 10) on x and z.
            Assert.True(p.y == 0f && Mathf.Abs(p.x - 10f) <= 2f && Mathf.Abs(p.z - 10f) <= 2f);
        });
        // The up axis is unchanged on every rotation so far, so they are turns about y only.
        Assert.All(seen.Values, r => Assert.True((r * Vector3.up - Vector3.up).magnitude < 1e-4f));

        // With yaw-only off, the next new coin must have exactly the identity rotation.
        spawner.randomYawOnly = false;
        Run(2.05f);
        Assert.Contains(Named("[SRV] NetObj", "(id 1)"), c => !seen.ContainsKey(c.name) && c.transform.rotation.Equals(Quaternion.identity));
        Look();
        // With full rotation on, the next new coin's up axis must tilt.
        spawner.randomFullRotation = true;
        Run(2.05f);
        Assert.Contains(Named("[SRV] NetObj", "(id 1)"), c => !seen.ContainsKey(c.name) && (c.transform.rotation * Vector3.up - Vector3.up).magnitude > 1e-3f);
    }

    [Fact]
    public void TheAutoSpawnerWaitsForAFreeSlotAndStopsAtItsTotal()
    {
        var spawner = Scene.CoinSpawner;
        spawner.transform.position = new Vector3(10f, 0f, 10f);
        // One coin alive at a time and two in total.
        spawner.maxAlive = 1;
        spawner.maxTotal = 2;
        Host();
        Run(2.05f);
        var first = Named("[SRV] NetObj", "(id 1)").Single();

        // Taken elsewhere, as a player's pickup does: the slot frees and the next tick spawns.
        Spawner.Despawn(first.GetComponent<NetworkSpawnLink>().NetId);
        Run(2.05f);
        var second = Named("[SRV] NetObj", "(id 1)").Single();
        Assert.NotEqual(first.name, second.name);

        Spawner.Despawn(second.GetComponent<NetworkSpawnLink>().NetId);
        // Two have already spawned, so 4.1 s with a free slot must add no third.
        Run(4.1f);
        Assert.Empty(Named("[SRV] NetObj", "(id 1)"));
    }
}
