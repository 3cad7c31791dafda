/*
 * Steam lobby list panel: opening it subscribes to the browser's OnResults and asks for a refresh.
 * Each result set destroys the old rows and builds one row per lobby, whose button joins that
 * lobby through Steam matchmaking.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class SteamLobbyListUI : MonoBehaviour
    {
        [Header("Hookups")]
        public SteamLobbyBrowser browser;
        public Transform contentRoot;
        public LobbyRowUI rowPrefab;
        public Button refreshButton;
        readonly List<LobbyRowUI> _rows = new List<LobbyRowUI>();

        void Awake()
        {
            // The lambda reads browser at click time, so a browser assigned after Awake is still
            // used.
            if (refreshButton)
                refreshButton.onClick.AddListener(() => browser?.RefreshNow());
        }

        void OnEnable()
        {
            if (browser != null)
            {
                browser.OnResults += Rebuild;
                browser.RefreshNow();  // manual refresh—just call RefreshNow when opening this panel
            }
        }

        void OnDisable()
        {
            // Unsubscribes on disable so a hidden panel does not rebuild, and enabling it again
            // does not add a second handler.
            if (browser != null) browser.OnResults -= Rebuild;
        }

        void Rebuild(IReadOnlyList<SteamLobbyBrowser.LobbyInfo> results)
        {
            foreach (Transform child in contentRoot) Destroy(child.gameObject);
            _rows.Clear();

            foreach (var info in results)
            {
                var row = Instantiate(rowPrefab, contentRoot);
                row.Bind(info.name, info.cur, info.max, () => Join(info.lobbyId));
                _rows.Add(row);
            }
        }

        void Join(CSteamID lobbyId)
        {
            SteamMatchmaking.JoinLobby(lobbyId);
        }
    }
}
