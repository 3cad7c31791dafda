/*
 * Periodically spawns a networked prefab at random positions around a center while this instance's
 * server is running. OnEnable and Update start a single SpawnLoop coroutine once the server is up,
 * and Update stops it again when the server stops. Before each spawn the loop checks the total and
 * alive limits, then waits the interval. Each successful spawn's net id is kept in _aliveNetIds.
 * DespawnAfter removes an id when its lifetime ends, and PruneAliveMissing drops ids the spawn
 * server no longer reports as spawned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class AutoSpawnerEvery2s : MonoBehaviour
    {
        [Header("Spawn Settings")]
        [Tooltip("Unique ushort ID defined in your NetworkSpawnRegistry entries.")]
        public ushort prefabId = 100;

        [Tooltip("Seconds between spawns (default 2.0).")]
        public float intervalSeconds = 2f;

        [Tooltip("Size of the box area used for random positions (X,Z used). Y is fixed by spawnY.")]
        public Vector3 boxSize = new Vector3(10f, 0f, 10f);

        [Tooltip("Fixed Y height for spawned objects.")]
        public float spawnY = 1f;

        [Tooltip("Delay before the first spawn.")]
        public float startDelaySeconds = 0f;

        /// <summary>
        /// At 0 or less, spawns stay until something else despawns them, and they still count
        /// toward maxAlive until pruned.
        /// </summary>
        [Tooltip("If > 0, auto-despawn each spawn after this many seconds.")]
        public float lifetimeSeconds = 0f;

        [Header("Rotation")]
        [Tooltip("If true, spawns with a random yaw (Y-axis).")]
        public bool randomYawOnly = true;

        [Tooltip("If true (and randomYawOnly is false), spawns with a fully random rotation.")]
        public bool randomFullRotation = false;

        [Header("Limits")]
        [Tooltip("If > 0, will not exceed this many alive spawns at once.")]
        public int maxAlive = 0;

        [Tooltip("If > 0, total number of spawns before stopping.")]
        public int maxTotal = 0;

        [Header("Spawn Area (Optional)")]
        [Tooltip("Center of the spawn area. If null, uses this transform.")]
        public Transform areaCenter;

        /// <summary>
        /// Handle of the running SpawnLoop; null means no loop is running, which is how
        /// TryStartLoop avoids starting a second one.
        /// </summary>
        private Coroutine _loop;
        /// <summary>
        /// Net ids this spawner believes are still alive; they are used only for the maxAlive
        /// check.
        /// </summary>
        private readonly List<uint> _aliveNetIds = new();
        private int _totalSpawned = 0;

        private void OnEnable() => TryStartLoop();
        private void OnDisable() => StopLoop();

        private void Update()
        {
            // Update polls because the server can start after OnEnable, so the loop follows the
            // server's running state frame by frame.
            if (_loop == null) TryStartLoop();
            if (_loop != null && !IsServerRunning()) StopLoop();
        }

        private void TryStartLoop()
        {
            if (_loop != null) return;
            if (!IsServerRunning()) return;
            _loop = StartCoroutine(SpawnLoop());
        }

        private void StopLoop()
        {
            if (_loop != null)
            {
                StopCoroutine(_loop);
                _loop = null;
            }
        }

        private bool IsServerRunning()
        {
            return NetworkManager.Singleton != null
                   && NetworkManager.Singleton.Server != null
                   && NetworkManager.Singleton.Server.IsRunning;
        }

        private IEnumerator SpawnLoop()
        {
            if (startDelaySeconds > 0f)
                yield return new WaitForSeconds(startDelaySeconds);

            // The wait is built once, so a change to intervalSeconds takes effect only when the
            // loop restarts; non-positive values fall back to 2 seconds.
            var wait = new WaitForSeconds(intervalSeconds > 0f ? intervalSeconds : 2f);

            while (IsServerRunning())
            {
                if (CanSpawnAnother())
                    SpawnOne();

                // A skipped spawn still waits a full interval before the next attempt.
                yield return wait;
            }
        }

        private bool CanSpawnAnother()
        {
            // _totalSpawned counts only successful spawns and never goes down, so despawns do not
            // free total quota.
            if (maxTotal > 0 && _totalSpawned >= maxTotal) return false;
            if (maxAlive > 0 && _aliveNetIds.Count >= maxAlive)
            {
                // Pruning runs only when the cap looks reached, so IsSpawned is queried only then;
                // e.g. with maxAlive 3 and one of three ids despawned elsewhere, 2 remain and a
                // spawn is allowed.
                PruneAliveMissing();
                if (_aliveNetIds.Count >= maxAlive) return false;
            }
            return true;
        }

        private void SpawnOne()
        {
            var pos = GetRandomSpawnPosition();
            var rot = GetSpawnRotation();

            if (NetworkSpawnServer.Instance == null)
            {
                Debug.LogWarning("[AutoSpawnerEvery2s] NetworkSpawnServer.Instance is null; cannot spawn.");
                return;
            }

            uint netId = NetworkSpawnServer.Instance.Spawn(prefabId, pos, rot);
            // A zero net id is treated as a failed spawn and is neither tracked nor counted.
            if (netId == 0u) return;

            _aliveNetIds.Add(netId);
            _totalSpawned++;

            if (lifetimeSeconds > 0f)
                StartCoroutine(DespawnAfter(netId, lifetimeSeconds));
        }

        private IEnumerator DespawnAfter(uint netId, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(netId);
            // The id is removed even when no spawn server was found, so the alive count cannot
            // stay stuck on it.
            _aliveNetIds.Remove(netId);
        }

        private void PruneAliveMissing()
        {
            // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = _aliveNetIds.Count - 1; i >= 0; i--)
                if (!NetworkSpawnServer.Instance.IsSpawned(_aliveNetIds[i])) _aliveNetIds.RemoveAt(i);
        }

        private Vector3 GetRandomSpawnPosition()
        {
            var center = areaCenter != null ? areaCenter : transform;

            // Max clamps a negative size to zero, which puts spawns on the center line of that
            // axis; e.g. boxSize.x 10 gives X offsets from -5 to 5.
            float halfX = Mathf.Max(0f, boxSize.x * 0.5f);
            float halfZ = Mathf.Max(0f, boxSize.z * 0.5f);

            float rx = Random.Range(-halfX, halfX);
            float rz = Random.Range(-halfZ, halfZ);

            var p = center.position;
            // Only the center's X and Z are used, and the box's Y size is ignored; height always
            // comes from spawnY.
            return new Vector3(p.x + rx, spawnY, p.z + rz);
        }

        private Quaternion GetSpawnRotation()
        {
            // randomYawOnly takes priority over randomFullRotation; with both off the rotation is
            // identity.
            if (randomYawOnly)
            {
                float yaw = Random.Range(0f, 360f);
                return Quaternion.Euler(0f, yaw, 0f);
            }
            if (randomFullRotation)
                return Random.rotation;

            return Quaternion.identity;
        }
    }
}
