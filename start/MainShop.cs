using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", news, the store and ads, settings and the tutorial.</summary>
public static partial class Scenes
{
    static void Shop(Gui gui)
    {
        Ui<NewsPanel>(gui, "NewsPanel");
        Ui<Purchaser>(gui, "Purchaser", false);
        Ui<SettingsMenu>(gui, "SettingsMenu", false);
        Ui<TutorialPanel>(gui, "TutorialPanel", false);
    }
}
