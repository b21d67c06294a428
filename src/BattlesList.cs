/*
 * Runs the battle lobby. It connects to Photon in a preferred cloud region, shows open battle bids
 * listed by a PHP backend, and matches players into two-player rooms that either load the
 * networked "War" scene or, for Standard matches with EnableBot on, start a bot match. OnStart
 * connects and schedules two polls: UpdateOnlineInfo refreshes counts and fills the bid list from
 * a fixed pool of instances, and ListRoomsUpdate keeps the hosted room alive on the backend. A
 * region change while connected disconnects first, and OnDisconnectedFromPhoton reconnects using
 * the static nextRegion. RandomMatch asks the backend for a room; the callback either hosts it or
 * joins someone else's, and the room callbacks then start or cancel the match.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BattlesList : Photon.MonoBehaviour, IAwakeable
{
	public GameObject loading;
	public Text bountyText;
	public Toggle filterToggle;
	public Transform container;
	public BattleBid bidPrefab;

	public GameObject cancelButton;
	public GameObject randomButton;

	public Text roomsCount;
	public Text playerCount;

	public Text regionPlayersCount;
	public Text regionText;
	public Text pingText;
								  
	/// <summary>
	/// Maps backend room ids to the bid instance showing them during the current refresh;
	/// HideAllBids replaces it with an empty dictionary.
	/// </summary>
	private Dictionary<string, BattleBid> bidsList = new Dictionary<string, BattleBid>();
	/// <summary>
	/// The fixed set of bid instances; its size caps how many rooms the list can show.
	/// </summary>
	public List<BattleBid> allBids;
	/// <summary>
	/// Instances from allBids not yet assigned in the current refresh; entries are always taken
	/// from index 0.
	/// </summary>
	private List<BattleBid> bidsPool;
	/// <summary>
	/// Time.timeSinceLevelLoad of the last join or successful backend room update; Update cancels
	/// the match once it is more than BattleExpirationTime old.
	/// </summary>
	private float lastRoomUpdateTime;
	private float roomCreatedTime;
	/// <summary>
	/// True only after the host has written the room's "id" property, which ListRoomsUpdate reads.
	/// </summary>
	private static bool roomReady;
	private static bool waitingForBot;
	/// <summary>
	/// Backend battle id held from CreateMatch until OnJoinedRoom writes it into the room
	/// properties.
	/// </summary>
	private static int battle_id;
	public static CloudRegionCode CloudRegion { get { return PhotonNetwork.networkingPeer.CloudRegion; } }
	/// <summary>
	/// Both connect paths (SetApp and ConnectUsingSettings) use this same string.
	/// </summary>
	private static string GameVersion { get { return GameSettings.GameVersion + ".0"; } }

	/// <summary>
	/// Assigned in OnAwake; every static method here dereferences it.
	/// </summary>
	public static BattlesList self;

	void IAwakeable.OnAwake()
	{
		self = this;
	}

	void IAwakeable.OnStart()
	{
		bountyText.text = GameSettings.SilverForWin.ToString();
		listWithFilter = PlayerPrefs.GetInt("list_room_filter", 0) == 1;
		filterToggle.isOn = listWithFilter;
		Connect();
		// Cancelling first keeps a repeated OnStart from stacking duplicate timers; both polls
		// first fire after 10 seconds.
		CancelInvoke("ListRoomsUpdate");
		CancelInvoke("UpdateOnlineInfo");
		InvokeRepeating("ListRoomsUpdate", 10f, GameSettings.BattlesRefreshFrequency);
		InvokeRepeating("UpdateOnlineInfo", 10f, GameSettings.UpdateOnlineInfoFrequency);
	}

	void OnApplicationFocus(bool hasFocus)
	{
		// force makes ChangeRegion reconnect even though the region has not changed.
		if (hasFocus && !PhotonNetwork.connected)
		{
			BattlesList.ChangeRegion(PhotonNetwork.networkingPeer.CloudRegion, true);
		}
	}

	void Update()
	{
		if (PhotonNetwork.room != null)
		{
			// Example: with BattleExpirationTime 30 and the last update at 100 s, the match is
			// cancelled at 130.1 s; resetting the timestamp stops the dialog from reappearing
			// every frame.
			if (lastRoomUpdateTime + GameSettings.BattleExpirationTime < Time.timeSinceLevelLoad)
			{
				CancelMatch(MatchController.matchType);
				ConfirmPanel.Show(Localization.Get("connection_timeout"));
				lastRoomUpdateTime = Time.timeSinceLevelLoad;
			}
			else if (GameSettings.EnableBot && waitingForBot && roomCreatedTime + GameSettings.MaxRoomWaitTime < Time.timeSinceLevelLoad && MatchController.matchType == MatchController.MatchType.Standard)
			{
				// Bot fallback only for a Standard host that has waited longer than
				// MaxRoomWaitTime since OnJoinedRoom.
				StartMatchWithBot();
			}
		}
	}
	#region Photon callbacks
	public static void Connect()
	{
		if (self)
		{
			self.Init();
		}
	}

	/// <summary>
	/// Region requested while connected; applied by Init after the disconnect and then cleared.
	/// </summary>
	private static CloudRegionCode nextRegion = CloudRegionCode.none;

	public void Init()
	{
		if (!this) return;
		MatchController.matchWithBot = false;
		MatchController.simulateEnemy = false;
		// Order: a pending region wins, otherwise the stored preference stays, with eu when none
		// is stored.
		if (nextRegion != CloudRegionCode.none)
		{
			PhotonHandler.BestRegionCodeInPreferences = nextRegion;
		}
		else if (PhotonHandler.BestRegionCodeInPreferences == CloudRegionCode.none)
		{
			PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.eu;
		}
		nextRegion = CloudRegionCode.none;
		loading.SetActive(true);
		// The overlay is hidden after 5 seconds even if the connection has not finished.
		Invoke("HideLoading", 5);

		waitingForBot = false;
		roomReady = false;

		HideAllBids();

		// Until the region list is known, the name server is contacted first; otherwise the master
		// server is joined directly.
		if (PhotonNetwork.networkingPeer.AvailableRegions == null)
		{
			PhotonNetwork.networkingPeer.SetApp(PhotonNetwork.PhotonServerSettings.AppID, GameVersion);
			PhotonNetwork.networkingPeer.ConnectToNameServer();
		}
		else
		{
			ConnectToPhoton();
		}

	}

	void HideLoading()
	{
		loading.SetActive(false);
	}

	void ConnectToPhoton()
	{
		if (!PhotonNetwork.connected)
		{
			PhotonNetwork.ConnectUsingSettings(GameVersion);
		}
		else
		{
			loading.SetActive(false);
		}

	}

	/// <summary>
	/// While connected this only records the region and disconnects, and OnDisconnectedFromPhoton
	/// completes the switch; while disconnected it stores the preference and connects at once.
	/// </summary>
	public static void ChangeRegion(CloudRegionCode code, bool force = false)
	{
		if(PhotonNetwork.networkingPeer.CloudRegion != code || force)
		{
			if (PhotonNetwork.connected)
			{
				RegionsWindow.SetLoading();
				self.loading.SetActive(true);
				self.Invoke("HideLoading", 5);
				nextRegion = code;
				PhotonNetwork.Disconnect();
			} else
			{
				PhotonHandler.BestRegionCodeInPreferences = code;
				BattlesList.Connect();
			}
		}
	}

	void OnDisconnectedFromPhoton()
	{
		if (nextRegion != CloudRegionCode.none)
		{
			PhotonHandler.BestRegionCodeInPreferences = nextRegion;
			BattlesList.Connect();
		}
	}

	/// <summary>
	/// Static, so the language-based region switch is tried only on the first master connection
	/// after the class loads.
	/// </summary>
	static bool regionChangedToStandard;
	public virtual void OnConnectedToMaster()
	{
		if(!regionChangedToStandard)
		{
			regionChangedToStandard = true;
			CloudRegionCode rc = CloudRegionCode.eu;
			// Languages other than these keep eu. Example: "kor" while on eu calls ChangeRegion
			// and returns before lobby setup; the next OnConnectedToMaster finds the flag set and
			// proceeds.
			switch (Localization.CurrentLang)
			{
				case "en":
					rc = CloudRegionCode.eu;
					break;
				case "ch":
					rc = CloudRegionCode.asia;
					break;
				case "kor":
					rc = CloudRegionCode.kr;
					break;
			}
			if(PhotonNetwork.networkingPeer.CloudRegion != rc)
			{
				ChangeRegion(rc);
				return;
			}
		}
		
		
		loading.SetActive(false);
		// Lets the host's PhotonNetwork.LoadLevel("War") also move the other client.
		PhotonNetwork.automaticallySyncScene = true;
		PhotonNetwork.player.NickName = Core.user["name"].ToString();
		if (!PhotonNetwork.insideLobby)
			if (!PhotonNetwork.JoinLobby())
				ConfirmPanel.Show(Localization.Get("er_join_lobby"));
		JsonData data = new JsonData();
		data["r"] = CloudRegion.ToString();
		// Tells the backend the current region; no callback.
		PHP.Request(PHPAction.SetRegion,data,null);
		UpdateOnlineInfo();
		RegionsWindow.Refresh();
		if(PhotonNetwork.networkingPeer.AvailableRegions != null)
		{
			regionText.text = CloudRegion.ToString().ToUpper();
			foreach ( var r in PhotonNetwork.networkingPeer.AvailableRegions )
			{
				if(r.Code == CloudRegion)
				{
					pingText.text = r.Ping.ToString();
				}
			}
		}
		HillKing.OnConnectedToPhoton();
	}

	void OnConnectionFail(DisconnectCause cause)
	{
		if (Core.isInternetReachable)
		{
			// Clearing the preference makes Init fall back to eu, unless a region change is
			// pending.
			PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
			BattlesList.Connect();
			Debug.LogWarning("[CODE] " + Localization.Get("er_photon_disconnect") + ": " + cause);
		}
		else
		{
			loading.SetActive(false);
			ConfirmPanel.Show(Localization.Get("er_no_internet"));
		}
	}

	void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		if (Core.isInternetReachable)
		{
			// Same recovery as OnConnectionFail: retry with the preference cleared, so Init picks
			// eu.
			PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
			BattlesList.Connect();
			Debug.LogWarning("[CODE] " + Localization.Get("er_photon_connect_faile") + ": " + cause);
		}
		else
		{
			loading.SetActive(false);
			ConfirmPanel.Show(Localization.Get("er_no_internet"));
		}
	}

	void OnJoinedLobby()
	{
		ListRoomsUpdate();
		// Completes a match request made while disconnected; it always resumes as RandomMatch, so
		// CreateMatch arguments are not reused.
		if(findMatchAfterConnet)
		{
			findMatchAfterConnet = false;
			RandomMatch();
		}
	}

	public void UpdateOnlineInfo()
	{
		if (!this) return;
		// Only polls while the list is visible.
		if (container.gameObject.activeInHierarchy)
		{
			JsonData data = new JsonData();
			data["r"] = CloudRegion.ToString();
			// The rating filter is sent only when the current car data is a JSON object.
			if (listWithFilter && Hangar.currentCar != null && Hangar.currentCar.GetJsonType() == JsonType.Object) {
				data["l"] = Hangar.currentCar["rating"];
			}
			data["v"] = GameSettings.GameVersion;
			PHP.Request(PHPAction.UpdateOnlineInfo,data,UpdateOnlineInfoCallback);
		}
	}

	void UpdateOnlineInfoCallback(JsonData responce)
	{
		if (!this) return;

		if (PhotonNetwork.networkingPeer.AvailableRegions != null)
		{
			regionText.text = CloudRegion.ToString().ToUpper();
			foreach (var r in PhotonNetwork.networkingPeer.AvailableRegions)
			{
				if (r.Code == CloudRegion)
				{
					pingText.text = r.Ping.ToString();
				}
			}
		}if (PHP.IsSuccess(responce))
		{
			roomsCount.text = responce["rooms"].ToString();
			playerCount.text = responce["online"].ToString();
			if (responce.ContainsKey("region")) {
				regionPlayersCount.text = responce["region"].ToString();
			} else {
				regionPlayersCount.text = "0";
			}

			// The list is rebuilt on each successful poll: every instance returns to the pool, and
			// rooms take pooled instances in response order, with siblingIndex matching that
			// order.
			HideAllBids();
			JsonData list = responce["list"];
			if (list.Count > 0) {
				int siblingIndex = 0;
				foreach (var id in list.Keys)
				{
					if (bidsList.ContainsKey(id))
					{
						bidsList[id].Check(list[id]);
						bidsList[id].transform.SetSiblingIndex(siblingIndex);
					}
					else
					{
						// Pool exhausted: remaining rooms are not shown. Example: 12 rooms and 10
						// instances show the first 10.
						if (bidsPool.Count == 0)
							break;
						bidsPool[0].Init(list[id]);
						bidsPool[0].gameObject.SetActive(true);
						bidsPool[0].transform.SetSiblingIndex(siblingIndex);
						bidsList[id] = bidsPool[0];
						bidsPool.RemoveAt(0);
					}
					siblingIndex++;
				}
			}
		}
	}

	public void SetListRoomsFilter(bool val)
	{
		// Stored as 1 or 0 and read back in OnStart; the list refreshes at once with the new
		// filter.
		PlayerPrefs.SetInt("list_room_filter", val?1:0);
		PlayerPrefs.Save();
		listWithFilter = val;
		UpdateOnlineInfo();
	}

	public void ListRoomsUpdate()
	{
		if (!this) return;
		// Only the host with a ready room sends this keepalive.
		if (PhotonNetwork.room != null && roomReady)
		{
			JsonData data = new JsonData();
			data["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			PHP.Request(PHPAction.UpdateRoom,data,OnRoomUpdate);
		}
	}

	public void OnRoomUpdate(JsonData response)
	{
		// A failed update leaves the timestamp unchanged, so repeated failures let Update cancel
		// the match.
		if (PHP.IsSuccess(response))
		{
			lastRoomUpdateTime = Time.timeSinceLevelLoad;
		}
	}

	/// <summary>
	/// Static and uses self, so it needs OnAwake to have run.
	/// </summary>
	public static void HideAllBids()
	{
		foreach (var bid in self.allBids)
		{
			bid.gameObject.SetActive(false);
		}
		self.bidsPool = new List<BattleBid>(self.allBids);
		self.bidsList = new Dictionary<string, BattleBid>();
	}

	public static void TakeBid(string roomName)
	{
		// Ignored unless on the master server, where rooms can be joined.
		if (PhotonNetwork.Server != ServerConnection.MasterServer)
			return;

		if (!Hangar.self.editingVehicle.IsFinished())
		{
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
			return;
		}

		if (PhotonNetwork.room == null)
		{
			if (PhotonNetwork.JoinRoom(roomName))
			{
				Gui.Loading(true, "loading");
			}
			else
			{
				ConfirmPanel.Show(Localization.Get("er_join_room"));
			}
		}
		else 
		{
			ConfirmPanel.Show(Localization.Get("batlle_while_bid"));
		}
		
	}

	/// <summary>
	/// Host path: creates a two-player room named by the backend.
	/// </summary>
	public void CreateMatch(int id, string roomId)
	{
		if(!PhotonNetwork.connected)
		{
			findMatchAfterConnet = true;
			BattlesList.Connect();
			return;
		}

		if (!Hangar.self.editingVehicle.IsFinished())
		{
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
			return;
		}

		if (PhotonNetwork.room == null)
		{
			Hangar.SelectDetail(null);
			RoomOptions options = new RoomOptions();
			// With a two-player cap, OnPhotonPlayerConnected seeing 2 players means the room is
			// full.
			options.MaxPlayers = 2;
			// Stored before CreateRoom because OnJoinedRoom reads it once Photon confirms the
			// room.
			battle_id = id;
			if (PhotonNetwork.CreateRoom(roomId, options, null))
			{
				Gui.Loading(true, "loading");
				if (MatchController.matchType == MatchController.MatchType.Standard)
				{
					randomButton.SetActive(false);
					cancelButton.SetActive(true);
				}
			}
			else
			{
				ConfirmPanel.Show(Localization.Get("er_create_room"));
			}
		}
		else
		{
			if (MatchController.matchType == MatchController.MatchType.Standard)
			{
				randomButton.SetActive(false);
				cancelButton.SetActive(true);
			}
		}
	}

	bool listWithFilter;
	bool findMatchAfterConnet;

	public void RandomMatch()
	{
		if(!PhotonNetwork.connected)
		{
			findMatchAfterConnet = true;
			BattlesList.Connect();
			return;
		}

		if (PhotonNetwork.Server != ServerConnection.MasterServer)
			return;
		
		if (!Hangar.self.editingVehicle.IsFinished())
		{
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
			return;
		}

		// Already in a room: a Standard room just shows the cancel button; other match types
		// report an error.
		if (PhotonNetwork.room != null)
		{
			if (MatchController.matchType == MatchController.MatchType.Standard)
			{
				randomButton.SetActive(false);
				cancelButton.SetActive(true);
			}
			else
			{
				ConfirmPanel.Show(Localization.Get("er_match_standard"));
			}
			return;
		}
		RandomMatch(MatchController.MatchType.Standard);
	}
	/// <summary>
	/// Sends the current car's rating and id, version, region and match type. matchType is set
	/// before the reply because later callbacks compare against it.
	/// </summary>
	public static void RandomMatch(MatchController.MatchType type)
	{
		Gui.Loading(true, "loading");
		JsonData data = new JsonData();
		data["rating"] = Hangar.currentCar["rating"];
		data["car"] = Hangar.currentCar["id"];
		data["v"] = GameSettings.GameVersion;
		data["r"] = CloudRegion.ToString();
		data["t"] = (int)type;
		MatchController.matchType = type;
		MatchController.matchWithBot = false;
		MatchController.simulateEnemy = false;
		PHP.Request(PHPAction.RandomRoom,data,self.RandomMatchCallback);
	}
	public void RandomMatchCallback(JsonData response)
	{
		if(PHP.IsSuccess(response, true))
		{
			// A room named "<our user id>_<id>" means the backend made us the host, so we
			// create the room; any other name is an offer to join.
			if(response["room"].ToString().StartsWith(Core.userID + "_"))
			{
				Gui.Loading(false, "loading");
				CreateMatch((int)response["id"], response["room"].ToString());
			}
			else
			{
				TakeBid(response["room"].ToString());
			}
		} else
		{
			// On failure only the loading screen is hidden; the buttons stay unchanged.
			Gui.Loading(false, "loading");
		}
	}

	/// <summary>
	/// Acts only when the current room's match type equals type; OnCloseRoom restores the buttons
	/// after the backend replies.
	/// </summary>
	public static void CancelMatch(MatchController.MatchType type)
	{
		if (PhotonNetwork.room != null)
		{
			if (MatchController.matchType == type)
			{
				Gui.Loading(true, "cancelling_bid");
				PhotonNetwork.LeaveRoom();
				JsonData data = new JsonData();
				data["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
				PHP.Request(PHPAction.CloseRoom,data,self.OnCloseRoom);
			}
		}
	}
	public void CancelMatch()
	{
		CancelMatch(MatchController.MatchType.Standard);
	}

	/// <summary>
	/// Runs only for a host still alone. The room is hidden and closed so nobody joins, the backend
	/// is told with car 0, and "War" loads locally with SceneManager since there is no peer to
	/// sync.
	/// </summary>
	public void StartMatchWithBot()
	{
		waitingForBot = false;
		if (PhotonNetwork.masterClient == PhotonNetwork.player && PhotonNetwork.playerList.Length == 1)
		{
			Gui.Loading(true, "entering_battle");
			PhotonNetwork.room.IsVisible = false;
			PhotonNetwork.room.IsOpen = false;
			JsonData data = new JsonData();
			data["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			data["car"] = 0;
			PHP.Request(PHPAction.CloseRoom,data,null);
			PhotonNetwork.LeaveRoom();
			MatchController.matchWithBot = true;
			MatchController.simulateEnemy = true;
			MatchController.difficulty = AIController.Difficulty.Normal;
			SceneManager.LoadScene("War");
		}
	}

	void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Gui.Loading(false, "loading");
		ConfirmPanel.Show(Localization.Get("er_join_room"));
	}

	void OnJoinedRoom()
	{
		// A joiner only records the time here; the host confirms the room name below.
		lastRoomUpdateTime = Time.timeSinceLevelLoad;
		if (PhotonNetwork.masterClient == PhotonNetwork.player)
		{
			Gui.Loading(false, "loading");
			// As master client the room must be named "<our user id>_<id>"; becoming master of someone else's
			// room means the offer was stale, so we leave.
			if (!PhotonNetwork.room.Name.StartsWith(Core.userID + "_"))
			{
				PhotonNetwork.LeaveRoom();
				ConfirmPanel.Show(Localization.Get("er_join_room"));
			} else
			{
				// The "id" property lets the keepalive and CloseRoom requests find the backend
				// battle; roomReady enables the keepalive and waitingForBot starts the bot timer.
				ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
				prop["id"] = battle_id;
				PhotonNetwork.room.SetCustomProperties(prop, null, false);
				lastRoomUpdateTime = Time.timeSinceLevelLoad;
				roomCreatedTime = Time.timeSinceLevelLoad;
				roomReady = true;
				waitingForBot = true;
			}
		}
	}

	void OnPhotonJoinRoomFailed()
	{
		Gui.Loading(false, "loading");
		ConfirmPanel.Show(Localization.Get("join_room_failed"));
		// Returns the buttons to the idle state.
		randomButton.SetActive(true);
		cancelButton.SetActive(false);
	}

	void OnPhotonPlayerConnected(PhotonPlayer otherPlayer)
	{
		// Only the host starts the match, once the second player arrives. The backend gets the
		// joiner's "car" property, and LoadLevel brings both clients into "War".
		if (PhotonNetwork.masterClient == PhotonNetwork.player && PhotonNetwork.playerList.Length == 2)
		{
			waitingForBot = false;
			Gui.Loading(true,"entering_battle");
			PhotonNetwork.room.IsVisible = false;
			PhotonNetwork.room.IsOpen = false;
			JsonData data = new JsonData();
			data["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			data["car"] = otherPlayer.CustomProperties["car"].ToString();
			PHP.Request(PHPAction.CloseRoom, data, OnCloseRoom);

			PhotonNetwork.LoadLevel("War");
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		// Any remaining player's departure ends the room: the backend is told and this client
		// leaves.
		ConfirmPanel.Show(Localization.Get("enemy_disconnected"));
		JsonData data = new JsonData();
		data["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
		PHP.Request(PHPAction.CloseRoom, data, OnCloseRoom);
		PhotonNetwork.LeaveRoom();
		Gui.Loading(false, "loading");
	}
	
	void OnCloseRoom(JsonData response)
	{
		roomReady = false;
		// Checked because this callback can arrive after the lobby UI has been destroyed.
		if (randomButton)
		{
			randomButton.SetActive(true);
			cancelButton.SetActive(false);
		}
		HillKing.OnCancelMatch();
		// The loading screen is hidden only in Main, so it stays up while "War" loads.
		if (SceneManager.GetActiveScene().name == "Main")
		{
			Gui.Loading(false, "loading");
		}
	}

	#endregion
}
