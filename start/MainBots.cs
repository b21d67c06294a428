using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", matches against bots: the bots window and the bot trials campaign.</summary>
public static partial class Scenes
{
    static void Bots(Gui gui)
    {
        Ui<BotsWindow>(gui, "BotsWindow", false);
        Ui<BotTrialsPanel>(gui, "BotTrialsPanel", false);
    }
}
