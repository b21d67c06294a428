using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", online play: battles list, king of the hill, regions, ratings.</summary>
public static partial class Scenes
{
    static void Online(Gui gui)
    {
        Ui<BattlesList>(gui, "BattlesList");
        var hill = Ui<HillKing>(gui, "HillKing", false);
        hill.ratings = new HillkingRating[10];
        for (int i = 0; i < 10; i++) hill.ratings[i] = Ui<HillkingRating>(hill, "Rating" + (i + 1));
        Ui<RegionsWindow>(gui, "RegionsWindow", false);
        Ui<PhotonRegionDropdown>(gui, "PhotonRegionDropdown", false);
        Ui<Ratings>(gui, "Ratings", false).count = 10;
    }
}
