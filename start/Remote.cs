using System.Linq;
using ExitGames.Client.Photon;
using LitJson;
using Server;
using UnityEngine;

/// <summary>
/// The other player of an online match, played by the host (start and tests): a backend account whose
/// client acts through the backend and the Photon stand-in's host API. Also the backend's clock events.
/// </summary>
public static class Remote
{
    public static Backend Server;
    public static Account Account;
    public static PhotonPlayer Player;
    static JsonData room;

    static Car Car => Account.Cars.Values.First();

    /// <summary>Whether the backend opened the room of its random match for it (ours otherwise).</summary>
    static bool Hosts => room["room"].ToString().StartsWith(Account.Id + "_");

    /// <summary>The other player taps random match (type 1 = king of the hill): it hosts the room the backend opens, or joins ours.</summary>
    public static void RandomMatch(string name, int type = 0)
    {
        Account = Server.Accounts.FirstOrDefault(a => a.Name == name) ?? Server.NewAccount("email");
        Account.Name = name;
        Account.Session ??= name;
        var d = new JsonData();
        d["car"] = Car.Id.ToString();
        d["v"] = GameSettings.GameVersion;
        d["r"] = BattlesList.CloudRegion.ToString();
        d["t"] = type;
        Server.As(Account, "game/set_region/", d);
        room = Server.As(Account, "game/random/", d);
        var props = new Hashtable { ["car"] = Car.Id.ToString() };
        if (Hosts)
        {
            Player = PhotonHost.CreateRemoteRoom(room["room"].ToString(), 2, new Hashtable { ["id"] = (int)room["id"] }, name);
            Player.CustomProperties["car"] = props["car"];
            new GameObject("RemoteHost", typeof(Refresher)).GetComponent<Refresher>().room = room;
        }
        else
            Player = PhotonHost.AddRemotePlayer(name, props);
    }

    /// <summary>It hosts the room we joined: its client closes the offer with our car and loads the match (scene sync brings us).</summary>
    public static void LoadMatch()
    {
        var d = new JsonData();
        d["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
        d["car"] = PhotonNetwork.player.CustomProperties["car"].ToString();
        Server.As(Account, "game/close/", d);
        PhotonHost.MasterLoadedLevel("War");
    }

    /// <summary>In the War scene: the other player's car (the InstantiateVehicle RPC it sends to all).</summary>
    public static void SendCar() =>
        PhotonHost.RPC(View, "InstantiateVehicle", Player, Car.Data.ToJson(), Car.Flag ?? "", Player);

    /// <summary>Its cars are built: it answers OnReady, and as master starts the match.</summary>
    public static void Ready()
    {
        PhotonHost.RPC(View, "OnReady", Player);
        if (Player.IsMasterClient) PhotonHost.RPC(View, "StartMatch", Player);
        new GameObject("RemoteClient", typeof(Heartbeat));
    }

    /// <summary>It wins (we gave up or fell): its client reports the match as MatchController does for the winner.</summary>
    public static void Win()
    {
        var d = new JsonData();
        d["t"] = false;
        d["w"] = Hosts ? 0 : 1;
        d["id"] = room["id"].ToString();
        Server.As(Account, "game/win/", d);
    }

    public static void Leave()
    {
        PhotonHost.RemoveRemotePlayer(Player);
        Player = null;
    }

    /// <summary>A king-of-the-hill round of this level began (over: ended) minutes ago; clients read it at login.</summary>
    public static void HillRound(int level, bool over = false) => Server.HillRoundNow(level, over);

    public static void EndMonth() => Server.EndMonth();

    /// <summary>The other client's activity ping in a match, every second while it is there.</summary>
    class Heartbeat : MonoBehaviour
    {
        void Start() => InvokeRepeating(nameof(Beat), 0, 1);

        void Beat()
        {
            if (Player != null) PhotonHost.RPC(View, "OnSetLastActivity", Player);
        }
    }

    /// <summary>Its client refreshes the room it hosts every BattlesRefreshFrequency until it leaves or the room closes.</summary>
    class Refresher : MonoBehaviour
    {
        public JsonData room;

        void Start() => InvokeRepeating(nameof(Refresh), GameSettings.BattlesRefreshFrequency, GameSettings.BattlesRefreshFrequency);

        void Refresh()
        {
            if (Player == null || Server.As(Account, "game/update_room/", room)["r"].ToString() != "1")
                Destroy(gameObject);
        }
    }

    static PhotonView View => Object.FindObjectOfType<MatchController>().photonView;
}
