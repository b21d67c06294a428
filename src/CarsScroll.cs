/*
 * Pages through a list of car items, keeping a window of visibleCount of them active. Up and Down
 * slide the window by one item: the item leaving is switched off and the item entering is switched
 * on. Clear resets the window and empties the grid, and Refresh redraws the items whose carId
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarsScroll : MonoBehaviour
{
  public RectTransform grid;
  public int visibleCount = 4;
  private int visibleIndex = 0;

  private List<CarsScrollItem> items = new List<CarsScrollItem>();

  public void Add(string id = "", bool selected = false)
  {
  }

  public void Clear()
  {
    visibleIndex = 0;
    items.Clear();
    grid.RemoveChildren();
  }

  public void Up()
  {
    if ((visibleIndex + visibleCount) < items.Count)
    {
      items[visibleIndex].gameObject.SetActive(false);
      items[visibleIndex + visibleCount].gameObject.SetActive(true);
      visibleIndex++;
    }
  }

  public void Down()
  {
    if (visibleIndex > 0)
    {
      visibleIndex--;
      items[visibleIndex].gameObject.SetActive(true);
      if ((visibleIndex + visibleCount) < items.Count)
      {
        items[visibleIndex + visibleCount].gameObject.SetActive(false);
      }
    }
  }

  public void Refresh(string id)
  {
    foreach (CarsScrollItem item in items)
    {
      if (item.carId == id)
        item.Refresh();
    }
  }
}
