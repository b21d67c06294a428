// Host-side control of the Photon PUN stand-in: the other players and the server (start/ and tests only; the game never calls it).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

public static class PhotonHost
{
    /// <summary>An RPC (View and Rpc set; Content = its arguments) or an event (EventCode, Content) that reached other players.</summary>
    public record Sent(PhotonView View, string Rpc, byte EventCode, object Content, PhotonTargets Targets);

    public static readonly List<Sent> SentToOthers = new List<Sent>();

    /// <summary>A remote player joins the local client's room now; OnPhotonPlayerConnected arrives on the next frame.</summary>
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable properties = null)
    {
        var room = PhotonNetwork.room ?? throw new InvalidOperationException("The local client is not in a room.");
        var p = new PhotonPlayer(false, nickName);
        if (properties != null) p.CustomProperties.Merge(properties);
        room.Add(p);
        PluginLoop.Later(() => PhotonNetwork.Send("OnPhotonPlayerConnected", p));
        return p;
    }

    /// <summary>A remote player leaves the local client's room; OnPhotonPlayerDisconnected (and OnMasterClientSwitched) arrive on the next frame.</summary>
    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        var room = PhotonNetwork.room;
        if (room == null || player.IsLocal || !room.players.Contains(player)) return;
        bool switched = room.Remove(player);
        PluginLoop.Later(() =>
        {
            PhotonNetwork.Send("OnPhotonPlayerDisconnected", player);
            if (switched) PhotonNetwork.Send("OnMasterClientSwitched", room.master);
        });
    }

    /// <summary>Creates a room held by a remote master client, so the local client can join it; returns that master.</summary>
    public static PhotonPlayer CreateRemoteRoom(string name, byte maxPlayers = 2, Hashtable properties = null, string masterNickName = "remote")
    {
        var room = new Room(name, maxPlayers);
        if (properties != null) room.CustomProperties.Merge(properties);
        var master = new PhotonPlayer(false, masterNickName);
        room.Add(master);
        PhotonNetwork.Rooms[name] = room;
        return master;
    }

    /// <summary>A remote player's RPC reaches the view on the next frame.</summary>
    public static void RPC(PhotonView view, string methodName, PhotonPlayer sender, params object[] args) =>
        PluginLoop.Later(() => { if (view) view.Execute(methodName, args, sender); });

    /// <summary>A remote player's event reaches PhotonNetwork.OnEventCall on the next frame.</summary>
    public static void RaiseEvent(PhotonPlayer sender, byte eventCode, object content) =>
        PluginLoop.Later(() => PhotonNetwork.OnEventCall?.Invoke(eventCode, content, sender.ID));

    /// <summary>The remote master client loaded a scene: with automaticallySyncScene the local client follows.</summary>
    public static void MasterLoadedLevel(string sceneName)
    {
        if (PhotonNetwork.automaticallySyncScene && PhotonNetwork.inRoom && !PhotonNetwork.player.IsMasterClient) SceneManager.LoadScene(sceneName);
    }

    /// <summary>Disconnected, no rooms, a fresh local player, nothing recorded.</summary>
    public static void Reset()
    {
        PhotonNetwork.Reset();
        SentToOthers.Clear();
    }
}
