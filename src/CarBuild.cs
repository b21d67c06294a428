/*
 * Shows one saved build of the selected car as a tile. Its slot index into Hangar.currentCarBuilds
 * decides whether it previews that build with a level label, shows an add button, or stays blank.
 * Clicking a filled tile loads the build into the hangar editor, and delete asks for confirmation
 * before CarBuilds removes the slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CarBuild : MonoBehaviour, IPointerClickHandler
{
  public PreviewVehicle vehicle;
  public Text level;
  public Button trash;
  public Button add;

  private int index = -1;

  public void Init(int index, bool addButton = false)
  {
    this.index = index;
    // Only indexes inside the current build list get a preview; other tiles become the add tile or
    // a blank filler.
    if (index >= 0 && Hangar.currentCarBuilds.Count > index)
    {
      // The level label appears only once the preview has finished constructing.
      vehicle.OnConstruct += OnConstructed;
      vehicle.Construct(Hangar.currentCarBuilds[index], false);
      trash.gameObject.SetActive(true);
    }
    else if (addButton)
    {
      add.gameObject.SetActive(true);
    }
  }

  public void OnConstructed(VehicleBase veh)
  {
    level.gameObject.SetActive(true);
    level.text = veh.CalcLevel() + " " + Localization.Get("lvl");
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if (index >= 0 && Hangar.currentCarBuilds.Count > index)
    {
      Hangar.self.editingVehicle.Construct(Hangar.currentCarBuilds[index], false);
      Hangar.self.SetCarEdited(true);
    }
  }

  public void Delete()
  {
    ConfirmPanel.Show(Localization.Get("delete_build_confirm"), DeleteCallback);
  }

  private void DeleteCallback(bool confirmed)
  {
    if (confirmed)
    {
      CarBuilds.Remove(index);
    }
  }

  public void Save()
  {
    CarBuilds.Save();
  }
}
