/*
 * Checks the Steam lobby side of hosting and the per-player objects, running Steam calls against
 * the per-test lobby folder that GameTest sets. NewLobby creates lobbies directly, so the browser
 * and the lobby list have several to filter. Rows flattens each list row into the joined text of
 * its labels, and Controller finds a player's child named Camera. The tests read lobby data
 * straight from SteamMatchmaking and compare it with what the scene shows.
 */
using System.Linq;
using Riptide.Demos.Steam.PlayerHosted;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyAndPlayerTests : GameTest
{
    private static CSteamID NewLobby()
    {
        var lobby = CSteamID.Nil;
        // The lobby id is read right after Set with no frame in between, so it stays Nil unless
        // the callback has already run by then.
        CallResult<LobbyCreated_t>.Create((created, _) => lobby = new CSteamID(created.m_ulSteamIDLobby))
            .Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 4));
        return lobby;
    }

    private string[] Rows() =>
        Scene.LobbyList.contentRoot.Cast<Transform>().Select(row => string.Join(" ", row.GetComponentsInChildren<Text>().Select(t => t.text))).ToArray();

    private static GameObject Controller(Component player) => player.transform.Cast<Transform>().Single(t => t.name == "Camera").gameObject;

    [Fact]
    public void HostingAnnouncesTheLobbyAndBringsInTheHostsPlayer()
    {
        Host();

        Scene.Browser.RefreshNow();
        var lobby = Scene.Browser.LastResults.Single().lobbyId;
        string Data(string key) => SteamMatchmaking.GetLobbyData(lobby, key);
        // Name is the persona, version is 1.0, the active flag is 1, and the lobby holds 1 of a
        // maximum of 4 members.
        Assert.Equal(("Tester", "1.0", "1", "4", "1"), (Data("name"), Data("ver"), Data("active"), Data("max"), Data("cur")));
        // The host address key holds the loopback address with this test's port.
        Assert.Equal($"127.0.0.1:{Port}", Data(NetworkManager.HostAddressKey));
        Assert.True(NetworkManager.Singleton.Server.IsRunning);
        Assert.Equal($"[SRV] Player {Client.Id} (Tester)", HostPlayer.name);
        Assert.Equal("Tester", ClientPlayer.list[Client.Id].GetComponentsInChildren<Text>().Single().text);

        // Disabling the announcer must clear the active flag to 0 with no frame run.
        Scene.Announcer.enabled = false;
        Assert.Equal("0", Data("active"));
    }

    [Fact]
    public void TheBrowserListsThisVersionsLobbiesAndTheListShowsOneRowEach()
    {
        Scene.Announcer.lobbyDisplayName = "Castle";
        NewLobby();
        Scene.Announcer.lobbyDisplayName = "";
        var bare = NewLobby();
        foreach (var key in new[] { "name", "cur", "max" }) SteamMatchmaking.SetLobbyData(bare, key, "");
        SteamMatchmaking.SetLobbyData(NewLobby(), "ver", "0.9");

        Scene.LobbyList.refreshButton.onClick.Invoke();
        Frame();
        // The blanked lobby falls back to the persona for its name and shows ? for its counts, and
        // the 0.9 lobby is filtered out by version.
        Assert.Equal(new[] { "Castle 1/4", "Tester ?/?" }, Rows());

        Scene.Browser.matchAppVersion = false;
        Scene.LobbyList.refreshButton.onClick.Invoke();
        Frame();
        // With version matching off, the 0.9 lobby gets a row too, for three in all.
        Assert.Equal(3, Rows().Length);

        // A browser on an inactive object, never enabled, still refreshes when asked, and by
        // default it matches the version, so it finds two lobbies.
        var closed = new GameObject("Closed Browser");
        closed.SetActive(false);
        var notYetEnabled = closed.AddComponent<SteamLobbyBrowser>();
        notYetEnabled.RefreshNow();
        Assert.Equal(2, notYetEnabled.LastResults.Count);

        // A cap of one result keeps only the Castle row.
        Scene.Browser.maxResults = 1;
        Scene.LobbyList.refreshButton.onClick.Invoke();
        Frame();
        Assert.Equal(new[] { "Castle 1/4" }, Rows());
    }

    [Fact]
    public void OnlyTheLocalPlayersControllerStaysOnAndLabelsFaceAwayFromIt()
    {
        var offline = Object.Instantiate(Scene.Network.ClientPlayerPrefab);
        // Switching on the Camera child of a player with no network session must leave it off,
        // checked with no frame run.
        Controller(offline.transform).SetActive(true);
        Assert.False(Controller(offline.transform).activeSelf);
        Object.Destroy(offline);

        int joined = 0;
        bool playerExisted = false;
        // Records how often the join event fires and whether the local player already existed at
        // that moment.
        Scene.JoinEvent.onJoined.AddListener(() =>
        {
            joined++;
            playerExisted = ClientPlayer.list.ContainsKey(Client.Id);
        });
        Host();
        var guest = SecondPlayer("Guest");
        RunUntil(() => ClientPlayer.list.Count == 2);

        var local = ClientPlayer.list[Client.Id];
        var remote = ClientPlayer.list.Values.Single(p => p != local);
        Assert.True(Controller(local).activeSelf);
        Assert.False(Controller(remote).activeSelf);
        Assert.Equal("Guest", remote.GetComponentsInChildren<Text>().Single().text);

        // With the remote player at (3, 0, 4), its label's forward must point along the line from
        // the local player to the label, to a dot product above 0.999.
        remote.transform.position = new Vector3(3f, 0f, 4f);
        Frame();
        var label = remote.GetComponentsInChildren<Text>().Single().transform;
        Assert.True(Vector3.Dot(label.forward, (label.position - local.transform.position).normalized) > 0.999f);

        Run(1f);
        // After a second of frames the join event has fired exactly once, and the local player
        // existed when it fired.
        Assert.Equal((1, true), (joined, playerExisted));

        // Disconnecting the guest must remove its player from both the client list and the server
        // list.
        guest.Disconnect();
        RunUntil(() => ClientPlayer.list.Count == 1 && ServerPlayer.List.Count == 1);
    }
}
