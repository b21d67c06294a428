using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main": the menu, the garage and laboratory, online play, chat, profile and shop.</summary>
public static partial class Scenes
{
    static void MainMenu()
    {
        var gui = Common();
        var preview = new GameObject("EditingVehicle", typeof(PreviewVehicle)).GetComponent<PreviewVehicle>();
        preview.mainPreviewCar = true;

        Ui<global::MainMenu>(gui, "MainMenu");
        Ui<NewsPanel>(gui, "NewsPanel");
        var bounty = Ui<DailyBountyPanel>(gui, "DailyBountyPanel", false);
        bounty.days = new DailyBountyDay[7];
        for (int i = 0; i < 7; i++) bounty.days[i] = Ui<DailyBountyDay>(bounty, "Day" + (i + 1));

        var hangar = Ui<Hangar>(gui, "Hangar");
        hangar.editingVehicle = preview;
        var builds = Ui<CarBuilds>(gui, "CarBuilds");
        Ui<HangarDetails>(gui, "HangarDetails").buildPanel = builds;
        var info = Ui<ShopInfoPanel>(gui, "ShopInfoPanel", false);
        var lab = Ui<Laboratory>(gui, "Laboratory");
        lab.panels = new LabPanel[3];
        foreach (LabPanel.Type type in new[] { LabPanel.Type.Available, LabPanel.Type.Shop, LabPanel.Type.Research })
        {
            var panel = lab.panels[(int)type] = Ui<LabPanel>(lab, "LabPanel" + type, type == LabPanel.Type.Available);
            panel.type = type;
            panel.itemsPerPage = 8;
            panel.infoPanel = info;
        }
        Ui<LabDetailsPanel>(gui, "LabDetailsPanel", false);
        Ui<FlagChanger>(gui, "FlagChanger", false);

        Ui<BattlesList>(gui, "BattlesList");
        var hill = Ui<HillKing>(gui, "HillKing", false);
        hill.ratings = new HillkingRating[10];
        for (int i = 0; i < 10; i++) hill.ratings[i] = Ui<HillkingRating>(hill, "Rating" + (i + 1));
        Ui<RegionsWindow>(gui, "RegionsWindow", false);
        Ui<PhotonRegionDropdown>(gui, "PhotonRegionDropdown", false);
        Ui<BotsWindow>(gui, "BotsWindow", false);
        Ui<BotTrialsPanel>(gui, "BotTrialsPanel", false);
        var ratings = Ui<Ratings>(gui, "Ratings", false);
        ratings.count = 10;

        Ui<Profile>(gui, "Profile", false);
        Ui<AvatarEditor>(gui, "AvatarEditor", false);
        Ui<GlobalChat>(gui, "GlobalChat", false);
        var chat = Ui<ChatPanel>(gui, "ChatPanel", false);
        var profile = Ui<ChatProfile>(gui, "ChatProfile", false);
        var contacts = Ui<ChatContacts>(gui, "ChatContacts", false);
        contacts.chatPanel = chat;
        contacts.profilePanel = profile;
        Ui<NotificationPanel>(gui, "NotificationPanel", false);

        Ui<Purchaser>(gui, "Purchaser", false);
        Ui<SettingsMenu>(gui, "SettingsMenu", false);
        Ui<TutorialPanel>(gui, "TutorialPanel", false);
    }
}
