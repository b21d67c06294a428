// Stand-in for Photon PUN classic's players, rooms, regions and connection types (ExitGames.Client.Photon included), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { TryGetValue(key, out object value); return value; }
            set { base[key] = value; }
        }

        /// <summary>Merges the given properties; a null value removes its key, as PUN's property updates do.</summary>
        internal void Merge(Hashtable properties)
        {
            foreach (var kv in properties)
                if (kv.Value == null) Remove(kv.Key); else base[kv.Key] = kv.Value;
        }
    }
}

public class PhotonPlayer
{
    public int ID { get; internal set; } = -1;
    public readonly bool IsLocal;
    public string NickName { get; set; }
    public object TagObject;
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();
    public bool IsMasterClient => PhotonNetwork.masterClient == this;

    internal PhotonPlayer(bool isLocal, string nickName)
    {
        IsLocal = isLocal;
        NickName = nickName;
    }

    /// <summary>
    /// expectedValues and webForward are ignored here, so the merge always happens.
    /// </summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        CustomProperties.Merge(propertiesToSet);
        if (PhotonNetwork.room != null)
            PluginLoop.Later(() => PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", this, propertiesToSet));
    }
}

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal PhotonPlayer master;
    int lastActorNumber;

    internal Room(string name, byte maxPlayers)
    {
        Name = name;
        MaxPlayers = maxPlayers;
    }

    public string Name { get; }
    public byte MaxPlayers { get; set; }
    public int PlayerCount => players.Count;
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();

    /// <summary>
    /// expectedValues and webForward are ignored and the merge always happens, whereas PUN applies
    /// the change on the server only while the expected values still match.
    /// </summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        CustomProperties.Merge(propertiesToSet);
        PluginLoop.Later(() => PhotonNetwork.Send("OnPhotonCustomRoomPropertiesChanged", propertiesToSet));
    }

    internal void Add(PhotonPlayer p)
    {
        p.ID = ++lastActorNumber;
        players.Add(p);
        if (master == null) master = p;
    }

    /// <summary>Returns whether the master client changed (to the remaining player with the lowest ID).</summary>
    internal bool Remove(PhotonPlayer p)
    {
        players.Remove(p);
        if (master != p) return false;
        master = players.OrderBy(x => x.ID).FirstOrDefault();
        return true;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby { }

public class RaiseEventOptions
{
    public ReceiverGroup Receivers;
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum CloudRegionCode { eu, us, asia, jp, none, au, usw, sa, kr }

public enum DisconnectCause { DisconnectByServer, DisconnectByClientTimeout, ExceptionOnConnect, InvalidRegion, MaxCcuReached }

public class Region
{
    public CloudRegionCode Code;
    public int Ping;
}

public class ServerSettings
{
    public string AppID = "";
}

public class NetworkingPeer
{
    /// <summary>Fixed region list with fixed pings (ms), in code order; the name server hands it out.</summary>
    static readonly (CloudRegionCode code, int ping)[] regions =
    {
        (CloudRegionCode.eu, 35), (CloudRegionCode.us, 110), (CloudRegionCode.asia, 190), (CloudRegionCode.jp, 210),
        (CloudRegionCode.au, 280), (CloudRegionCode.usw, 140), (CloudRegionCode.sa, 230), (CloudRegionCode.kr, 200),
    };

    public List<Region> AvailableRegions { get; private set; }
    public CloudRegionCode CloudRegion { get; internal set; } = CloudRegionCode.none;
    public string AppId { get; private set; }
    public string AppVersion { get; private set; }

    public void SetApp(string appId, string gameVersion)
    {
        AppId = appId;
        AppVersion = gameVersion;
    }

    /// <summary>On a later frame: the name server lists the regions, then the client goes on to a region's master server.</summary>
    public bool ConnectToNameServer()
    {
        if (PhotonNetwork.State != PhotonNetwork.Step.Disconnected) return false;
        PhotonNetwork.State = PhotonNetwork.Step.ToNameServer;
        PhotonNetwork.Later(PhotonNetwork.Step.ToNameServer, () =>
        {
            PhotonNetwork.State = PhotonNetwork.Step.NameServer;
            // The regions and their pings come from the fixed table, not from the name server and
            // real pinging as in PUN.
            AvailableRegions = regions.Select(r => new Region { Code = r.code, Ping = r.ping }).ToList();
            PhotonNetwork.Send("OnConnectedToPhoton");
            if (PhotonNetwork.State == PhotonNetwork.Step.NameServer) PhotonNetwork.ToRegionMaster();
        });
        return true;
    }
}

public class PhotonHandler : MonoBehaviour
{
    public static PhotonHandler SP
    {
        get
        {
            var h = PluginLoop.Self.GetComponent<PhotonHandler>();
            return h ? h : PluginLoop.Self.gameObject.AddComponent<PhotonHandler>();
        }
    }

    /// <summary>Kept in PlayerPrefs, as PUN keeps it.</summary>
    public static CloudRegionCode BestRegionCodeInPreferences
    {
        get => Enum.TryParse(PlayerPrefs.GetString("PUNCloudBestRegion", ""), out CloudRegionCode code) ? code : CloudRegionCode.none;
        set => PlayerPrefs.SetString("PUNCloudBestRegion", value.ToString());
    }

    /// <summary>Waits for the region list, then stores the fastest region as the preference (the pings are fixed).</summary>
    public IEnumerator PingAvailableRegionsCoroutine(bool connectToBest)
    {
        while (PhotonNetwork.networkingPeer.AvailableRegions == null && PhotonNetwork.State != PhotonNetwork.Step.Disconnected) yield return null;
        var regions = PhotonNetwork.networkingPeer.AvailableRegions;
        if (regions == null) yield break;
        // connectToBest is ignored: this only stores the preference and never connects, unlike
        // PUN's coroutine, which goes on to the best region when it is true.
        BestRegionCodeInPreferences = regions.OrderBy(r => r.Ping).First().Code;
    }
}
