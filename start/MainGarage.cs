using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", the garage and laboratory.</summary>
public static partial class Scenes
{
    static void Garage(Gui gui)
    {
        var preview = new GameObject("EditingVehicle", typeof(PreviewVehicle)).GetComponent<PreviewVehicle>();
        preview.mainPreviewCar = true;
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
    }
}
