// Stand-in for Steamworks.NET and Steam, whose client and servers can't be had here: lobbies are
// kept as files on this machine (one folder a lobby, under STEAM_STUB_LOBBIES, default
// <temp>/steam-stub-lobbies), so that a hosting process and a joining process see the same lobbies.
// A lobby whose owning process has ended is not listed, and a member whose process has ended is not
// counted. The local user is one per process; its persona name is STEAM_STUB_PERSONA, default the OS
// user name. Results and callbacks are delivered at once.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public static readonly CSteamID Nil = new();

        public bool IsValid() => m_SteamID != 0;

        public override string ToString() => m_SteamID.ToString();
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }

    public enum ELobbyComparison { k_ELobbyComparisonEqual = 0 }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    /// <summary>A callback registration; it is delivered to for as long as the caller keeps it referenced.</summary>
    public sealed class Callback<T>
    {
        private static readonly List<WeakReference<Callback<T>>> _registered = new();
        private readonly Action<T> _func;

        private Callback(Action<T> func) { _func = func; }

        public static Callback<T> Create(Action<T> func)
        {
            var callback = new Callback<T>(func);
            _registered.Add(new WeakReference<Callback<T>>(callback));
            return callback;
        }

        public void Dispose() => _registered.RemoveAll(r => !r.TryGetTarget(out var callback) || callback == this);

        internal static void Dispatch(T value)
        {
            _registered.RemoveAll(r => !r.TryGetTarget(out _));
            foreach (var reference in _registered.ToArray())
                if (reference.TryGetTarget(out var callback)) callback._func(value);
        }
    }

    public sealed class CallResult<T>
    {
        private static readonly Dictionary<ulong, T> _completed = new();
        private readonly Action<T, bool> _func;

        private CallResult(Action<T, bool> func) { _func = func; }

        public static CallResult<T> Create(Action<T, bool> func) => new(func);

        /// <summary>Delivers the result of that call (calls complete at once).</summary>
        public void Set(SteamAPICall_t call)
        {
            if (_completed.Remove(call.m_SteamAPICall, out var result)) _func(result, false);
        }

        internal static SteamAPICall_t Complete(T result)
        {
            var call = new SteamAPICall_t { m_SteamAPICall = Lobbies.NextNumber() };
            _completed[call.m_SteamAPICall] = result;
            return call;
        }
    }

    public static class Packsize
    {
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    internal static class Lobbies
    {
        internal sealed class Lobby
        {
            public ulong Owner;
            public int OwnerProcess;
            public int Limit;
            public ELobbyType Type;
            public Dictionary<string, string> Data = new();
        }

        private static readonly JsonSerializerOptions _json = new() { IncludeFields = true };
        private static ulong _number;

        internal static string Folder =>
            Environment.GetEnvironmentVariable("STEAM_STUB_LOBBIES") ?? Path.Combine(Path.GetTempPath(), "steam-stub-lobbies");

        internal static ulong NextNumber() => ++_number;

        internal static CSteamID Me => new(76561197960265728UL + (ulong)Environment.ProcessId);

        internal static string MyName => Environment.GetEnvironmentVariable("STEAM_STUB_PERSONA") ?? Environment.UserName;

        private static string LobbyFile(CSteamID lobby) => Path.Combine(Folder, lobby.ToString(), "lobby.json");

        internal static Lobby Read(CSteamID lobby) =>
            File.Exists(LobbyFile(lobby)) ? JsonSerializer.Deserialize<Lobby>(File.ReadAllText(LobbyFile(lobby)), _json) : null;

        internal static void Write(CSteamID lobby, Lobby data) => WriteFile(LobbyFile(lobby), JsonSerializer.Serialize(data, _json));

        /// <summary>Each member writes its own file, "process id, persona name", so no two processes write one file.</summary>
        internal static void Enter(CSteamID lobby) =>
            WriteFile(Path.Combine(Folder, lobby.ToString(), Me + ".member"), Environment.ProcessId + "\n" + MyName);

        internal static string[] Members(CSteamID lobby) =>
            Directory.GetFiles(Path.Combine(Folder, lobby.ToString()), "*.member").Where(f => Alive(int.Parse(File.ReadAllLines(f)[0]))).ToArray();

        internal static bool Alive(int processId)
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                return !process.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporary = path + "." + Environment.ProcessId + ".tmp";
            File.WriteAllText(temporary, text);
            File.Move(temporary, path, true);
        }
    }

    public static class SteamMatchmaking
    {
        private static readonly Dictionary<string, string> _filters = new();
        private static int _resultCount = int.MaxValue;
        private static List<CSteamID> _lastList = new();

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            var lobby = new CSteamID(109775240000000000UL + (ulong)Environment.ProcessId * 1000UL + Lobbies.NextNumber());
            Lobbies.Write(lobby, new Lobbies.Lobby { Owner = Lobbies.Me.m_SteamID, OwnerProcess = Environment.ProcessId, Limit = cMaxMembers, Type = eLobbyType });
            Lobbies.Enter(lobby);
            var created = new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.m_SteamID };
            var call = CallResult<LobbyCreated_t>.Complete(created);
            Callback<LobbyCreated_t>.Dispatch(created);
            Callback<LobbyEnter_t>.Dispatch(new LobbyEnter_t { m_ulSteamIDLobby = lobby.m_SteamID });
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            Lobbies.Enter(steamIDLobby);
            var entered = new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID };
            var call = CallResult<LobbyEnter_t>.Complete(entered);
            Callback<LobbyEnter_t>.Dispatch(entered);
            return call;
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            var lobby = Lobbies.Read(steamIDLobby);
            if (lobby == null) return false;
            lobby.Data[pchKey] = pchValue;
            Lobbies.Write(steamIDLobby, lobby);
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
            Lobbies.Read(steamIDLobby)?.Data.GetValueOrDefault(pchKey) ?? "";

        public static int GetLobbyMemberLimit(CSteamID steamIDLobby) => Lobbies.Read(steamIDLobby)?.Limit ?? 0;

        public static int GetNumLobbyMembers(CSteamID steamIDLobby) => Lobbies.Members(steamIDLobby).Length;

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => new(Lobbies.Read(steamIDLobby)?.Owner ?? 0);

        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType) =>
            _filters[pchKeyToMatch] = pchValueToMatch;

        public static void AddRequestLobbyListResultCountFilter(int cMaxResults) => _resultCount = cMaxResults;

        /// <summary>Lists the public lobbies whose owner is running that pass this request's filters.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            var folder = new DirectoryInfo(Lobbies.Folder);
            _lastList = (folder.Exists ? folder.GetDirectories() : Array.Empty<DirectoryInfo>())
                .Select(d => ulong.TryParse(d.Name, out ulong id) ? new CSteamID(id) : CSteamID.Nil)
                .Select(id => (id, lobby: id.IsValid() ? Lobbies.Read(id) : null))
                .Where(l => l.lobby != null && l.lobby.Type == ELobbyType.k_ELobbyTypePublic && Lobbies.Alive(l.lobby.OwnerProcess)
                            && _filters.All(f => l.lobby.Data.GetValueOrDefault(f.Key) == f.Value))
                .Select(l => l.id).OrderBy(id => id.m_SteamID).Take(_resultCount).ToList();
            _filters.Clear();
            _resultCount = int.MaxValue;
            return CallResult<LobbyMatchList_t>.Complete(new LobbyMatchList_t { m_nLobbiesMatching = (uint)_lastList.Count });
        }

        public static CSteamID GetLobbyByIndex(int iLobby) => iLobby >= 0 && iLobby < _lastList.Count ? _lastList[iLobby] : CSteamID.Nil;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => Lobbies.Me;
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => Lobbies.MyName;

        /// <summary>The name that user is recorded under as a lobby member.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (steamIDFriend.m_SteamID == Lobbies.Me.m_SteamID) return Lobbies.MyName;
            var folder = new DirectoryInfo(Lobbies.Folder);
            var file = folder.Exists ? folder.GetFiles(steamIDFriend + ".member", SearchOption.AllDirectories).FirstOrDefault() : null;
            return file != null ? File.ReadAllLines(file.FullName)[1] : "";
        }
    }
}
