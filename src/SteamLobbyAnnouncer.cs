/*
 * Publishes metadata for a Steam lobby this client creates. When Steam reports a successful
 * LobbyCreated_t, it writes the name, version, active flag and member limit as lobby data. It then
 * starts a loop that rewrites the member count every refreshInterval. On disable it stops the
 * loop, marks the lobby inactive and clears the id. SteamLobbyBrowser reads the keys written here
 * ("name", "cur", "max" and versionKey).
 */
using System.Collections;
using Steamworks;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class SteamLobbyAnnouncer : MonoBehaviour
    {
        [Header("Publish")]
        [Tooltip("Lobby display name; empty = Steam persona name")]
        public string lobbyDisplayName = "";

        [Tooltip("Lobby data key for app version; browsers can filter on this")]
        public string versionKey = "ver";

        [Tooltip("Update member count every (seconds)")]
        public float refreshInterval = 2f;

        Callback<LobbyCreated_t> _onLobbyCreated;
        CSteamID _lobbyId;

        Coroutine _refreshRoutine;

        void OnEnable()
        {
            if (!Packsize.Test()) Debug.LogWarning("Steamworks.Net Packsize test failed.");
            if (!DllCheck.Test()) Debug.LogWarning("Steamworks.Net DllCheck test failed.");

            // Disposing the previous callback first keeps repeated enables from registering
            // OnLobbyCreated more than once.
            _onLobbyCreated?.Dispose();
            _onLobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        }

        void OnDisable()
        {
            if (_refreshRoutine != null) StopCoroutine(_refreshRoutine);
            _refreshRoutine = null;

            if (_lobbyId.IsValid())
            {
                // mark inactive (browsers can ignore)
                SteamMatchmaking.SetLobbyData(_lobbyId, "active", "0");
            }
            _lobbyId = CSteamID.Nil;
        }

        // ---------- Steam callbacks ----------

        void OnLobbyCreated(LobbyCreated_t e)
        {
            // A failed creation leaves _lobbyId unchanged and starts no refresh loop.
            if (e.m_eResult != EResult.k_EResultOK) return;

            _lobbyId = new CSteamID(e.m_ulSteamIDLobby);

            // Name + version + joinable
            var name = string.IsNullOrWhiteSpace(lobbyDisplayName) ? SteamFriends.GetPersonaName() : lobbyDisplayName;
            SteamMatchmaking.SetLobbyData(_lobbyId, "name", name);
            // The version string goes under versionKey so browsers filtering on it list only
            // lobbies from builds with the same Application.version.
            SteamMatchmaking.SetLobbyData(_lobbyId, versionKey, Application.version);
            SteamMatchmaking.SetLobbyData(_lobbyId, "active", "1");

            // Publish capacity (max)
            int max = SteamMatchmaking.GetLobbyMemberLimit(_lobbyId);
            // Lobby data holds only strings, so the count is written as text and browsers read it
            // back as text.
            SteamMatchmaking.SetLobbyData(_lobbyId, "max", max.ToString());

            // start refresh loop
            if (_refreshRoutine != null) StopCoroutine(_refreshRoutine);
            _refreshRoutine = StartCoroutine(RefreshLoop());
        }

        IEnumerator RefreshLoop()
        {
            // The interval is at least 0.25 s; e.g. refreshInterval 0 still updates four times a
            // second.
            var wait = new WaitForSeconds(Mathf.Max(0.25f, refreshInterval));
            // Runs until _lobbyId becomes invalid.
            while (_lobbyId.IsValid())
            {
                int cur = SteamMatchmaking.GetNumLobbyMembers(_lobbyId);
                SteamMatchmaking.SetLobbyData(_lobbyId, "cur", cur.ToString());
                yield return wait;
            }
        }
    }
}
