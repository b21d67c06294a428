/*
 * Builds the Main scene's garage and laboratory objects under the shared Gui canvas and wires
 * their serialized references by hand, as a saved scene would. Panels passed false start inactive,
 * so FindObjectsOfType and GameApp's commands cannot reach them until they are opened. The
 * laboratory's three LabPanels double as TabsScroller tabs and share one ShopInfoPanel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", the garage and laboratory (the laboratory opens from the menu: "open Laboratory"; its lists are tabs: "TabsScroller.ShowTab i").</summary>
public static partial class Scenes
{
    static void Garage(Gui gui)
    {
        var preview = new GameObject("EditingVehicle", typeof(PreviewVehicle)).GetComponent<PreviewVehicle>();
        preview.mainPreviewCar = true;
        var hangar = Ui<Hangar>(gui, "Hangar");
        hangar.editingVehicle = preview;
        hangar.editingVehicleTitle = Ui<InputField>(hangar, "Title");
        // Writing the title through GameApp's field command sets its text, which fires this
        // listener and marks the car edited.
        hangar.editingVehicleTitle.onValueChanged.AddListener(_ => hangar.SetCarEdited(true));
        var builds = Ui<CarBuilds>(gui, "CarBuilds", false);
        var details = Ui<HangarDetails>(gui, "HangarDetails");
        details.buildPanel = builds;
        details.itemPrefab = Resources.Load<HangarItem>("Prefabs/HangarItem");
        var info = Ui<ShopInfoPanel>(gui, "ShopInfoPanel", false);
        info.attrNames = new Text[6];
        info.attrValues = new Text[6];
        for (int i = 0; i < 6; i++)
        {
            info.attrNames[i] = Ui<Text>(info, "Name" + i);
            info.attrValues[i] = Ui<Text>(info, "Value" + i);
        }
        var lab = Ui<Laboratory>(gui, "Laboratory", false);
        lab.researchingDetailPanel = Ui(gui, "ResearchingDetail", false);
        lab.researchingDetailProgress = Ui<Image>(lab.researchingDetailPanel, "Progress");
        lab.panels = new LabPanel[3];
        var tabs = lab.gameObject.AddComponent<TabsScroller>();
        tabs.active = 0;
        tabs.tabs = new System.Collections.Generic.List<RectTransform>();
        foreach (LabPanel.Type type in new[] { LabPanel.Type.Available, LabPanel.Type.Shop, LabPanel.Type.Research })
        {
            // lab.panels is indexed by the enum value, so each LabPanel.Type must fit the three
            // slots. Tabs are added in loop order, so tab 0 is the Available panel, the only one
            // built active, which matches tabs.active.
            var panel = lab.panels[(int)type] = Ui<LabPanel>(lab, "LabPanel" + type, type == LabPanel.Type.Available);
            panel.type = type;
            panel.itemsPerPage = 8;
            panel.infoPanel = info;
            panel.itemPrefab = Resources.Load<LabItem>("Prefabs/LabItem");
            panel.pagination = Ui<Pagination>(panel, "Pagination");
            // The pagination reports back to its own panel's GameObject.
            panel.pagination.ipagination = panel.gameObject;
            tabs.tabs.Add((RectTransform)panel.transform);
        }
        var d = Ui<LabDetailsPanel>(gui, "LabDetailsPanel", false);
        d.phrasePrefab = Resources.Load<LabDetailsPhraseCategory>("Prefabs/LabDetailsPhraseCategory");
        d.colorIdle = new Color32(255, 255, 255, 255);
        d.colorCurrentLevel = new Color32(255, 200, 0, 255);
        d.goldText = Price(d, "UpgradeGold", out d.priceGold);
        d.silverText = Price(d, "UpgradeSilver", out d.priceSilver);
        d.countGoldText = Price(d, "CountGold", out d.countPriceGold);
        d.countSilverText = Price(d, "CountSilver", out d.countPriceSilver);
        d.researchGoldText = Price(d, "ResearchGold", out d.researchPriceGold);
        d.researchSilverText = Price(d, "ResearchSilver", out d.researchPriceSilver);
        Ui<FlagChanger>(gui, "FlagChanger", false);
    }

    /// <summary>A price: its currency icon holding the amount, shown or hidden together.</summary>
    static Text Price(Component parent, string name, out GameObject holder)
    {
        // holder is the icon object the caller shows or hides, for example d.priceGold for
        // "UpgradeGold"; the returned Text is its child "Amount".
        holder = Ui(parent, name);
        return Ui<Text>(holder, "Amount");
    }
}
