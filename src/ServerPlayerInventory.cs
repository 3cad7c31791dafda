using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// How many of each placeable prefab id a player holds, kept on the server.
    /// </summary>
    public class ServerPlayerInventory : MonoBehaviour
    {
        private readonly Dictionary<ushort, int> _counts = new Dictionary<ushort, int>();

        public void Add(ushort prefabId, int amount)
        {
            _counts.TryGetValue(prefabId, out int count);
            _counts[prefabId] = count + amount;
        }

        public int GetCount(ushort prefabId)
        {
            return _counts.TryGetValue(prefabId, out int count) ? count : 0;
        }
    }
}
