/*
 * Drives the raycast interactor of a hosted scene by turning its transform and pressing E through
 * the engine host, then checks the result on the server-side components that the host's own client
 * reaches. Aim and PressInteract each advance frames so that the interactor can cast again and the
 * interaction can reach the server before the assertions read state. Both tests disable the coin
 * spawner first, so only the scene's fixed objects can take the focus.
 */
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using Xunit;

public class InteractTests : GameTest
{
    private static RaycastInteractor Interactor => Get<RaycastInteractor>();

    private static void Aim(float yaw)
    {
        // Pitch stays at 25° down and only yaw changes between aims, so yaw alone picks which
        // object the ray meets.
        Interactor.transform.localRotation = Quaternion.Euler(25f, yaw, 0f);
        // One frame lets the interactor cast again with the new rotation before Current is read.
        Frame();
    }

    private static void PressInteract()
    {
        // The press is read in one frame. Run(0.3f) then adds six more frames of 0.05 s, since
        // ceil(0.3 / 0.05 - 0.001) is 6, for the round trip to the server.
        EngineHost.Press(KeyCode.E);
        Frame();
        Run(0.3f);
    }

    [Fact]
    public void TheInteractKeyOnTheCratePicksItUpAndStartsPlacingIt()
    {
        Scene.CoinSpawner.enabled = false;
        Host();
        // Waits for the first focus instead of assuming it exists as soon as hosting returns.
        RunUntil(() => Interactor.Current != null);
        Assert.Equal("Block Crate", Interactor.Current.displayName);

        PressInteract();
        Assert.Equal(1, HostPlayer.GetComponent<ServerPlayerInventory>().GetCount(DemoScene.BlockId));
        Assert.True(Get<PlacementSystemOnline>().IsPlacing);
        // Net id 1 is the picked-up crate, so it must be gone from both the server copy and the
        // client copy.
        Assert.Empty(Named("[SRV] NetObj 1 "));
        Assert.Empty(Named("[CLI] NetObj 1 "));
    }

    [Fact]
    public void FocusFollowsTheRayAndTheServerChecksEachInteraction()
    {
        Scene.CoinSpawner.enabled = false;
        Host();
        // Client copies are looked up by name, which carries the net id and then the prefab id in
        // parentheses.
        var crate = Find("[CLI] NetObj 1 (id 4)").GetComponent<Interactable>();
        var chest = Find("[CLI] NetObj 2 (id 2)").GetComponent<Interactable>();
        string events = "";
        crate.onFocusExit.AddListener(() => events += "crate exit,");
        chest.onFocusEnter.AddListener(() => events += "chest enter,");
        Interactor.onHoverEnter.AddListener(i => events += "hover " + i.displayName + ",");
        Aim(0f);
        Assert.Equal(crate, Interactor.Current);
        Aim(-31f);
        // Turning from crate to chest must raise the crate's exit, then the chest's enter, then
        // the interactor's hover, in that order.
        Assert.Equal("crate exit,chest enter,hover Coin Chest,", events);

        // A hit on something that can't be focused blocks; triggers count only when asked for.
        chest.focusable = false;
        Aim(-31f);
        Assert.Null(Interactor.Current);
        chest.focusable = true;
        chest.GetComponent<BoxCollider>().isTrigger = true;
        Aim(-31f);
        Assert.Null(Interactor.Current);
        Interactor.includeTriggers = true;
        Aim(-31f);
        Assert.Equal(chest, Interactor.Current);

        // A thin ray just past the chest's edge misses it; a sphere cast along it does not.
        Aim(-50f);
        Assert.Null(Interactor.Current);
        Interactor.useSphereCast = true;
        Interactor.sphereRadius = 0.4f;
        Aim(-50f);
        Assert.Equal(chest, Interactor.Current);

        // Two presses within the cooldown pay once; a player out of reach gets nothing; then the chest pays and goes.
        var chestServer = Find("[SRV] NetObj 2 (id 2)").GetComponent<InteractableServerAddCoins>();
        // Keeping the chest alive lets the same chest take the cooldown press and the reach press.
        chestServer.despawnOnInteract = false;
        // This press and the PressInteract right after it fall within one cooldown, so the coins
        // rise by 5 and not 10.
        EngineHost.Press(KeyCode.E);
        Frame();
        PressInteract();
        Assert.Equal(5, HostPlayer.GetComponent<ServerPlayerCoins>().Current);
        // Five units back along z puts the player out of reach, so the count stays at 5.
        HostPlayer.transform.position = new Vector3(0f, 0f, -5f);
        PressInteract();
        Assert.Equal(5, HostPlayer.GetComponent<ServerPlayerCoins>().Current);
        HostPlayer.transform.position = Vector3.zero;
        chestServer.despawnOnInteract = true;
        PressInteract();
        // With despawn back on, the next accepted press pays another 5 and removes the chest from
        // the client.
        Assert.Equal(10, HostPlayer.GetComponent<ServerPlayerCoins>().Current);
        Assert.Null(Find("[CLI] NetObj 2 (id 2)"));

        // The gift hands over a block to place; a crate pickup without an inventory does nothing.
        Interactor.useSphereCast = false;
        Aim(31f);
        PressInteract();
        Assert.True(Get<PlacementSystemOnline>().IsPlacing);
        // A bare ServerPlayer with no inventory calls the pickup directly on the server.
        var stranger = new GameObject("No Inventory").AddComponent<ServerPlayer>();
        Find("[SRV] NetObj 1 (id 4)").GetComponent<InteractableServerPickupPlaceable>().OnInteract(stranger);
        Run(0.3f);
        // Net id 1 is the crate, which must still be spawned after the failed pickup.
        Assert.True(NetworkSpawnServer.Instance.IsSpawned(1));
    }
}
