/*
 * Opens the set url on click, unless the url is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickLink : MonoBehaviour, IPointerClickHandler
{
  public string url;
  public void OnPointerClick(PointerEventData eventData)
  {
    if (!string.IsNullOrEmpty(url))
      Application.OpenURL(url);
  }
}
