/*
 * Builds the Main scene from the Common objects, then the menu with its random-bonus popup and a
 * bounty panel whose Day1 to Day7 rows match GameSettings.DailyBounties' seven entries. Each
 * area's builder then adds its panels to the same canvas.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main": the menu, then each area's panels (one file an area).</summary>
public static partial class Scenes
{
    static void MainMenu()
    {
        var gui = Common();
        var menu = Ui<global::MainMenu>(gui, "MainMenu");
        menu.randomBonusPanel = Ui(menu, "RandomBonus", false);
        menu.randomBonusText = Ui<Text>(menu.randomBonusPanel, "Amount");
        var bounty = Ui<DailyBountyPanel>(gui, "DailyBountyPanel", false);
        bounty.days = new DailyBountyDay[7];
        for (int i = 0; i < 7; i++) bounty.days[i] = Ui<DailyBountyDay>(bounty, "Day" + (i + 1));
        Shop(gui);
        Garage(gui);
        Online(gui);
        Bots(gui);
        Social(gui);
    }
}
