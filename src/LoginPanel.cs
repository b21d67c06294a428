/*
 * Signs the player in through Facebook, Google Play game services, email and password, or a
 * temporary account. Each path builds a JsonData request for PHP.Request, and the reply ends in
 * AutorizeCallback, which fills Core's session state and saves the service and credentials in
 * PlayerPrefs so TryAutorize can repeat the login on the next start. The static methods reach the
 * instance through self, which Awake sets, so Awake must run before TryAutorize or FBLogin. A
 * failed reply wipes all stored prefs.
 */
using LitJson;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;

public class LoginPanel : MonoBehaviour
{
	public GameObject[] panels;
	public bool forceGmailEmail;
	public Localization gp_login;

	[Header("Log in")]
	public InputField logEmail;
	public InputField logPassword;

	[Header("Verify")]
	public InputField verEmail;
	public InputField verCode;

	[Header("Sing Up")]
	public InputField singEmail;
	public InputField singName;
	public InputField singPassword;
	public InputField singPasswordRepeat;
	private static LoginPanel self;

	private void Awake()
	{
		self = this;
	}

	public void TogglePanels(int index)
	{
		// Only the panel at index stays active; an index outside the array hides them all.
		for(int i = 0; i < panels.Length; i++)
			panels[i].SetActive(i == index);
	}

	public static void TryAutorize()
	{
		self.gp_login.SetPhrase("login_gp");

		// A stored value below 0 skips every service branch and just removes the loading UI.
		int service = PlayerPrefs.GetInt("login_service", (int)AuthService.None);
		if(service >= 0)
		{
			Core.service = (AuthService)service;
			if(Core.service == AuthService.FaceBook)
			{
				FBLogin();
			}
			else if(Core.service == AuthService.GooglePlay)
			{
				self.GPLogin();
			}
			else if(Core.service == AuthService.Email)
			{
				Gui.LoadingOverlay(true);
				var data = new JsonData();
				var user_id = PlayerPrefs.GetString("email", string.Empty);
				var pass = PlayerPrefs.GetString("pass", string.Empty);
				data["service"] = AuthService.Email.GetString();
				data["user_id"] = user_id;
				data["pass"] = pass;

				PHP.Request(PHPAction.Login, data, AutorizeCallback);
			}
			else if(Core.service == AuthService.Temp)
			{
				var data = new JsonData();
				data["service"] = AuthService.Temp.GetString();
				data["lang"] = Localization.CurrentLang;

				// Without a stored id the temporary account is created afresh through Singup; with
				// one, the saved id and pass log back in.
				var user_id = PlayerPrefs.GetString("user_id", string.Empty);
				if(!string.IsNullOrEmpty(user_id))
				{
					data["user_id"] = user_id;
					data["pass"] = PlayerPrefs.GetString("pass", string.Empty);
					PHP.Request(PHPAction.Login, data, AutorizeCallback, true);
				}
				else
				{
					PHP.Request(PHPAction.Singup, data, AutorizeCallback, true);
				}
			}
		}
		else
		{
			Gui.LoadingOverlay(false);
			Gui.Loading(false, "loading");
		}
	}

	public void Button_FBLogin(bool isOn)
	{
		if(isOn)
			FBLogin();
	}

	public static void FBLogin()
	{
		Gui.LoadingOverlay(true);
		if(!FB.IsInitialized)
		{
			FB.Init(FBInitCallback);
		}
		else
		{
			FBInitCallback();
		}
	}

	private static void FBInitCallback()
	{
		if(FB.IsInitialized)
		{
			FB.ActivateApp();
			if(FB.IsLoggedIn)
			{
				var user_id = PlayerPrefs.GetString("user_id", string.Empty);
				// An existing Facebook session is reused only if nothing is stored yet or the
				// stored id is the same Facebook user with the "fb_" prefix; a different user is
				// logged out and the flow stops.
				if(string.IsNullOrEmpty(user_id) || ("fb_" + AccessToken.CurrentAccessToken.UserId) == user_id)
				{
					// FBAuthCallback ignores its argument and checks FB.IsLoggedIn, so null is
					// fine here.
					FBAuthCallback(null);
				}
				else
				{
					FB.LogOut();
					Gui.LoadingOverlay(false);
				}
			}
			else
			{
				var permissions = new List<string>() {
				"public_profile",
				"email"
			};

				FB.LogInWithReadPermissions(permissions, FBAuthCallback);
			}
		}
		else
		{
			Gui.LoadingOverlay(false);
		}
	}

	private static void FBAuthCallback(ILoginResult result)
	{
		if(FB.IsLoggedIn)
		{
			FB.API("/me?fields=name,email,picture", HttpMethod.GET, FacebookCallback);
		}
		else
		{
			Gui.LoadingOverlay(false);
		}
	}

	private static void FacebookCallback(IGraphResult result)
	{
		if(result.Error != null)
		{
			Gui.LoadingOverlay(false);
			ConfirmPanel.Show(Localization.Get(result.Error, Localization.CaseVariant.Normal));
		}
		else
		{
			string name;
			// TryGetValue leaves name or email null when Facebook omits them.
			result.ResultDictionary.TryGetValue("name", out name);
			string email;
			result.ResultDictionary.TryGetValue("email", out email);
			string image = string.Empty;
			try
			{
				// Any missing key or failed cast in the picture data lands in the empty catch,
				// leaving image empty so no image field is sent.
				var picture = (result.ResultDictionary["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>;
				bool isSilhouette;
				picture.TryGetValue("is_silhouette", out isSilhouette);

				if(!isSilhouette)
				{
					image = picture["url"] as string;
				}
			}
			catch
			{ }

			var data = new JsonData();
			data["user_id"] = AccessToken.CurrentAccessToken.UserId;
			data["service"] = AuthService.FaceBook.GetString();
			data["name"] = name;
			data["email"] = email;
			if(!string.IsNullOrEmpty(image))
				data["image"] = image;
			data["token"] = AccessToken.CurrentAccessToken.TokenString;
			// Social logins always go through the Singup action, with the id and the access token.
			PHP.Request(PHPAction.Singup, data, AutorizeCallback);
		}
	}

	public void Button_GPLogin(bool isOn)
	{
		if(isOn)
			GPLogin();
	}

	public void GPLogin()
	{
		Gui.LoadingOverlay(true);
		if(NPBinding.GameServices.LocalUser.IsAuthenticated)
		{
			// An authenticated user with no Identifier is signed out and authenticated again,
			// since the request needs that id as user_id.
			if(!string.IsNullOrEmpty(NPBinding.GameServices.LocalUser.Identifier))
			{
				GPAuthCallback(true, string.Empty);
			}
			else
			{
				NPBinding.GameServices.LocalUser.SignOut(GPSingOutCallback);
			}
		}
		else
		{
			NPBinding.GameServices.LocalUser.Authenticate(GPAuthCallback);
		}
	}

	private void GPSingOutCallback(bool result, string _error)
	{
		if(result)
		{
			NPBinding.GameServices.LocalUser.Authenticate(GPAuthCallback);
		}
		else
		{
			Gui.LoadingOverlay(false);
			ConfirmPanel.Show(Localization.Get("cant_feth_account", Localization.CaseVariant.Normal));
		}
	}

	private void GPAuthCallback(bool result, string _error)
	{
		if(!result)
		{
			Gui.LoadingOverlay(false);
			ConfirmPanel.Show(Localization.Get("gp_auth_failed", Localization.CaseVariant.Normal) + ": " + _error);
		}
		else
		{
			var data = new JsonData();
			data["user_id"] = NPBinding.GameServices.LocalUser.Identifier;
			data["service"] = AuthService.GooglePlay.GetString();
			data["name"] = NPBinding.GameServices.LocalUser.Alias;
			data["email"] = string.Empty;
			PHP.Request(PHPAction.Singup, data, AutorizeCallback);
		}
	}

	public void Login()
	{
		var email = logEmail.text.Trim();
		var pass = logPassword.text.Trim();

		if(string.IsNullOrEmpty(email))
		{
			ConfirmPanel.Show(Localization.Get("email_empty", Localization.CaseVariant.Normal));
			return;
		}

		if(string.IsNullOrEmpty(pass))
		{
			ConfirmPanel.Show(Localization.Get("pass_empty", Localization.CaseVariant.Normal));
			return;
		}

		Gui.LoadingOverlay(true);
		var data = new JsonData();
		data["service"] = AuthService.Email.GetString();
		data["user_id"] = email;
		data["pass"] = pass;

		// Credentials are saved before the reply so TryAutorize can reuse them; a failed reply
		// clears them again in AutorizeCallback.
		PlayerPrefs.SetString("email", email);
		PlayerPrefs.SetString("pass", pass);

		PHP.Request(PHPAction.Login, data, AutorizeCallback);
	}

	public void Verify()
	{
		var email = verEmail.text.Trim();
		var code = verCode.text.Trim();

		if(string.IsNullOrEmpty(email))
		{
			ConfirmPanel.Show(Localization.Get("email_empty", Localization.CaseVariant.Normal));
			return;
		}

		if(string.IsNullOrEmpty(code))
		{
			ConfirmPanel.Show(Localization.Get("code_empty", Localization.CaseVariant.Normal));
			return;
		}

		var data = new JsonData();
		data["user_id"] = email;
		data["code"] = code;

		// No loading overlay is shown here, and a successful code check is handled like a login.
		PHP.Request(PHPAction.Regcode, data, AutorizeCallback);
	}

	public void Singup()
	{
		var email = singEmail.text.Trim();
		// The trimmed address is written back because SingupCallback later copies this field into
		// the verify form.
		singEmail.text = email;

		if(!CWUtils.IsValidEmail(email))
		{
			ConfirmPanel.Show(Localization.Get("invalid_email", Localization.CaseVariant.Normal));
			return;
		}

		var pass = singPassword.text.Trim();
		if(string.IsNullOrEmpty(pass))
		{
			ConfirmPanel.Show(Localization.Get("pass_empty", Localization.CaseVariant.Normal));
			return;
		}

		if(pass != singPasswordRepeat.text.Trim())
		{
			ConfirmPanel.Show(Localization.Get("pass_match_error", Localization.CaseVariant.Normal));
			return;
		}

		var name = singName.text.Trim();
		if(string.IsNullOrEmpty(name))
		{
			ConfirmPanel.Show(Localization.Get("name_empty", Localization.CaseVariant.Normal));
			return;
		}

		var data = new JsonData();
		data["service"] = AuthService.Email.GetString();
		data["user_id"] = email;
		data["email"] = email;
		data["pass"] = pass;
		data["name"] = name;

		PlayerPrefs.SetString("email", email);
		PlayerPrefs.SetString("pass", pass);

		PHP.Request(PHPAction.Singup, data, SingupCallback);
	}

	private void SingupCallback(JsonData data)
	{
		if(PHP.IsSuccess(data))
		{
			object verification = 0;
			// A "verification" key means the account still needs a code: panel 1 opens with the
			// email filled in. Otherwise the reply is treated as a finished login. A failed reply
			// does nothing here.
			if(data.TryGet("verification", ref verification))
			{
				TogglePanels(1);
				verEmail.text = singEmail.text;
			}
			else
			{
				AutorizeCallback(data);
			}
		}
	}

	private static void AutorizeCallback(JsonData data)
	{
		if(PHP.IsSuccess(data))
		{
			Core.authData = data;
			// Session id comes from "i"; timeDiff is local time minus server time "t", so local
			// 1000 and server 990 give 10.
			Core.sessionID = data["i"].ToString();
			Core.timeDiff = CWUtils.GetTimeStamp() - (int)data["t"];
			// The stored service is taken from the user record in the reply, not from the button
			// that started the login.
			CWUtils.GetService(Core.user["service"].ToString(), out Core.service);
			PlayerPrefs.SetInt("login_service", (int)Core.service);
			PlayerPrefs.SetString("user_id", Core.userID);
			// Values in the reply, such as a server-made temporary id or pass, replace the ones
			// saved just before.
			if(data.ContainsKey("pass"))
				PlayerPrefs.SetString("pass", data["pass"].ToString());
			if(data.ContainsKey("user_id"))
				PlayerPrefs.SetString("user_id", data["user_id"].ToString());
			Core.OnAutorize();
		}
		else
		{
			PlayerPrefs.SetInt("login_service", (int)AuthService.None);
			PlayerPrefs.SetString("user_id", string.Empty);
			PlayerPrefs.SetString("pass", string.Empty);
			// DeleteAll wipes every stored pref, including the login keys reset above, so the next
			// TryAutorize finds no saved service.
			PlayerPrefs.DeleteAll();
			Gui.LoadingOverlay(false);
		}

		PlayerPrefs.Save();
	}
}
