using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", news, the store and ads, settings and the tutorial; the battle background of "War".</summary>
public static partial class Scenes
{
    static void Shop(Gui gui)
    {
        var news = Ui<NewsPanel>(gui, "NewsPanel");
        news.newsButton = Ui(gui, "NewsButton");
        news.noNewsMsg = Label(news, "NoNews", "no_news").gameObject;
        var shop = Ui<Purchaser>(gui, "Purchaser", false);
        shop.coin = Label(shop, "AdCoin", "free").gameObject;
        shop.coin.SetActive(false);
        Ui<SettingsMenu>(gui, "SettingsMenu", false);
        Tutorial(gui);
    }

    /// <summary>Tutorials: 0 the garage, 1 weapons (it opens the garage's weapons tab), 2 the battle (step 0 in Main, the rest in a car test).</summary>
    static void Tutorial(Gui gui)
    {
        var tutor = Ui<TutorialPanel>(gui, "TutorialPanel");
        tutor.charPanel = Ui(tutor, "Character", false);
        tutor.message = Label(tutor.charPanel, "Message", "");
        tutor.list = Ui(tutor, "List", false);
        var tabs = Ui<ToggleGroup>(tutor, "GarageTabs");
        tutor.weaponsToggle = Ui<Toggle>(tabs, "Weapons");
        tutor.weaponsToggle.group = tabs;
        tutor.weaponsToggle.onValueChanged.AddListener(on => { if (on && HangarDetails.self) HangarDetails.self.SetActiveTab(1); });
        foreach (int steps in new[] { 2, 2, 3 })
        {
            var t = new TutorialPanel.TutorialObject { steps = steps };
            for (int s = 0; s < steps; s++)
                t.objects.Add(Ui(tutor, "Hint" + tutor.tutorObjects.Count + "_" + s, false));
            tutor.tutorObjects.Add(t);
        }
    }

    /// <summary>The battle background: a repeating far layer whose effect (snow) follows the "fx" setting.</summary>
    static void Environment()
    {
        var layer = new GameObject("Mountains", typeof(ParallaxRepeater)).GetComponent<ParallaxRepeater>();
        layer.transform.SetParent(new GameObject("Environment", typeof(EnvironmentController)).transform, false);
        layer.width = 40;
        layer.parallax = 0.5f;
        layer.fx = new[] { new GameObject("Snow") };
        layer.fx[0].transform.SetParent(layer.transform, false);
    }
}
