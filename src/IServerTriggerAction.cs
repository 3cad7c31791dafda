/*
 * Declares the callbacks an object implements to react when a collider enters or leaves a
 * server-side trigger.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public interface IServerTriggerAction
    {
        void OnServerTriggerEnter(Collider other, NetworkSpawnLink link);
        void OnServerTriggerExit(Collider other, NetworkSpawnLink link);
    }
}
