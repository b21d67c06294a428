/*
 * One shared dialog shows a message with either a single OK button or confirm and cancel buttons,
 * plus optional gold, silver and crystal amounts. Each Show call replaces the pending callback, so
 * only the latest caller gets an answer. Ok and Cancel report back and then hide the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPanel : MonoBehaviour, IAwakeable
{
  public Text text;
  public GameObject btnOK;
  public GameObject btnConfirm;
  public GameObject btnCancel;

  public GameObject gold;
  public GameObject silver;
  public GameObject crystal;
  public Text goldText;
  public Text silverText;
  public Text crystalText;

  /// <summary>
  /// Each Show sets only one of callback and voidCallback and clears the other.
  /// </summary>
  private Action<bool> callback;
  private Action voidCallback;

  private static ConfirmPanel self;

  public void OnAwake()
  {
    self = this;
  }

  public void OnStart()
  {

  }

  public static void Show(string text, Action Callback)
  {
    if (!self)
      return;

    if (!self.gameObject)
      return;

    self.callback = null;
    self.voidCallback = Callback;

    self.gameObject.SetActive(true);
    self.text.text = text;

    self.btnOK.SetActive(true);
    self.gold.SetActive(false);
    self.silver.SetActive(false);
    self.crystal.SetActive(false);

    self.btnConfirm.SetActive(false);
    self.btnCancel.SetActive(false);
  }

  public static void Show(string text, Action<bool> Callback = null, int gold = 0, int silver = 0, int crystal = 0)
  {
    if (!self)
      return;

    if (!self.gameObject)
      return;

    self.voidCallback = null;
    self.callback = Callback;

    self.gameObject.SetActive(true);
    self.text.text = text;

    // A zero amount hides that currency's icon, but its text is still set.
    if (self.gold)
      self.gold.SetActive(gold != 0);

    if (self.silver)
      self.silver.SetActive(silver != 0);
    
    if (self.crystal)
      self.crystal.SetActive(crystal != 0);

    if (self.goldText)
      self.goldText.text = gold.ToString();

    if (self.silverText)
      self.silverText.text = silver.ToString();
    
    if (self.crystalText)
      self.crystalText.text = crystal.ToString();

    // A null callback makes the dialog a plain notice with only an OK button, which just closes
    // it.
    self.btnOK.SetActive(Callback == null);

    self.btnConfirm.SetActive(Callback != null);
    self.btnCancel.SetActive(Callback != null);
  }

  public void Ok()
  {
    if (callback != null)
      callback(true);

    if (voidCallback != null)
      voidCallback();

    gameObject.SetActive(false);
  }

  public void Cancel()
  {
    // Cancel never calls voidCallback; that callback only runs on Ok.
    if (callback != null)
      callback(false);

    gameObject.SetActive(false);
  }
}
