/*
 * Builds the prefabs first and the scene objects after, keeping every scene root inactive until
 * the last step, so each script's Awake finds its fields already in place. A network object is a
 * client/server prefab pair registered under a prefab id in one NetworkSpawnRegistry, which the
 * spawn server, the spawn client and the client's placement system all receive. Private serialized
 * fields are written through Set. Its GetField finds no private field declared in a base class and
 * gives null for an unknown name, so a misspelt field throws a NullReferenceException. Hosting
 * starts only after Build returns, once NetworkManager has woken and made its Server and Client.
 */
using System.Reflection;
using Riptide.Demos.Steam.PlayerHosted;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene and prefabs that a user of the game's scripts sets up in the editor, built in code:
/// prefabs first, then the scene's objects, whose fields are set as the inspector would before they
/// wake, as when a scene loads. Server copies sit on the "Server" layer, which client-side rays skip.
/// </summary>
public sealed class DemoScene
{
    /// <summary>
    /// Prefab ids shared by both sides. BlockId is the placeable that both the gift and the crate's
    /// pickup grant, so all three must agree on it.
    /// </summary>
    public const ushort CoinId = 1, CoinChestId = 2, BlockGiftId = 3, BlockCrateId = 4, BlockId = 10;
    public const int ServerLayer = 8;

    public NetworkManager Network;
    public AutoSpawnerEvery2s CoinSpawner;
    public AutoSpawnerEvery2s[] InteractableSpawners;
    public SteamLobbyAnnouncer Announcer;
    public SteamLobbyBrowser Browser;
    public SteamLobbyListUI LobbyList;
    public OnClientJoinEvent JoinEvent;
    public ServerPlacementSystemSimple ServerPlacement;
    public Material BlockMaterial, ValidMaterial, InvalidMaterial;

    public static DemoScene Build(ushort port)
    {
        EngineHost.LayerNames["Server"] = ServerLayer;
        int serverMask = 1 << ServerLayer, ignoreRaycastMask = 1 << LayerMask.NameToLayer("Ignore Raycast");
        var scene = new DemoScene
        {
            BlockMaterial = new Material { name = "Block" },
            ValidMaterial = new Material { name = "Preview Valid" },
            InvalidMaterial = new Material { name = "Preview Invalid" },
        };

        // Network objects: a client copy that players see and aim at, a server copy that does the work.
        var registry = ScriptableObject.CreateInstance<NetworkSpawnRegistry>();
        // Registers one client/server pair under prefabId and adds a NetworkSpawnLink to the
        // server prefab, for its spawned copies to carry. It returns the server prefab because the
        // gameplay components below belong on the server copy only.
        GameObject Entry(ushort prefabId, GameObject client, GameObject server)
        {
            server.AddComponent<NetworkSpawnLink>();
            registry.entries.Add(new NetworkSpawnRegistry.Entry { prefabId = prefabId, prefabClient = client, prefabServer = server });
            return server;
        }

        // The client coin is a 0.5 box drawn with the block material; its server copy is a 1-unit
        // box on the Server layer with no renderer.
        var coin = Entry(CoinId, Box(Prefab("Coin"), new Vector3(0.5f, 0.5f, 0.5f), scene.BlockMaterial), Box(Prefab("Coin", ServerLayer), Vector3.one));
        coin.AddComponent<ServerTriggerRelay>();
        coin.AddComponent<AwardCoinsOnServerTrigger>().coinAmount = 1;

        var chest = Entry(CoinChestId, Interactable("Coin Chest", scene.BlockMaterial), Box(Prefab("Coin Chest", ServerLayer), Vector3.one));
        chest.AddComponent<InteractableServerAddCoins>().coinAmount = 5;

        var gift = Entry(BlockGiftId, Interactable("Block Gift", scene.BlockMaterial), Box(Prefab("Block Gift", ServerLayer), Vector3.one));
        gift.AddComponent<InteractableServerGivePrefabId>().prefabIdToGive = BlockId;

        var crate = Entry(BlockCrateId, Interactable("Block Crate", scene.BlockMaterial), Box(Prefab("Block Crate", ServerLayer), Vector3.one));
        var pickup = crate.AddComponent<InteractableServerPickupPlaceable>();
        pickup.prefabIdToGrant = BlockId;

        var blockClient = Prefab("Block");
        // Both block copies carry a Placeable bounded by their own 1-unit box. Box returns the
        // object it was given, so GetComponent finds the collider just added. The server copy
        // needs its Placeable because ServerPlacement is set to require one.
        blockClient.AddComponent<Placeable>().boundsCollider = Box(blockClient, Vector3.one, scene.BlockMaterial).GetComponent<BoxCollider>();
        var blockServer = Prefab("Block", ServerLayer);
        blockServer.AddComponent<Placeable>().boundsCollider = Box(blockServer, Vector3.one).GetComponent<BoxCollider>();
        Entry(BlockId, blockClient, blockServer);

        // Players.
        var serverPlayer = Box(Prefab("Server Player", ServerLayer), new Vector3(1f, 2f, 1f));
        serverPlayer.tag = "Player";
        serverPlayer.AddComponent<ServerPlayer>();
        // ServerPlayer.Spawn looks this component up and gives it the client id and name, so it
        // must sit on this prefab to be filled.
        serverPlayer.AddComponent<ServerPlayerCoins>();
        serverPlayer.AddComponent<ServerPlayerInventory>();

        var clientPlayer = Prefab("Client Player");
        var player = clientPlayer.AddComponent<ClientPlayer>();
        var label = Prefab("Label", clientPlayer.transform);
        label.transform.localPosition = new Vector3(0f, 2.2f, 0f);
        var labelUI = label.AddComponent<PlayerUIManager>();
        Set(labelUI, "usernameText", label.AddComponent<Text>());

        var controller = Prefab("Camera", clientPlayer.transform);
        // Inactive in the prefab; ClientPlayer.Spawn activates it only after listing the player,
        // so its components wake only on a spawned, listed copy.
        controller.SetActive(false);
        controller.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        // Eye height 1.6 with a 25° turn about x, which in Unity pitches the view down toward the
        // ground ahead.
        controller.transform.localRotation = Quaternion.Euler(25f, 0f, 0f);
        controller.AddComponent<EnableOnlyForLocalClient>();
        var camera = controller.AddComponent<Camera>();
        var interactor = controller.AddComponent<RaycastInteractor>();
        interactor.rayOrigin = controller.transform;
        // ~256 selects every layer except 8, so the interactor's rays reach client copies only.
        interactor.interactableMask = ~serverMask;
        var placement = controller.AddComponent<PlacementSystemOnline>();
        Set(placement, "playerCamera", camera);
        Set(placement, "registry", registry);
        Set(placement, "previewValidMat", scene.ValidMaterial);
        Set(placement, "previewInvalidMat", scene.InvalidMaterial);
        // The cast is needed: these fields are LayerMask, and reflection's SetValue does not
        // convert an int into that struct.
        Set(placement, "groundMask", (LayerMask)~serverMask);
        Set(placement, "blockingMask", (LayerMask)~(serverMask | ignoreRaycastMask));
        Set(player, "uiManager", labelUI);
        Set(player, "controller", controller);

        var row = Prefab("Lobby Row");
        var rowUI = row.AddComponent<LobbyRowUI>();
        Set(rowUI, "nameText", Prefab("Name", row.transform).AddComponent<Text>());
        Set(rowUI, "playersText", Prefab("Players", row.transform).AddComponent<Text>());
        // Children are made in the order Name, Players, Join. Program takes a row's first two
        // Texts and first Button by position, so reordering them breaks its join step.
        Set(rowUI, "joinButton", Prefab("Join", row.transform).AddComponent<Button>());

        // The scene. Objects are built inactive and woken in order at the end.
        var spawnPoint = SceneObject("Spawn Point");
        // The 40×1×40 ground has its base at y = -1. With Box's half-height centre, its top lies
        // at y = 0, where the spawn point and spawners stand.
        Box(SceneObject("Ground", new Vector3(0f, -1f, 0f)), new Vector3(40f, 1f, 40f));

        scene.Network = SceneObject("Network Manager").AddComponent<NetworkManager>();
        Set(scene.Network, "port", port);
        Set(scene.Network, "serverPlayerPrefab", serverPlayer);
        Set(scene.Network, "clientPlayerPrefab", clientPlayer);
        Set(scene.Network, "spawnPoint", spawnPoint.transform);

        var network = SceneObject("Network Objects");
        Set(network.AddComponent<NetworkSpawnServer>(), "registry", registry);
        Set(network.AddComponent<NetworkSpawnClient>(), "registry", registry);
        network.AddComponent<ServerCoinsService>();
        network.AddComponent<RequestSpawnSnapshotOnJoin>();
        scene.ServerPlacement = network.AddComponent<ServerPlacementSystemSimple>();
        scene.ServerPlacement.checkMaxDistanceFromPlayer = true;
        scene.ServerPlacement.checkBlockingOverlap = true;
        scene.ServerPlacement.requirePlaceableOnServerPrefab = true;
        // Server-side blocking checks see only layer 8, the server copies, and not the client
        // copies that a host also holds.
        scene.ServerPlacement.blockingMask = serverMask;
        scene.JoinEvent = network.AddComponent<OnClientJoinEvent>();
        scene.JoinEvent.waitForLocalPlayer = true;
        scene.JoinEvent.onJoined.AddListener(() => Debug.Log("[Example] Joined the game"));

        // A level designer places the interactables in front of the player with one-shot spawners.
        scene.InteractableSpawners = new[]
        {
            OneShot("Block Crate Spawner", BlockCrateId, new Vector3(0f, 0f, 2.5f)),
            OneShot("Coin Chest Spawner", CoinChestId, new Vector3(-1.5f, 0f, 2.5f)),
            OneShot("Block Gift Spawner", BlockGiftId, new Vector3(1.5f, 0f, 2.5f)),
        };
        scene.CoinSpawner = SceneObject("Coin Spawner").AddComponent<AutoSpawnerEvery2s>();
        scene.CoinSpawner.prefabId = CoinId;
        scene.CoinSpawner.boxSize = new Vector3(4f, 0f, 4f);
        scene.CoinSpawner.spawnY = 0f;
        scene.CoinSpawner.maxAlive = 5;
        scene.CoinSpawner.lifetimeSeconds = 15f;

        var lobby = SceneObject("Steam Lobby");
        scene.Announcer = lobby.AddComponent<SteamLobbyAnnouncer>();
        scene.Browser = lobby.AddComponent<SteamLobbyBrowser>();
        scene.LobbyList = lobby.AddComponent<SteamLobbyListUI>();
        scene.LobbyList.browser = scene.Browser;
        // A child made with a parent starts active, so it wakes when the inactive lobby root is
        // activated.
        scene.LobbyList.contentRoot = SceneObject("Lobby Rows", parent: lobby.transform).transform;
        scene.LobbyList.rowPrefab = rowUI;
        scene.LobbyList.refreshButton = SceneObject("Refresh", parent: lobby.transform).AddComponent<Button>();

        // Activates each parentless object in the order EngineHost.Objects lists them; children
        // made active wake with their root.
        foreach (var go in EngineHost.Objects)
            if (go.transform.parent == null) go.SetActive(true);
        return scene;
    }

    /// <summary>
    /// A zero box leaves no spread, so the object appears at the spawner's own position; maxTotal
    /// is 1.
    /// </summary>
    private static AutoSpawnerEvery2s OneShot(string name, ushort prefabId, Vector3 position)
    {
        var spawner = SceneObject(name, position).AddComponent<AutoSpawnerEvery2s>();
        spawner.prefabId = prefabId;
        spawner.boxSize = Vector3.zero;
        spawner.spawnY = 0f;
        spawner.randomYawOnly = false;
        spawner.maxTotal = 1;
        return spawner;
    }

    private static GameObject Prefab(string name, Transform parent = null) => EngineHost.NewPrefab(name, parent);

    private static GameObject Prefab(string name, int layer)
    {
        var go = EngineHost.NewPrefab(name);
        go.layer = layer;
        return go;
    }

    private static GameObject SceneObject(string name, Vector3 position = default, Transform parent = null)
    {
        var go = new GameObject(name);
        // A root starts inactive so nothing wakes mid-build; a child starts active and so follows
        // its parent's state.
        go.SetActive(parent != null);
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    /// <summary>A box standing on the object's origin, drawn with the material when one is given.</summary>
    private static GameObject Box(GameObject go, Vector3 size, Material material = null)
    {
        var box = go.AddComponent<BoxCollider>();
        // A centre at half the height puts the box's bottom on the origin: the 1×2×1 player box
        // has centre y = 1 and spans 0 to 2.
        box.center = new Vector3(0f, size.y * 0.5f, 0f);
        box.size = size;
        // With no material, no renderer is added, which keeps server copies undrawn.
        if (material != null) go.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
        return go;
    }

    private static GameObject Interactable(string name, Material material)
    {
        var go = Box(Prefab(name), Vector3.one, material);
        go.AddComponent<Interactable>().displayName = name;
        return go;
    }

    /// <summary>Sets a serialized field, as the inspector does.</summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
