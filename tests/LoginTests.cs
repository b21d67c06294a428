/*
 * Drives the login scene end to end: each test boots the app, taps named GUI handlers, then checks
 * the rendered screen lines, stored PlayerPrefs keys and the server's account records. The helpers
 * run in a fixed order. BootToLogin sets the language before App.Boot, so the language panel never
 * appears. NewEmail and Guest seed or create accounts. Says waits for a confirm message and
 * dismisses it so later taps are not blocked. Tests that need a stored login write the
 * login_service, user_id and pass keys before booting, because boot reads them to pick the
 * auto-login path.
 */
using System.IO;
using System.Linq;
using Facebook.Unity;
using LitJson;
using Server;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>Scene "Login" to "Main": boot, language, sign-up, log-in, auto-login, entering the game.</summary>
public class LoginTests : Play
{
    [Fact]
    public void J1_J2_BootLoadsTextsAndAsksForTheLanguageOnFirstRun()
    {
        // No language is stored at this point, so boot must show the language panel once the
        // localization list has loaded.
        App.Boot();
        Assert.True(WaitFor(() => Localization.langs.Count > 0));
        Assert.Contains("[PanelLangs]", Screen);
        // The assertion that follows checks that tapping Next writes the next language to
        // PlayerPrefs immediately, before any confirmation. Select only closes the panel, and the
        // title line then shows in that language.
        Tap("PanelLangs.Next");
        Assert.Equal("ru", PlayerPrefs.GetString("lang"));
        Tap("PanelLangs.Select");
        Assert.DoesNotContain("[PanelLangs]", Screen);
        Assert.Contains("Gui/LoginPanel/Login/Title: Вход", Screen);
    }

    [Fact]
    public void J1_J2_BootStopsOfflineOrWithoutVersionsTextsOrLanguages()
    {
        // Each failure step relies on the earlier ones passing: it first boots offline, then with
        // a backend that serves nothing, then with only the versions file, then with a
        // localization asset that has no usable language list.
        Application.internetReachability = NetworkReachability.NotReachable;
        App.Boot();
        Says("Game needs internet connection.");

        var dir = Directory.CreateTempSubdirectory().FullName;
        using var host = new Backend(dir);
        host.Start();
        GameSettings.BundlesUrl = host.BundlesUrl;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // ApplicationStarted reruns the startup checks without a new boot. That lets the same host
        // be refilled between the three failures.
        Host.ApplicationStarted();
        Assert.True(WaitFor("Can't load verions file."));

        File.Copy(Path.Combine(Host.ResourcesPath, "short_versions.json"), Path.Combine(dir, "short_versions.json"));
        Host.ApplicationStarted();
        Assert.True(WaitFor("Can't load localizations file."));

        Directory.CreateDirectory(Path.Combine(dir, "Bundles"));
        File.WriteAllText(Path.Combine(dir, "Bundles", "langs.asset"),
            "{\"type\":\"LocalizationsObject\",\"fields\":{\"list\":[{\"key\":\"key\",\"list\":[\"\",\"login\"]}]}}");
        Host.ApplicationStarted();
        Assert.True(WaitFor("No langs found in localization file"));
    }

    [Fact]
    public void TextsFromCsvEndAQuotedCellWithoutACommaAtItsOwnQuote()
    {
        Host.ResourcesPath = Directory.CreateTempSubdirectory().FullName;
        // Cells are quoted with doubled quotes, and one quoted cell holds a comma. "en" is stored
        // as the language, so Get must return the third column with the quotes unescaped and the
        // comma kept inside the cell.
        File.WriteAllText(Path.Combine(Host.ResourcesPath, "langs.txt"), "key,ru,en\nhi,\"\"\"Привет\"\"\",\"Say \"\"hi\"\"\"\nok,Да,\"Yes, ok\"");
        PlayerPrefs.SetString("lang", "en");
        Localization.Load(Resources.Load<TextAsset>("langs"));
        Assert.Equal(("Say \"hi\"", "Yes, ok"), (Localization.Get("hi"), Localization.Get("ok")));
    }

    [Fact]
    public void J3_J8_J9_StoredAccountLogsInAndReachesTheMainMenu()
    {
        var a = EnterMain();
        Assert.Equal(a.Id.ToString(), Core.userID);
        Assert.Contains("Gui/MainMenu/silver: " + a.Silver, Screen);
        Assert.Equal("menu", a.State);
    }

    [Fact]
    public void J3_StoredGuestAccountLogsInByItself()
    {
        // A guest account only logs in by itself when all three stored keys agree: the Temp
        // service, the server id and the password.
        var a = Server.NewAccount("temp");
        a.Pass = "123456";
        PlayerPrefs.SetInt("login_service", (int)AuthService.Temp);
        PlayerPrefs.SetString("user_id", a.Id.ToString());
        PlayerPrefs.SetString("pass", a.Pass);
        BootToLogin();
        // Boot with language "en" has already pushed the localized rate prompt title into the
        // native plugin settings.
        Assert.Equal("Rate the game", NPSettings.Utility.RateMyApp.Title);
        Assert.True(InMain(1.5f));
        Assert.Equal(a.Session, Core.sessionID);
    }

    [Fact]
    public void J3_EmailAccountAndGuestLogInByThemselvesAfterARestart()
    {
        var a = EnterMain();
        // After a restart the stored e-mail login reaches the menu as the same user, and Single
        // proves no second account was created.
        RestartToMain();
        Assert.Equal((a.Id.ToString(), "player@example.com"), (Core.userID, Server.Accounts.Single().Email));

        Tap("open Profile");
        // CompleteQuit clears the stored login. Setting only the Temp service then makes the next
        // boot sign up a fresh guest, and the restart after that must reuse it. That leaves two
        // accounts: the e-mail one and one guest.
        Tap("Profile.CompleteQuit");
        PlayerPrefs.SetInt("login_service", (int)AuthService.Temp);
        RestartToMain();
        string guest = Core.userID;
        RestartToMain();
        Assert.Equal(guest, Core.userID);
        Assert.Equal(2, Server.Accounts.Count);
    }

    void RestartToMain()
    {
        // Every restart has to reach the menu within one second, which proves the auto-login ran
        // without user input.
        Restart();
        BootToLogin();
        Assert.True(InMain(1));
    }

    [Fact]
    public void J4_LogInWithEmail()
    {
        var a = NewEmail();
        BootToLogin();
        Tap("LoginPanel.Login");
        // Each empty field gets its own message: the e-mail is checked first, then the password.
        Says("Enter your e-mail.");
        Tap("LoginPanel.logEmail = bob@example.com");
        Tap("LoginPanel.Login");
        Says("Enter your password.");
        LogIn("bob@example.com", "wrong");
        Says("Wrong password.");
        // A failed login must not store the e-mail, and the panel stays open for another try.
        Assert.False(PlayerPrefs.HasKey("email"));
        Assert.Contains("[LoginPanel]", Screen);

        LogIn("bob@example.com");
        Assert.True(InMain(1.5f));
        Assert.Equal(a.Session, Core.sessionID);
        Assert.Equal("bob@example.com", PlayerPrefs.GetString("email"));
        Assert.Equal((int)AuthService.Email, PlayerPrefs.GetInt("login_service"));
    }

    [Fact]
    public void J5_SignUpWithEmailAndConfirmTheCode()
    {
        BootToLogin();
        Tap("LoginPanel.TogglePanels 2");
        // The sign-up checks run in order: e-mail format, password present, repeat matches, name
        // present. Each tap fixes one field and expects the next message.
        Tap("LoginPanel.singEmail = bob@example");
        Tap("LoginPanel.Singup");
        Says("The e-mail is not valid.");
        Tap("LoginPanel.singEmail = bob@example.com");
        Tap("LoginPanel.Singup");
        Says("Enter your password.");
        Tap("LoginPanel.singPassword = secret");
        Tap("LoginPanel.singPasswordRepeat = secret2");
        Tap("LoginPanel.Singup");
        Says("The passwords do not match.");
        Tap("LoginPanel.singPasswordRepeat = secret");
        Tap("LoginPanel.Singup");
        Says("Enter your name.");
        Tap("LoginPanel.singName = Bob");
        Tap("LoginPanel.Singup");
        Assert.Contains("Gui/LoginPanel/Verify/Email: bob@example.com", Screen);

        Tap("LoginPanel.Verify");
        Says("Enter the code.");
        Tap("LoginPanel.verCode = x");
        Tap("LoginPanel.Verify");
        Says("Wrong code.");
        // The verification code is the last word of the latest log line that records mail to this
        // address.
        var code = Log.Last(l => l.StartsWith("mail to bob@example.com")).Split(' ').Last();
        Tap("LoginPanel.verCode = " + code);
        Tap("LoginPanel.Verify");
        Assert.True(InMain(1.5f));
        var a = Server.Accounts.Single();
        // A successful verify clears the code stored on the account.
        Assert.Null(a.Code);
        Assert.Equal("Bob", a.Name);
        Assert.Equal((int)AuthService.Email, PlayerPrefs.GetInt("login_service"));
    }

    [Fact]
    public void J6_J21_LogInWithFacebookLogOutThenLogInWithGooglePlay()
    {
        BootToLogin();
        Tap("LoginPanel.Button_GPLogin 1");
        // The Google Play attempt is cancelled, so the same panel stays usable for the Facebook
        // login that follows.
        Says("Google Play sign-in failed: Sign-in cancelled");

        FacebookHost.User = ("1001", "Fb Player", "fb@example.com", null);
        Tap("LoginPanel.Button_FBLogin 1");
        Assert.True(InMain(1.5f));
        var fb = Server.Accounts.Single();
        Assert.Equal(("1001", "Fb Player", "fb"), (fb.Fb, fb.Name, fb.Service));
        // The stored user id for a Facebook login is "fb_" plus the Facebook id, here fb_1001.
        Assert.Equal("fb_1001", PlayerPrefs.GetString("user_id"));

        Tap("open Profile");
        Tap("Profile.Logout");
        Assert.Equal("Login", Scene);
        Assert.Contains("[LoginPanel]", Screen);
        // Logout resets the stored service to -1 and clears authorization. The next Google Play
        // login therefore creates a separate account, which is why Single filters by the Gp id.
        Assert.Equal(-1, PlayerPrefs.GetInt("login_service"));
        Assert.False(Core.isAuthorized);

        NativePluginsHost.GameUser = ("g7", "Gamer");
        Tap("LoginPanel.Button_GPLogin 1");
        Assert.True(InMain(1.5f));
        var gp = Server.Accounts.Single(x => x.Gp == "g7");
        Assert.Equal(gp.Id.ToString(), Core.userID);
        Assert.Equal((int)AuthService.GooglePlay, PlayerPrefs.GetInt("login_service"));
    }

    [Fact]
    public void J7_J8_EnteringTheGameSendsStoredCarEditsThenUpdatesOpensMain()
    {
        var a = NewEmail();
        var car = a.Cars.Values.Single();
        BootToLogin();
        // The edits are stored under "edited_cars_" plus the account id before logging in.
        // Entering the game must apply them to the server car (title and slot "4") and then delete
        // the key.
        PlayerPrefs.SetString("edited_cars_" + a.Id, "{\"" + car.Id + "\":{\"title\":\"Racer\",\"car\":{\"b\":\"buggy\",\"h\":{\"1\":\"pilot\",\"2\":\"spring\",\"2-1\":\"wheel\",\"3\":\"spring\",\"3-1\":\"wheel\",\"4\":\"0\"}},\"settings\":{\"hangar\":{},\"phrases\":{}}}}");
        LogIn("bob@example.com");
        Assert.True(WaitFor(() => Scene == "Updates"));
        Assert.Equal("Racer", car.Title);
        Assert.Equal("0", car.Data["h"]["4"].ToString());
        Assert.False(PlayerPrefs.HasKey("edited_cars_" + a.Id));

        float filled = 0;
        // While the scene is Updates, the lambda keeps recording progress as a fraction of its
        // maximum. The value left when Main loads is the last one seen, so asserting 1 means the
        // bar filled completely before the switch.
        Assert.True(WaitFor(() => { if (Scene == "Updates") filled = Gui.self.progress.Value / Gui.self.progress.Max; return Scene == "Main"; }));
        Assert.Equal(1, filled);
        Assert.True(InMain(1.5f));
        Assert.Equal("Racer", Core.cars[car.Id.ToString()]["title"].ToString());
        Assert.True(Shows(": Racer"));
    }

    [Fact]
    public void J9_MainMenuShowsTheDailyBountyAndTheBattleBonus()
    {
        var a = NewEmail();
        BootToLogin();
        LogIn("bob@example.com");
        Assert.True(InMain(1.5f));
        Assert.Contains("[DailyBountyPanel]", Screen);
        var days = Object.FindObjectOfType<DailyBountyPanel>().days;
        // Day 1 is today: its label uses the active color and its count the gold color, while day
        // 2 shows the silver color.
        Assert.Equal((days[0].activeColor, days[0].goldColor), (days[0].day.color, days[0].count.color));
        Assert.Equal(days[1].silverColor, days[1].count.color);
        Assert.Contains("Gui/DailyBountyPanel/Day1/count: 100", Screen);
        Assert.Contains("Gui/DailyBountyPanel/Day7/count: 20", Screen);
        Assert.Contains("Gui/MainMenu/silver: 2000", Screen);
        Tap("DailyBountyPanel.OnPointerClick", 2);
        Assert.DoesNotContain("[DailyBountyPanel]", Screen);
        Assert.Contains("Gui/MainMenu/silver: 2100", Screen);
        // Claiming day 1 adds 100 silver, taking the seeded 2000 to 2100 both on screen and on the
        // server account.
        Assert.Equal(2100, a.Silver);

        // A battle result with silver 40 must show as the random bonus amount after one frame.
        MainMenu.OnBattleResult(JsonMapper.ToObject("{\"r\":\"1\",\"silver\":40}"));
        Host.Frame();
        Assert.Contains("Gui/MainMenu/RandomBonus/Amount: 40", Screen);

        // Moving LoginDay back one day makes the next login count as a new day. With BountyDays at
        // 1 it advances to 2, and the assertion expects gold 55.
        a.LoginDay--;
        a.BountyDays = 1;
        Tap("open Profile");
        Tap("Profile.Logout");
        LogIn("bob@example.com");
        Assert.True(InMain());
        Assert.Equal((2, 55), (a.BountyDays, a.Gold));
    }

    [Fact]
    public void J22_GuestSecuresTheAccountWithEmail()
    {
        var guest = Guest();
        Assert.Equal("temp", guest.Service);
        // A new guest gets a password, which is kept in PlayerPrefs so later boots can log in by
        // themselves.
        Assert.Equal(guest.Pass, PlayerPrefs.GetString("pass"));

        Tap("open Profile");
        Assert.True(Profile.self.socialPanel.activeSelf);
        Tap("Profile.singEmail = ann@example.com");
        Tap("Profile.singName = Ann");
        Tap("Profile.singPassword = secret");
        Tap("Profile.singPasswordRepeat = secret");
        // Binding e-mail reruns the Updates scene and turns the same account into an e-mail one.
        // The social panel is hidden on the next profile open.
        Tap("Profile.SingupEMail", 0);
        Assert.True(WaitFor(() => Scene == "Updates"));
        Assert.True(InMain(1.5f));
        Assert.Equal(("email", "ann@example.com", "Ann"), (guest.Service, guest.Email, guest.Name));
        Assert.Equal((int)AuthService.Email, PlayerPrefs.GetInt("login_service"));
        Tap("open Profile");
        Assert.False(Profile.self.socialPanel.activeSelf);
    }

    [Fact]
    public void J22_GuestBindsGooglePlay()
    {
        var a = Guest();
        NativePluginsHost.GameUser = ("g9", "Gamer");
        Tap("open Profile");
        Tap("Profile.BindGP", 0);
        Assert.True(WaitFor(() => Scene == "Updates"));
        Assert.True(InMain(1.5f));
        Assert.Equal(("gp", "g9", "Gamer"), (a.Service, a.Gp, a.Name));
        // After the bind, the stored user id becomes "gp_" plus the Google Play id.
        Assert.Equal("gp_g9", PlayerPrefs.GetString("user_id"));
    }

    /// <summary>A device whose stored login is a guest without an id signs up a new guest (J3) and enters the game.</summary>
    Account Guest()
    {
        // Only the service key is set, with no user id, so boot signs up a new guest. Single then
        // fails if any other account exists.
        PlayerPrefs.SetInt("login_service", (int)AuthService.Temp);
        BootToLogin();
        Assert.True(InMain(1.5f));
        return Server.Accounts.Single();
    }

    Account NewEmail()
    {
        var a = Server.NewAccount("email");
        a.Email = "bob@example.com";
        a.Pass = "secret";
        return a;
    }

    /// <summary>A device with the language chosen boots to the login screen (or into the stored login).</summary>
    void BootToLogin()
    {
        PlayerPrefs.SetString("lang", "en");
        App.Boot();
        // Boot counts as done only once texts are loaded and the loading overlay is gone. Until
        // then, taps could hit hidden panels.
        Assert.True(WaitFor(() => Localization.dictionary.Count > 0 && !Screen.Contains("[LoadingOverlay]")));
    }

    /// <summary>The message shown, then OK.</summary>
    void Says(string text)
    {
        // The message is given three seconds to appear. If it never does, the whole screen dump
        // becomes the failure message.
        Assert.True(WaitFor(() => Screen.Contains("Gui/ConfirmPanel/text: " + text), 3), string.Join("\n", Screen));
        Tap("ConfirmPanel.Ok", 0);
    }
}
