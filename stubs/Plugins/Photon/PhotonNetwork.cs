// Stand-in for Photon PUN classic's PhotonNetwork (one local client in process, rooms kept locally, no network), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static NetworkingPeer networkingPeer = new NetworkingPeer();
    public static PhotonPlayer player = new PhotonPlayer(true, "");
    public static bool automaticallySyncScene;
    public static Room room { get; private set; }
    public static bool insideLobby { get; private set; }

    internal enum Step { Disconnected, ToNameServer, NameServer, ToMaster, Master, Joining, Joined, Leaving }
    internal static Step State;
    /// <summary>The rooms the (local) server holds, by name.</summary>
    internal static readonly Dictionary<string, Room> Rooms = new Dictionary<string, Room>();

    public static bool connected => State > Step.ToNameServer;
    public static bool inRoom => State == Step.Joined;
    public static ServerConnection Server =>
        State >= Step.Joined ? ServerConnection.GameServer : State == Step.NameServer || State == Step.ToMaster ? ServerConnection.NameServer : ServerConnection.MasterServer;
    public static PhotonPlayer masterClient => room?.master;
    public static PhotonPlayer[] playerList => room != null ? room.players.ToArray() : new[] { player };

    /// <summary>
    /// Returns the fixed ping of the current region from the stub's region table, not a measured
    /// round trip time as PUN's GetPing does; it gives 0 when not connected or when no region is
    /// set.
    /// </summary>
    public static int GetPing() => connected ? networkingPeer.AvailableRegions?.Find(r => r.Code == networkingPeer.CloudRegion)?.Ping ?? 0 : 0;

    public static bool ConnectUsingSettings(string gameVersion)
    {
        networkingPeer.SetApp(PhotonServerSettings.AppID, gameVersion);
        return networkingPeer.ConnectToNameServer();
    }

    public static void Disconnect()
    {
        if (State == Step.Disconnected) return;
        bool wasInRoom = room != null;
        if (wasInRoom) Exit();
        State = Step.Disconnected;
        insideLobby = false;
        PluginLoop.Later(() =>
        {
            if (wasInRoom) Send("OnLeftRoom");
            Send("OnDisconnectedFromPhoton");
        });
    }

    public static bool JoinLobby()
    {
        if (State != Step.Master) return false;
        Later(Step.Master, () => { insideLobby = true; Send("OnJoinedLobby"); });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (State != Step.Master) return false;
        State = Step.Joining;
        Later(Step.Joining, () =>
        {
            if (roomName != null && Rooms.ContainsKey(roomName))
            {
                State = Step.Master;
                Send("OnPhotonCreateRoomFailed", (short)32766, "A game with the specified id already exist.");
                return;
            }
            Enter(new Room(roomName ?? Guid.NewGuid().ToString(), (roomOptions ?? new RoomOptions()).MaxPlayers));
            Send("OnCreatedRoom");
            Send("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (State != Step.Master) return false;
        State = Step.Joining;
        Later(Step.Joining, () =>
        {
            Rooms.TryGetValue(roomName ?? "", out Room r);
            if (r == null || !r.IsOpen || r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers)
            {
                State = Step.Master;
                Send("OnPhotonJoinRoomFailed", r == null ? (short)32758 : !r.IsOpen ? (short)32764 : (short)32765,
                    r == null ? "Game does not exist" : !r.IsOpen ? "Game closed" : "Game full");
                return;
            }
            Enter(r);
            Send("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>The room stays readable until the leave completes on a later frame; then the client is back on the master server.</summary>
    public static bool LeaveRoom()
    {
        if (State != Step.Joined) return false;
        State = Step.Leaving;
        Later(Step.Leaving, () =>
        {
            Exit();
            State = Step.ToMaster;
            Send("OnLeftRoom");
            Later(Step.ToMaster, () => { State = Step.Master; Send("OnConnectedToMaster"); });
        });
        return true;
    }

    /// <summary>
    /// Only loads the scene: unlike PUN's LoadLevel, it neither pauses the message queue nor puts
    /// the level into the room for other clients when automaticallySyncScene is set.
    /// </summary>
    public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

    /// <summary>Others are remote (recorded for the host); All and MasterClient (when local) come back to this client on a later frame.</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        var to = options?.Receivers ?? ReceiverGroup.Others;
        bool local = to == ReceiverGroup.All || to == ReceiverGroup.MasterClient && player.IsMasterClient;
        // Nothing goes over a network: events meant for other players are only added to
        // PhotonHost.SentToOthers, where PUN would pass them through the server.
        if (to != ReceiverGroup.MasterClient || !local)
            PhotonHost.SentToOthers.Add(new PhotonHost.Sent(null, null, eventCode, eventContent, to == ReceiverGroup.All ? PhotonTargets.All : to == ReceiverGroup.Others ? PhotonTargets.Others : PhotonTargets.MasterClient));
        if (local) Later(Step.Joined, () => OnEventCall?.Invoke(eventCode, eventContent, player.ID));
        return true;
    }

    internal static void Later(Step expected, Action action) => PluginLoop.Later(() => { if (State == expected) action(); });

    /// <summary>Connects to the master server of the preferred region (else the fastest), as PUN's best-region hosting does after the name server.</summary>
    internal static void ToRegionMaster()
    {
        var regions = networkingPeer.AvailableRegions;
        var best = PhotonHandler.BestRegionCodeInPreferences;
        if (!regions.Exists(r => r.Code == best)) PhotonHandler.BestRegionCodeInPreferences = best = regions.OrderBy(r => r.Ping).First().Code;
        networkingPeer.CloudRegion = best;
        State = Step.ToMaster;
        Later(Step.ToMaster, () => { State = Step.Master; Send("OnConnectedToMaster"); });
    }

    static void Enter(Room r)
    {
        r.Add(player);
        room = r;
        Rooms[r.Name] = r;
        insideLobby = false;
        State = Step.Joined;
    }

    static void Exit()
    {
        room.Remove(player);
        if (room.PlayerCount == 0) Rooms.Remove(room.Name);
        room = null;
        player.ID = -1;
    }

    /// <summary>PUN's callbacks: the message goes by name to every active GameObject that has a MonoBehaviour; two or more arguments go as one object[].</summary>
    internal static void Send(string method, params object[] args)
    {
        var targets = new HashSet<GameObject>();
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>()) targets.Add(mb.gameObject);
        foreach (var go in targets)
        {
            if (!go) continue;
            try { go.SendMessage(method, args.Length == 0 ? null : args.Length == 1 ? args[0] : args, SendMessageOptions.DontRequireReceiver); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static void Reset()
    {
        OnEventCall = null;
        PhotonServerSettings = new ServerSettings();
        networkingPeer = new NetworkingPeer();
        player = new PhotonPlayer(true, "");
        automaticallySyncScene = insideLobby = false;
        room = null;
        State = Step.Disconnected;
        Rooms.Clear();
    }
}
