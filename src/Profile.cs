/*
 * Drives the profile screen: nickname, win totals, avatar, a scrollable row of car tiles, and
 * account binding through Facebook, Google Play or email. InitCars rebuilds the screen from
 * Core.user and Core.cars; avatar and nickname changes update the UI and then the server. Each
 * sign-in path gathers credentials into JsonData and sends a BindSocial request, and
 * AutorizeCallback stores the session and reloads through the "Updates" scene.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Profile : MonoBehaviour, IAwakeable
{
	public RawImage avatar;
	public InputField nickname;
	public Text victories;
	public Text botWins;

	[Header("Cars")]
	public ProfileCar profileCarPrefab;
	public Transform container;
	/// <summary>
	/// Size of the window of car tiles shown at once; the add-car tile counts toward it.
	/// </summary>
	public int visibleCarsCount = 4;

	private List<ProfileCar> cars = new List<ProfileCar>();
	/// <summary>
	/// Index of the first visible tile in cars.
	/// </summary>
	private int visibleCarIndex;

	[Header("Social")]
	public GameObject socialPanel;

	[Header("Log in")]
	public InputField logEmail;
	public InputField logPassword;


	[Header("Sing Up")]
	public InputField singEmail;
	public InputField singName;
	public InputField singPassword;
	public InputField singPasswordRepeat;

	public static Profile self;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{
		// The social binding panel is shown only for Temp service accounts.
		socialPanel.SetActive(Core.service == AuthService.Temp);
	}

	public static void Refresh()
	{
		if (!self)
			return;

		foreach (var car in self.cars)
			car.Refresh();
	}

	public static void Init()
	{
		self.InitCars();
	}

	public void InitCars()
	{
		// Unity's bool check on this returns false for a destroyed component, so a late call does
		// nothing.
		if (!this)
			return;

		if (Core.user != null)
		{
			nickname.text = Core.user["name"].ToString();
			container.RemoveChildren();
			cars.Clear();
			visibleCarIndex = 0;

			int wins = 0, botWins = 0;
			foreach (var key in Core.cars.Keys)
			{
				// Totals wins and bot wins over every car; int.Parse throws on a non-numeric
				// value.
				wins += int.Parse(Core.cars[key]["wins"].ToString());
				botWins += int.Parse(Core.cars[key]["bot_wins"].ToString());
				ProfileCar car = profileCarPrefab.Instantiate(container);
				car.Init(key);
				cars.Add(car);
				// Tiles past the first visibleCarsCount start hidden and are revealed by
				// scrolling.
				if(cars.Count > visibleCarsCount)
					car.gameObject.SetActive(false);
			}

			ProfileCar addCarButton = profileCarPrefab.Instantiate(container);
			// A null id makes ProfileCar show its buy button, so this tile always sits last.
			addCarButton.Init(null);
			cars.Add(addCarButton);
			if(cars.Count > visibleCarsCount)
				addCarButton.gameObject.SetActive(false);

			this.victories.text = wins.ToString();
			this.botWins.text = botWins.ToString();

			// Cleared first so a failed load leaves no previous avatar showing.
			avatar.texture = null;
			BundlesManager.TryLoadAvatar(Core.userID, OnTryLoadAvatar);
		}
	}

	void OnTryLoadAvatar(UnityWebRequest www)
	{
		if (!this)
			return;

		// A failed request or empty body leaves the avatar cleared.
		if (!www.isError && www.downloadedBytes > 0)
		{
			// LoadImage resizes the 1x1 texture to the decoded image when it succeeds.
			var texture = new Texture2D(1, 1);
			if (texture.LoadImage(www.downloadHandler.data))
				SetAvatar(texture);
			else
				SetAvatar(null);
		}
	}

	public static void SetAvatar(Texture2D texture)
	{
		if (self && self.avatar)
			self.avatar.texture = texture;
	}

	public void SaveNickname()
	{
		string nickname = this.nickname.text.Trim();

		// An empty name restores the saved one; an unchanged name sends nothing.
		if (!string.IsNullOrEmpty(nickname))
		{
			if (Core.user["name"].ToString() != nickname)
			{
				var data = new JsonData();
				data["name"] = nickname;

				PHP.Request(PHPAction.ChangeNickName, data, OnSaveNickname);

				// The Photon nickname changes at once, before the server replies.
				PhotonNetwork.player.NickName = nickname;
			}
		}
		else
			this.nickname.text = Core.user["name"].ToString();
	}

	void OnSaveNickname(JsonData responce)
	{
		// On success the trimmed field text becomes the stored name; otherwise the field reverts
		// to it.
		if (PHP.IsSuccess(responce))
			Core.user["name"] = this.nickname.text.Trim();
		else
			this.nickname.text = Core.user["name"].ToString();
	}

	public void Logout()
	{
		// Stored login service is reset to None before Core handles the logout.
		PlayerPrefs.SetInt("login_service", (int)AuthService.None);

		Core.OnLogout();
	}

	public void CleanCache()
	{
		Resources.UnloadUnusedAssets();
		BundlesManager.CleanCache();
		Caching.CleanCache();
	}

	public void CompleteQuit()
	{
		CleanCache();
		// Runs after the cache clean and removes every stored preference, login data included.
		PlayerPrefs.DeleteAll();
		Application.Quit();
	}

	public void SelectAvatar()
	{
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();
		NPBinding.MediaLibrary.PickImage(VoxelBusters.NativePlugins.eImageSource.PHOTO_LIBRARY, 1f, SelectAvatarCallback);
	}

	private void SelectAvatarCallback(VoxelBusters.NativePlugins.ePickImageFinishReason _reason, Texture2D _image)
	{
		if (_reason == VoxelBusters.NativePlugins.ePickImageFinishReason.SUCCESS)
		{
			// A successfully picked image goes to AvatarEditor, which reports back through
			// OnAvatartEdited.
			AvatarEditor.Show(_image, 150, OnAvatartEdited);
		}
	}

	public void OnAvatartEdited(Texture2D texture)
	{
		SetAvatar(texture);

		// The preview already shows the new texture; only a non-null one is uploaded as PNG, and
		// SaveAvatarCallback clears it if the server rejects it.
		if (texture)
		{
			Gui.Loading(true, "loading");

			WWWForm data = new WWWForm();
			data.AddBinaryData("avatar", texture.EncodeToPNG());

			PHP.Request(PHPAction.SetAvatar, data, null, SaveAvatarCallback);
		}
	}

	void SaveAvatarCallback(JsonData responce)
	{
		Gui.Loading(false, "loading");

		if (!PHP.IsSuccess(responce))
			SetAvatar(null);
	}

	public void CarsScrollRight()
	{
		// With 6 tiles and a window of 4, starting at 0 each step hides the leftmost tile and
		// shows the next one, stopping at index 2.
		if (visibleCarIndex + visibleCarsCount < cars.Count)
		{
			cars[visibleCarIndex].gameObject.SetActive(false);
			cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(true);
			visibleCarIndex++;
		}
	}

	public void CarsScrollLeft()
	{
		if (visibleCarIndex > 0)
		{
			visibleCarIndex--;
			cars[visibleCarIndex].gameObject.SetActive(true);
			// The tile leaving on the right is hidden only if it exists.
			if (visibleCarIndex + visibleCarsCount < cars.Count)
				cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(false);
		}
	}

	#region FB

	public void BindFB()
	{
		Gui.Loading(true, "loading");

		// Both paths end in FBInitCallback, so Init runs only when the SDK is not yet initialized.
		if (!FB.IsInitialized)
			FB.Init(FBInitCallback);
		else
			FBInitCallback();
	}

	private void FBInitCallback()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();

			if (FB.IsLoggedIn)
			{
				// FBAuthCallback checks FB.IsLoggedIn rather than its argument, so null is
				// accepted.
				FBAuthCallback(null);
			}
			else
			{
				List<string> permissions = new List<string>();
				permissions.Add("public_profile");
				permissions.Add("email");

				FB.LogInWithReadPermissions(permissions, FBAuthCallback);
			}
		}
		else
		{
			Gui.Loading(false, "loading");
		}
	}

	void FBAuthCallback(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			FB.API("/me?fields=name,email,picture", HttpMethod.GET, FacebookCallback);
		}
		else
		{
			Gui.Loading(false, "loading");
		}
	}

	private void FacebookCallback(IGraphResult result)
	{
		// Graph errors end the flow with a localized message; otherwise the fields are read.
		if (result.Error != null)
		{
			Gui.Loading(false, "loading");
			ConfirmPanel.Show(Localization.Get(result.Error));
		}
		else
		{
			string name;
			result.ResultDictionary.TryGetValue("name", out name);

			string email;
			result.ResultDictionary.TryGetValue("email", out email);

			string picture = string.Empty;
			try
			{
				// Reads picture.data from the nested dictionaries; a missing key or wrong type is
				// caught and leaves picture empty, and a silhouette placeholder is skipped.
				var pictureDictionary = ((Dictionary<string, object>)result.ResultDictionary["picture"])["data"] as Dictionary<string, object>;
				bool is_silhouette;
				pictureDictionary.TryGetValue("is_silhouette", out is_silhouette);
				if (!is_silhouette)
					picture = pictureDictionary["url"] as string;
			}
			catch { }

			LitJson.JsonData data = new LitJson.JsonData();
			// User id and token come from the current access token; image is sent only when a real
			// picture URL was found.
			data["user_id"] = AccessToken.CurrentAccessToken.UserId;
			data["service"] = AuthService.FaceBook.GetString();
			data["name"] = name;
			data["email"] = email;
			if (!string.IsNullOrEmpty(picture))
				data["image"] = picture;
			data["token"] = AccessToken.CurrentAccessToken.TokenString;

			PHP.Request(PHPAction.BindSocial, data, AutorizeCallback);
		}
	}
	#endregion

	#region GP
	public void BindGP()
	{
		Gui.Loading(true, "loading");

		// Authenticated with an identifier goes straight on; authenticated without one signs out
		// and authenticates again.
		if (NPBinding.GameServices.LocalUser.IsAuthenticated)
		{
			if (!string.IsNullOrEmpty(NPBinding.GameServices.LocalUser.Identifier))
			{
				GPAuthCallback(true, string.Empty);
			}
			else
			{
				NPBinding.GameServices.LocalUser.SignOut(GPSingOutCallback);
			}
		}
		else
			NPBinding.GameServices.LocalUser.Authenticate(GPAuthCallback);
	}

	private void GPSingOutCallback(bool result, string _error)
	{
		if (result)
			NPBinding.GameServices.LocalUser.Authenticate(GPAuthCallback);
		else
		{
			Gui.Loading(false, "loading");
			ConfirmPanel.Show(Localization.Get("cant_feth_account"));
		}
	}

	private void GPAuthCallback(bool result, string _error)
	{
		if (!result)
		{
			Gui.Loading(false, "loading");
			ConfirmPanel.Show(Localization.Get("gp_auth_failed") + ": " + _error);
		}
		else
		{
			LitJson.JsonData data = new LitJson.JsonData();
			data["user_id"] = NPBinding.GameServices.LocalUser.Identifier;
			data["service"] = AuthService.GooglePlay.GetString();
			data["name"] = NPBinding.GameServices.LocalUser.Alias;
			// Google Play binding sends an empty email.
			data["email"] = string.Empty;

			PHP.Request(PHPAction.BindSocial, data, AutorizeCallback);
		}
	}
	#endregion

	#region Email
	public void SingupEMail()
	{
		// The trimmed email is written back into the field before it is checked.
		string email = (singEmail.text = singEmail.text.Trim());
		if (!CWUtils.IsValidEmail(email))
		{
			ConfirmPanel.Show(Localization.Get("invalid_email"));
			return;
		}

		string password = singPassword.text.Trim();
		if (string.IsNullOrEmpty(password))
		{
			ConfirmPanel.Show(Localization.Get("pass_empty"));
			return;
		}

		if (password != singPasswordRepeat.text.Trim())
		{
			ConfirmPanel.Show(Localization.Get("pass_match_error"));
			return;
		}

		string name = singName.text.Trim();
		if (string.IsNullOrEmpty(name))
		{
			ConfirmPanel.Show(Localization.Get("name_empty"));
			return;
		}

		LitJson.JsonData data = new LitJson.JsonData();
		data["service"] = AuthService.Email.GetString();
		data["user_id"] = email;
		data["email"] = email;
		data["pass"] = password;
		data["name"] = name;

		// Email and password are stored before the request and saved by AutorizeCallback whatever
		// the result.
		PlayerPrefs.SetString("email", email);
		PlayerPrefs.SetString("pass", password);
		PHP.Request(PHPAction.BindSocial, data, AutorizeCallback);
	}

	public void LoginEmail()
	{
		string email = logEmail.text.Trim();
		string password = logPassword.text.Trim();

		if (string.IsNullOrEmpty(email))
		{
			ConfirmPanel.Show(Localization.Get("email_empty"));
			return;
		}

		if (string.IsNullOrEmpty(password))
		{
			ConfirmPanel.Show(Localization.Get("pass_empty"));
			return;
		}

		Gui.Loading(true, "loading");

		LitJson.JsonData data = new LitJson.JsonData();
		data["service"] = AuthService.Email.GetString();
		data["user_id"] = email;
		data["pass"] = password;

		// Same storage as signup; the server reply may overwrite pass and user_id.
		PlayerPrefs.SetString("email", email);
		PlayerPrefs.SetString("pass", password);

		PHP.Request(PHPAction.BindSocial, data, AutorizeCallback);
	}
	#endregion

	void AutorizeCallback(JsonData data)
	{
		if (PHP.IsSuccess(data))
		{
			Core.authData = data;
			// "i" holds the session id; "t" is the server timestamp.
			Core.sessionID = data["i"].ToString();
			// Clock offset as local minus server time: local 1000 and server 990 give 10.
			Core.timeDiff = CWUtils.GetTimeStamp() - (int)data["t"];

			// Core.user is read after authData has been replaced, so the service comes from the
			// new reply.
			CWUtils.GetService(Core.user["service"].ToString(), out Core.service);
			PlayerPrefs.SetInt("login_service", (int)Core.service);
			PlayerPrefs.SetString("user_id", Core.userID);

			if(data.ContainsKey("pass"))
				PlayerPrefs.SetString("pass", data["pass"].ToString());

			if (data.ContainsKey("user_id"))
				PlayerPrefs.SetString("user_id", data["user_id"].ToString());

			// Hangar selection is cleared so the next account starts without a stale car before
			// the "Updates" scene loads.
			Hangar.editedCar = null;
			Hangar.carEdited = false;
			Hangar.SelectedCarID = null;

			SceneManager.LoadScene("Updates");
		}
		else
		{
			Gui.Loading(false, "loading");
		}

		// Runs on both outcomes, so credentials stored before the request are kept even after a
		// failure.
		PlayerPrefs.Save();
	}
}
