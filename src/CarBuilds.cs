/*
 * Keeps the grid of build tiles for the selected car in step with Hangar.currentCarBuilds and
 * sends save and delete requests for those builds. Refresh rebuilds the grid from scratch: one
 * tile per build, then one add tile, then blank fillers. Save and Remove share one request action
 * and one callback. The static removeIndex tells that callback whether to append the edited car or
 * drop a slot, and the grid is rebuilt afterwards. Scroll shows a window of eight tiles that moves
 * two tiles at a time.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class CarBuilds : MonoBehaviour, IAwakeable
{
  public CarBuild itemPrefab;
  public Transform grid;

  public int fillCount = 8;

  private List<CarBuild> items;

  private int currentIndex;

  private static CarBuilds self;

  #region Singleton

  public void OnAwake()
  {
    self = this;
  }

  public void OnStart()
  {
  }
  #endregion

  public static void Refresh()
  {
    if (!self)
      return;

    self.grid.RemoveChildren();
    self.items = new List<CarBuild>();

    for (int i = 0; i < Hangar.currentCarBuilds.Count; i++)
    {
      CarBuild buildTile = CWUtils.Instantiate(self.itemPrefab, self.grid, true, true, true);
      buildTile.Init(i);
      self.items.Add(buildTile);
    }

    CarBuild addTile = CWUtils.Instantiate(self.itemPrefab, self.grid, true, true, true);
    addTile.Init(-1, true);
    self.items.Add(addTile);

    if (self.fillCount > Hangar.currentCarBuilds.Count + 1)
    {
      // Example: with 3 builds and fillCount 8, the grid gets 3 build tiles, the add tile and 4
      // blanks, which makes 8 in all.
      for (int i = Hangar.currentCarBuilds.Count + 1; i < self.fillCount; i++)
      {
        CarBuild blankTile = CWUtils.Instantiate(self.itemPrefab, self.grid, true, true, true);
        blankTile.Init(-1);
        self.items.Add(blankTile);
      }
    }
    else if ((Hangar.currentCarBuilds.Count + 1) % 2 > 0)
    {
      // When there are more builds, one blank is added if builds plus the add tile is odd.
      // Example: 8 builds plus the add tile makes 9, so a 10th tile keeps the count even for
      // Scroll's two-tile steps.
      CarBuild blankTile = CWUtils.Instantiate(self.itemPrefab, self.grid, true, true, true);
      blankTile.Init(-1);
      self.items.Add(blankTile);
    }

    // Reapplies the stored scroll position, clamped to the new tile count.
    self.Scroll(0);
  }

  /// <summary>
  /// Shared by Save, Remove and SaveCallback: -1 means the pending request adds a build, and any
  /// other value is the slot being deleted.
  /// </summary>
  private static int removeIndex;

  public static void Remove(int index)
  {
    Gui.Loading(true, "loading");
    JsonData data = new JsonData();
    data["save"] = false;
    data["id"] = Hangar.SelectedCarID;
    data["index"] = index;

    removeIndex = index;

    PHP.Request(PHPAction.SaveBuild, data, SaveCallback, false);
  }

  public static void Save()
  {
    for (int i = 0; i < Hangar.currentCarBuilds.Count; i++)
    {
      // Builds are compared as serialized JSON text, so only an exact match counts as a duplicate.
      if (Hangar.editedCar["car"].ToJson(false) == Hangar.currentCarBuilds[i].ToJson(false))
      {
        ConfirmPanel.Show(Localization.Get("build_exists"));
        return;
      }
    }

    Gui.Loading(true, "loading");
    JsonData data = new JsonData();
    data["save"] = true;
    data["id"] = Hangar.SelectedCarID;
    data["car"] = Hangar.editedCar["car"].ToJson(false);

    removeIndex = -1;

    PHP.Request(PHPAction.SaveBuild, data, SaveCallback, false);
  }

  private static void SaveCallback(JsonData responce)
  {
    Gui.Loading(false, "loading");
    if (PHP.IsSuccess(responce, true))
    {
      if (removeIndex < 0)
      {
        // The edited car is turned into JSON text and parsed back, so the stored entry is a
        // separate object.
        Hangar.currentCarBuilds.Add(JsonMapper.ToObject(Hangar.editedCar["car"].ToJson(false)));
      }
      else
      {
        // Rebuilds the list without the removed slot. Later builds shift down one index, and the
        // following Refresh gives their tiles the new indexes.
        JsonData newBuilds = new JsonData();
        newBuilds.SetJsonType(JsonType.Array);

        for (int i = 0; i < Hangar.currentCarBuilds.Count; i++)
          if (i != removeIndex)
            newBuilds.Add(Hangar.currentCarBuilds[i]);

        Hangar.currentCarBuilds = newBuilds;
      }
      Refresh();
    }
  }

  public void Scroll(int move)
  {
    currentIndex += move;
    // Example: with 12 tiles currentIndex is clamped to 0..2, and index 2 shows tiles 4 through
    // 11.
    currentIndex = Mathf.Clamp(currentIndex, 0, (items.Count - 8) / 2);

    for (int i = 0; i < items.Count; i++)
    {
      // A tile is visible when its index lies between currentIndex*2 and currentIndex*2+7.
      if (i < currentIndex * 2 || i - currentIndex * 2 > 7)
        items[i].gameObject.SetActive(false);
      else
        items[i].gameObject.SetActive(true);
    }
  }
}
