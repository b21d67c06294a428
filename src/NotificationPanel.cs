/*
 * An animated toast shows a message for visibleTime seconds and then closes itself. A new Open
 * restarts the timer and replaces the callback. Dragging closes the toast, and clicking closes it
 * and runs the callback. The closing flag keeps either action from running twice.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NotificationPanel : MonoBehaviour, IAwakeable, IDragHandler, IPointerClickHandler
{
  public float visibleTime;
  public Text text;
  public Animator animator;

  private System.Action callback;

  private bool closing;

  public void OnAwake()
  {
    self = this;
  }

  public void OnStart()
  {

  }

  private static NotificationPanel self;

  public static void Show(string text, System.Action callback = null)
  {
    self.Open(text, callback);
  }

  public void Open(string text, System.Action callback = null)
  {
    // Cancelling first stops an earlier timer from closing the new message too soon.
    CancelInvoke("Close");
    Invoke("Close", visibleTime);
    closing = false;

    this.callback = callback;

    this.text.text = text;
    animator.SetTrigger("Open");
  }

  public void Close()
  {
    CancelInvoke("Close");
    closing = true;

    text.text = string.Empty;
    animator.SetTrigger("Close");
  }

  public void OnDrag(PointerEventData eventData)
  {
    if (!closing)
      Close();
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if (!closing)
    {
      Close();
      if (callback != null)
        callback();
    }
  }
}
