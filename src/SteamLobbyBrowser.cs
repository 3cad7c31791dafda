/*
 * Queries Steam for lobbies and turns each match into a LobbyInfo with name, member count,
 * capacity and owner. RefreshNow adds the version and count filters and sends the request. The
 * answer arrives in OnMatchList through the CallResult, which refills the shared _results list and
 * passes it to OnResults. With autoRefresh on, a coroutine started on enable calls RefreshNow
 * every refreshInterval seconds, at most once a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class SteamLobbyBrowser : MonoBehaviour
    {
        [Header("Filters")]
        public bool matchAppVersion = true;
        public string versionKey = "ver";
        /// <summary>
        /// Passed to Steam as the result count filter on every request.
        /// </summary>
        public int maxResults = 50;

        [Header("Auto Refresh")]
        public bool autoRefresh = true;
        public float refreshInterval = 5f;

        /// <summary>
        /// Listeners get the same list object as LastResults, which is cleared and refilled on the
        /// next answer, so a stored reference changes under them.
        /// </summary>
        public Action<IReadOnlyList<LobbyInfo>> OnResults;

        CallResult<LobbyMatchList_t> _matchList;
        Coroutine _loop;
        List<LobbyInfo> _results = new();
        public IReadOnlyList<LobbyInfo> LastResults => _results;

        void OnEnable()
        {
            _matchList = CallResult<LobbyMatchList_t>.Create(OnMatchList);
            if (autoRefresh) _loop = StartCoroutine(AutoLoop());
        }

        void OnDisable()
        {
            if (_loop != null) StopCoroutine(_loop);
            _loop = null;
        }

        public void RefreshNow()
        {
            // Steam's lobby list filters apply only to the next RequestLobbyList call, so they are
            // added again on every refresh.
            if (matchAppVersion)
            {
                SteamMatchmaking.AddRequestLobbyListStringFilter(versionKey, Application.version, ELobbyComparison.k_ELobbyComparisonEqual);
            }
            SteamMatchmaking.AddRequestLobbyListResultCountFilter(maxResults);

            SteamAPICall_t call = SteamMatchmaking.RequestLobbyList();
            // Setting the CallResult again replaces any request still pending, so only the latest
            // query's results arrive. It is made here when OnEnable has not run yet.
            _matchList ??= CallResult<LobbyMatchList_t>.Create(OnMatchList);
            _matchList.Set(call);
        }

        IEnumerator AutoLoop()
        {
            // The interval is at least 1 second; e.g. refreshInterval 0.5 still refreshes once a
            // second.
            var wait = new WaitForSeconds(Mathf.Max(1f, refreshInterval));
            // Runs until OnDisable stops the coroutine.
            while (true)
            {
                RefreshNow();
                yield return wait;
            }
        }

        void OnMatchList(LobbyMatchList_t cb, bool failed)
        {
            _results.Clear();
            // On failure, listeners are still called, with an empty list.
            if (failed)
            {
                OnResults?.Invoke(_results);
                return;
            }

            // Lobbies are read by index, from 0 to m_nLobbiesMatching minus 1, out of the list
            // Steam just returned.
            for (int i = 0; i < (int)cb.m_nLobbiesMatching; i++)
            {
                var id = SteamMatchmaking.GetLobbyByIndex(i);
                var owner = SteamMatchmaking.GetLobbyOwner(id);

                string name = SteamMatchmaking.GetLobbyData(id, "name");
                // A lobby with no published name shows its owner's persona name instead.
                if (string.IsNullOrWhiteSpace(name)) name = SteamFriends.GetFriendPersonaName(owner);

                string cur = SteamMatchmaking.GetLobbyData(id, "cur");           // players currently in lobby
                string max = SteamMatchmaking.GetLobbyData(id, "max");           // lobby capacity (string)

                // Lobbies that never published counts get "?" rather than an empty string.
                if (string.IsNullOrEmpty(max))
                {
                    max = "?";
                }
                if(string.IsNullOrEmpty(cur))
                {
                    cur = "?";
                }
                _results.Add(new LobbyInfo
                {
                    lobbyId = id,
                    name = name,
                    cur = cur,
                    max = max,
                    owner = owner
                });
            }

            OnResults?.Invoke(_results);
        }

        /// <summary>
        /// cur and max stay the strings published by the host and may be "?", so they must be
        /// parsed before any arithmetic.
        /// </summary>
        public class LobbyInfo
        {
            public CSteamID lobbyId;
            public string name;
            public string cur;
            public string max;
            public CSteamID owner;
        }
    }
}
