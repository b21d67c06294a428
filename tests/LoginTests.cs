using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Scene "Login" to "Main": boot, language, sign-up, log-in, auto-login, entering the game.</summary>
public class LoginTests : Play
{
    [Fact]
    public void J1_J2_BootLoadsTextsAndAsksForTheLanguageOnFirstRun()
    {
        App.Boot();
        Assert.True(WaitFor(() => Localization.langs.Count > 0));
        Assert.Contains("[PanelLangs]", Screen);
        Tap("PanelLangs.Next");
        Assert.Equal("ru", PlayerPrefs.GetString("lang"));
        Tap("PanelLangs.Select");
        Assert.DoesNotContain("[PanelLangs]", Screen);
        Assert.Contains("Gui/LoginPanel/Login/GPLogin: login_gp", Screen);
    }

    [Fact]
    public void J3_J8_J9_StoredAccountLogsInAndReachesTheMainMenu()
    {
        var a = EnterMain();
        Assert.Equal(a.Id.ToString(), Core.userID);
        Assert.Contains("Gui/MainMenu/silver: " + a.Silver, Screen);
    }
}
