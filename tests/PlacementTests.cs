/*
 * Exercises placement mode on a hosted scene with every spawner off, so the only networked objects
 * are the ones the tests spawn. The client placement system shows a preview named after the
 * prefab, tints it with the valid or the invalid material, turns it with keys, and on Mouse0 asks
 * the server to place it. Server placement then spawns the block or refuses it. Near compares
 * floats within a tolerance, 0.05 by default.
 */
using System.IO;
using System.Linq;
using Riptide;
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using Xunit;

public class PlacementTests : GameTest
{
    private static PlacementSystemOnline Placement => Get<PlacementSystemOnline>();

    private static void Near(float expected, float actual, float tolerance = 0.05f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

    [Fact]
    public void TheGhostStandsOnTheGroundTurnsAndIsPlacedWhereItStands()
    {
        QuietSpawners();
        Host();
        Placement.BeginPlacement(DemoScene.BlockId);
        var ghost = Find("Block (Preview)");
        // The preview's collider is off and it sits on Ignore Raycast, so the rays that position
        // it cannot hit the preview itself.
        Assert.False(ghost.GetComponent<BoxCollider>().enabled);
        Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), ghost.layer);
        Run(1f);
        var renderer = ghost.GetComponent<Renderer>();
        Assert.Equal(Scene.ValidMaterial, renderer.sharedMaterials[0]);
        var at = ghost.transform.position;
        Near(0f, at.x);
        Near(0f, at.y);
        // The expected z assumes the camera is 1.6 up and pitched 25° down, which meets the ground
        // at 1.6 / tan 25°, about 3.43 ahead.
        Near(1.6f / Mathf.Tan(25f * Mathf.Deg2Rad), at.z);

        // A block spawned on the server exactly at the ghost's spot makes the tint invalid, and
        // despawning it makes the tint valid again.
        uint blocker = NetworkSpawnServer.Instance.Spawn(DemoScene.BlockId, at, Quaternion.identity);
        Run(0.3f);
        Assert.Equal(Scene.InvalidMaterial, renderer.sharedMaterials[0]);
        NetworkSpawnServer.Instance.Despawn(blocker);
        Run(1f);
        Assert.Equal(Scene.ValidMaterial, renderer.sharedMaterials[0]);

        // C steps up to the next 90°, held Q turns back, C steps up again.
        EngineHost.Press(KeyCode.C);
        Run(1f);
        Near(90f, ghost.transform.eulerAngles.y, 0.5f);
        // Five single-frame presses of Q, followed by a second of frames, must turn the ghost back
        // from 90° to 45°.
        for (int i = 0; i < 5; i++)
        {
            EngineHost.Press(KeyCode.Q);
            Frame();
        }
        Run(1f);
        Near(45f, ghost.transform.eulerAngles.y, 0.5f);
        EngineHost.Press(KeyCode.C);
        Run(1f);
        Near(90f, ghost.transform.eulerAngles.y, 0.5f);

        // Mouse0 sends the request. A block with prefab id 10 must appear on the client at the
        // ghost's z and 90° yaw, and placement mode must end.
        EngineHost.Press(KeyCode.Mouse0);
        RunUntil(() => Named("[CLI] NetObj", "(id 10)").Length == 1);
        var placed = Named("[CLI] NetObj", "(id 10)").Single().transform;
        Assert.False(Placement.IsPlacing);
        Near(at.z, placed.position.z);
        Near(90f, placed.eulerAngles.y, 0.5f);
    }

    [Fact]
    public void CancellingRestoresTheGhostAndTheServerRefusesFarOrBlockedPlaces()
    {
        QuietSpawners();
        Host();
        int finished = 0;
        // Counts the finish events; Escape must raise one.
        Placement.OnFinishPlacingEvents.AddListener(() => finished++);
        Placement.BeginPlacement(DemoScene.BlockId);
        var renderer = Find("Block (Preview)").GetComponent<Renderer>();
        EngineHost.Press(KeyCode.Escape);
        Frame();
        // The renderer reference outlives the preview, and its materials must be back to the
        // block's own single material.
        Assert.Equal(new[] { Scene.BlockMaterial }, renderer.sharedMaterials);
        Assert.Null(Find("Block (Preview)"));
        Assert.Equal(1, finished);

        // Console output is captured only around BeginPlacement, so the refusal for the coin,
        // which lacks Placeable, can be checked; Out is restored before any frame runs.
        var console = new StringWriter();
        var standardOut = System.Console.Out;
        System.Console.SetOut(console);
        Placement.BeginPlacement(DemoScene.CoinId);
        System.Console.SetOut(standardOut);
        Frame();
        Assert.Contains("Prefab must have Placeable", console.ToString());
        Assert.False(Placement.IsPlacing);
        Assert.Null(Find("Coin (Preview)"));

        // Looking up at the sky, the ghost hangs in the air and can't be placed.
        Placement.BeginPlacement(DemoScene.BlockId);
        Find("Camera").transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
        Run(0.5f);
        Assert.Equal(Scene.InvalidMaterial, Find("Block (Preview)").GetComponent<Renderer>().sharedMaterials[0]);
        EngineHost.Press(KeyCode.Mouse0);
        Run(0.5f);
        Assert.True(Placement.IsPlacing);

        // Sends the raw request as a client would, skipping the preview: block id, position and
        // identity rotation.
        void TryPlace(Vector3 at) => Client.Send(Message.Create(MessageSendMode.Reliable, PlaceClientToServerId.TryPlace)
            .AddUShort(DemoScene.BlockId).AddVector3(at).AddQuaternion(Quaternion.identity));
        // With a block at (5, 0, 5), the request at (0, 0, 20) is too far, (5.5, 0, 5) overlaps
        // the block, and (5, 0, 7) is accepted.
        NetworkSpawnServer.Instance.Spawn(DemoScene.BlockId, new Vector3(5f, 0f, 5f), Quaternion.identity);
        foreach (var at in new[] { new Vector3(0f, 0f, 20f), new Vector3(5.5f, 0f, 5f), new Vector3(5f, 0f, 7f) })
            TryPlace(at);
        Run(0.5f);
        // The overlap check holds when the placeable is not required, too.
        Scene.ServerPlacement.requirePlaceableOnServerPrefab = false;
        TryPlace(new Vector3(5.5f, 0f, 5f));
        Run(0.5f);
        // Only the spawned block and the accepted one remain, so the earlier Mouse0 press toward
        // the sky placed nothing.
        Assert.Equal(new[] { new Vector3(5f, 0f, 5f), new Vector3(5f, 0f, 7f) },
            Named("[SRV] NetObj", "(id 10)").Select(o => o.transform.position));
    }
}
