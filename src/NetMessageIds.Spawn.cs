namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// These ids share one numeric space with the ids of other message enums. Ranges must not
    /// overlap between enums sent in the same direction.
    /// </summary>
    public enum ObjClientToServerId : ushort
    {
        RequestSpawnSnapshot = 1500,
    }

    public enum ObjServerToClientId : ushort
    {
        // Spawning shared objects
        SpawnObject = 1000,
        DespawnObject = 1001,
        SnapshotDone = 1002,

        // Private coins for local player
        PlayerCoinUpdateSelf = 1003,

        // Leaderboards
        LeaderboardSnapshot = 1010,       // snapshot of current scores
        PlayerCoinPublicUpdate = 1011     // server broadcast when someone's coins change
    }
}
