using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game per test, driven as the player drives it: the start's GameApp with its backend and
/// rosters, a fresh data folder, and the game's statics back at their first values.
/// </summary>
public abstract class Play : IDisposable
{
    protected GameApp App;
    protected readonly List<string> Log = new List<string>();
    protected Backend Server => App.Server;
    readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected Play()
    {
        Host.ResourcesPath = Path.Combine(Repo(), "Resources");
        Restart();
    }

    /// <summary>The program starts (again) on this test's data folder: the device's prefs and the backend's file stay.</summary>
    protected void Restart()
    {
        App?.Dispose();
        Statics.Restore();
        App = new GameApp(data);
        Host.Log = Log.Add;
        App.Server.Log = Log.Add;
    }

    public void Dispose() => App.Dispose();

    static string Repo([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(Path.GetDirectoryName(file));

    /// <summary>A tap or typed text (GameApp.Do), then the game runs for the given seconds.</summary>
    protected void Tap(string command, float seconds = 1)
    {
        Assert.Null(App.Do(command));
        Host.RunSeconds(seconds);
    }

    /// <summary>
    /// An e-mail account held by the backend, stored on the device as the last login, so the game
    /// logs in by itself (J3) and goes through "Updates" to the main menu. It logged in today already: no daily bounty.
    /// </summary>
    protected Account EnterMain(string email = "player@example.com", string lang = "en", Account a = null)
    {
        a ??= Server.NewAccount("email");
        a.Email = email;
        a.Pass = "secret";
        a.LoginDay = DateOnly.FromDateTime(DateTime.Now).DayNumber;
        PlayerPrefs.SetString("lang", lang);
        PlayerPrefs.SetInt("login_service", (int)AuthService.Email);
        PlayerPrefs.SetString("email", email);
        PlayerPrefs.SetString("pass", "secret");
        App.Boot();
        Assert.True(InMain(1));
        return a;
    }

    /// <summary>Types the e-mail and password into the login panel and taps Login.</summary>
    protected void LogIn(string email, string pass = "secret")
    {
        Tap("LoginPanel.logEmail = " + email);
        Tap("LoginPanel.logPassword = " + pass);
        Tap("LoginPanel.Login", 0);
    }

    /// <summary>Waits for the main menu with the hangar's car loaded, then lets it settle for the given seconds.</summary>
    protected static bool InMain(float settle = 0)
    {
        bool ok = WaitFor(() => Scene == "Main" && Hangar.editedCar != null, 20);
        Host.RunSeconds(settle);
        return ok;
    }

    protected static List<string> Screen => GameApp.Screen();

    protected static bool Shows(string text) => Screen.Any(l => l.Contains(text));

    /// <summary>Runs frames until the screen shows the text; false after the given simulated seconds.</summary>
    protected static bool WaitFor(string text, float seconds = 10) => Host.RunUntil(() => Shows(text), (int)(seconds * 30));

    protected static bool WaitFor(Func<bool> cond, float seconds = 10) => Host.RunUntil(cond, (int)(seconds * 30));

    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>The game's and plug-ins' static fields, snapshot at first use and put back before each test.</summary>
    static class Statics
    {
        static readonly List<(FieldInfo field, object value, object contents)> saved = new List<(FieldInfo, object, object)>();

        static Statics()
        {
            foreach (var type in typeof(Core).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral)
                    {
                        var v = f.GetValue(null);
                        if (v?.GetType().Namespace != "System.Collections.Generic") saved.Add((f, v, null));
                        else saved.Add((f, v, v is IDictionary d ? d.Keys.Cast<object>().Select(k => (k, d[k])).ToList()
                            : v is IList l ? l.Cast<object>().ToList() : null));
                    }
            }
        }

        public static void Restore()
        {
            foreach (var (f, v, contents) in saved)
            {
                if (contents == null) { }
                else if (v is IDictionary d) { d.Clear(); foreach (var (k, x) in (List<(object, object)>)contents) d[k] = x; }
                else if (v is IList l && !l.IsFixedSize) { l.Clear(); foreach (var x in (List<object>)contents) l.Add(x); }
                if (!f.IsInitOnly) f.SetValue(null, v);
            }
            PhotonHost.Reset();
            Facebook.Unity.FacebookHost.Reset();
            GoogleMobileAds.Api.MobileAdsHost.Reset();
            VoxelBusters.NativePlugins.NativePluginsHost.Reset();
            Application.OpenedURLs.Clear();
            Application.QuitRequested = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }
}
