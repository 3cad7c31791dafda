/*
 * Client-side tag on a spawned object that holds the network id and prefab id it was created with;
 * NetworkSpawnClient fills it through Init.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ClientNetObjectLink : MonoBehaviour
    {
        public uint NetId { get; private set; }
        public ushort PrefabId { get; private set; }

        public void Init(uint netId, ushort prefabId)
        {
            NetId = netId;
            PrefabId = prefabId;
        }
    }
}
