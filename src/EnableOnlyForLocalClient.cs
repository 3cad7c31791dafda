using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Place this component on the controller prefabs.
    /// This class ensures that only the local player client will control the movement of his player character.
    /// </summary>
    public class EnableOnlyForLocalClient : MonoBehaviour
    {
        void Awake()
        {
            // This is checked once in Awake. A controller created before the client connects stays
            // inactive after connecting.
            if (NetworkManager.Singleton == null ||
                NetworkManager.Singleton.Client == null ||
                !NetworkManager.Singleton.Client.IsConnected)
            {
                gameObject.SetActive(false);   // no networking -> default to offline
                return;
            }

            ushort myId = NetworkManager.Singleton.Client.Id;
            // Find the ClientPlayer that should own this controller
            var owner = GetComponentInParent<ClientPlayer>();

            // Ownership is a reference match with the ClientPlayer registered under this client's
            // id. A controller with no ClientPlayer parent is always disabled.
            bool mine = owner != null && ClientPlayer.list.TryGetValue(myId, out var local) && owner == local;
            if (!mine) gameObject.SetActive(false);
        }
    }
}
