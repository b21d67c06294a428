/*
 * Adds the online-play panels to the Main scene's Gui: a battles list with three offer slots, the
 * hill-king window with ten rating rows and a counter, the regions window and dropdown, and the
 * ratings panel with its bounty popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", online play: battles list, king of the hill, regions, ratings.</summary>
public static partial class Scenes
{
    static void Online(Gui gui)
    {
        var battles = Ui<BattlesList>(gui, "BattlesList");
        battles.container = Ui(battles, "Offers").transform;
        battles.allBids = new List<BattleBid>();
        // The slots are named Bid1 to Bid3 while allBids is 0-based, so allBids[0] is Bid1; all of
        // them start hidden.
        for (int i = 0; i < 3; i++) battles.allBids.Add(Ui<BattleBid>(battles.container, "Bid" + (i + 1), false));
        var hill = Ui<HillKing>(gui, "HillKing", false);
        hill.ratings = new HillkingRating[10];
        for (int i = 0; i < 10; i++) hill.ratings[i] = Ui<HillkingRating>(hill, "Rating" + (i + 1), false);
        hill.timerDest = Label(hill, "TimerDest", "");
        hill.rewardText = Price(hill, "GetReward", out hill.getReward);
        hill.counter = Ui<HillkingCounter>(gui, "HillkingCounter", false);
        hill.counter.activeObjectsToShow = new[] { gui.gameObject };
        hill.counter.text = Label(hill.counter, "Text", "");
        Ui<RegionsWindow>(gui, "RegionsWindow", false).regionPrefab = Resources.Load<RegionPanel>("Prefabs/RegionPanel");
        var regions = Ui<PhotonRegionDropdown>(gui, "PhotonRegionDropdown", false);
        regions.dropdown = Ui<Dropdown>(regions, "Dropdown");
        // Dropdown shows its selected option through captionText, so without this caption the
        // choice is never displayed.
        regions.dropdown.captionText = Ui<Text>(regions.dropdown, "Caption");
        var ratings = Ui<Ratings>(gui, "Ratings", false);
        ratings.count = 10;
        ratings.ratingsBountyWindow = Ui(gui, "RatingsBounty", false);
        ratings.ratingsBountyGold = Ui<Text>(ratings.ratingsBountyWindow, "Gold");
        ratings.ratingsBountySilver = Ui<Text>(ratings.ratingsBountyWindow, "Silver");
        ratings.ratingText = Ui<Text>(ratings.ratingsBountyWindow, "Rating");
    }
}
