/*
 * Shows one car slot in a car picker. A slot with an id previews that car from Core.cars, and an
 * empty slot offers a purchase. A shared static reference lets only one item be selected at a
 * time, and selecting an item tells the hangar which car is chosen. Buying checks gold and silver
 * against the car price before asking for confirmation.
 */
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CarsScrollItem : MonoBehaviour, IPointerClickHandler
{
  public Text title;
  public GameObject backNone;
  public GameObject backIdle;
  public GameObject backSelected;

  public PreviewVehicle vehicle;

  private bool selected = false;

  [HideInInspector]
  public string carId;

  /// <summary>
  /// Holds the one selected item; selecting another item clears this one.
  /// </summary>
  private static CarsScrollItem selectedItem;

  private bool inited;

  public bool Selected
  {
    get
    {
      return selected;
    }
    set
    {
      // Items without a car can never be selected.
      bool hasCar = !string.IsNullOrEmpty(carId);
      selected = !hasCar ? false : value;

      // Exactly one of the three backgrounds ends up active.
      backSelected.SetActive(selected);
      backNone.SetActive(!selected && !hasCar);
      backIdle.SetActive(!selected && hasCar);

      if (selected)
      {
        // The old item's setter runs with false, which skips this branch, so the calls do not
        // recurse.
        if (selectedItem && selectedItem != this)
          selectedItem.Selected = false;

        selectedItem = this;

        Hangar.SelectCar(carId);
      }
    }
  }

  public void Init(string id = "", bool selected = false)
  {
    carId = id;
    Selected = selected;

    Refresh();
  }

  public void Refresh()
  {
    if (!string.IsNullOrEmpty(carId))
    {
      // A missing flag entry is ignored, and the previous flagCode stays.
      try
      {
        vehicle.flagCode = Core.cars[carId]["purchases"]["flag"].ToString();
      }
      catch
      {

      }
      vehicle.Construct(Core.cars[carId]["car"], false);
      title.text = Core.cars[carId]["title"].ToString();
    }
  }

  public void OnClick()
  {
    if (string.IsNullOrEmpty(carId))
    {
      Buy();
    }
    else
    {
      Selected = true;
    }
  }

  public void Buy()
  {
    if ((int)Core.user["gold"] < GameSettings.CarPriceGold || (int)Core.user["silver"] < GameSettings.CarPriceSilver)
    {
      // Only the shortfall in each currency is shown, floored at zero. Example: a price of 10 gold
      // with 4 owned shows 6.
      ConfirmPanel.Show(Localization.Get("no_currency"), null, Mathf.Max(GameSettings.CarPriceGold - (int)Core.user["gold"], 0), Mathf.Max(GameSettings.CarPriceSilver - (int)Core.user["silver"], 0));
      return;
    }

    ConfirmPanel.Show(Localization.Get("buy_car_confirm"), BuyConfirm, GameSettings.CarPriceGold, GameSettings.CarPriceSilver);
  }

  public void BuyConfirm(bool state)
  {
    if (state)
      PHP.Request(PHPAction.BuyCar, null, BuyCallback);
  }

  private void BuyCallback(JsonData response)
  {
    if (PHP.IsSuccess(response, true))
    {


    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    OnClick();
  }
}
