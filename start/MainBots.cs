using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", matches against bots: the bots window and the bot trials campaign ("open BotTrialsPanel").</summary>
public static partial class Scenes
{
    static void Bots(Gui gui)
    {
        Ui<BotsWindow>(gui, "BotsWindow", false);
        var trials = Ui<BotTrialsPanel>(gui, "BotTrialsPanel", false);
        trials.itemPrefab = Resources.Load<BotTrialsLevel>("Prefabs/BotTrialsLevel");
        trials.container = Ui(trials, "Container").transform;
        trials.itemsPerPage = 6;
        trials.chapterTitle = Label(trials, "Chapter", "");
        Ui<Pagination>(trials, "Pagination").ipagination = trials.gameObject;
    }
}
