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
        for (int i = 0; i < 3; i++) battles.allBids.Add(Ui<BattleBid>(battles.container, "Bid" + (i + 1), false));
        var hill = Ui<HillKing>(gui, "HillKing", false);
        hill.ratings = new HillkingRating[10];
        for (int i = 0; i < 10; i++) hill.ratings[i] = Ui<HillkingRating>(hill, "Rating" + (i + 1), false);
        Ui<RegionsWindow>(gui, "RegionsWindow", false);
        Ui<PhotonRegionDropdown>(gui, "PhotonRegionDropdown", false);
        Ui<Ratings>(gui, "Ratings", false).count = 10;
    }
}
