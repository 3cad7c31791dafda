/*
 * Asset that maps ushort prefab ids to a pair of client-side and server-side prefabs. The lookup
 * dictionary is built lazily on the first TryGet call and then reused, so later edits to entries
 * are not picked up by an existing map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [CreateAssetMenu(fileName = "NetworkSpawnRegistry", menuName = "Net/Spawn Registry")]
    public class NetworkSpawnRegistry : ScriptableObject
    {
        [System.Serializable]
        public class Entry
        {
            [Tooltip("Unique ushort ID for this prefab type")]
            public ushort prefabId;

            [Header("Prefabs")]
            public GameObject prefabClient;
            public GameObject prefabServer;
        }

        public List<Entry> entries = new();

        /// <summary>
        /// Null until the first lookup builds it from entries.
        /// </summary>
        private Dictionary<ushort, Entry> map;

        private void BuildMapIfNeeded()
        {
            if (map != null) return;
            map = new Dictionary<ushort, Entry>();
            foreach (var e in entries)
            {
                // With duplicate ids the first entry in the list wins and later ones are skipped.
                if (!map.ContainsKey(e.prefabId))
                    map.Add(e.prefabId, e);
            }
        }

        public bool TryGetClientPrefab(ushort id, out GameObject prefab)
        {
            BuildMapIfNeeded();
            if (map.TryGetValue(id, out var e))
            {
                prefab = e.prefabClient;
                // An id whose prefab for this side is unassigned returns false, just like an
                // unknown id.
                return prefab != null;
            }
            prefab = null;
            return false;
        }

        public bool TryGetServerPrefab(ushort id, out GameObject prefab)
        {
            BuildMapIfNeeded();
            if (map.TryGetValue(id, out var e))
            {
                prefab = e.prefabServer;
                return prefab != null;
            }
            prefab = null;
            return false;
        }
    }
}
