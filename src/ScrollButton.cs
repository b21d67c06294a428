/*
 * On click, moves a ScrollRect by a fixed step in pixels, converted to the normalized 0..1 scroll
 * position, either horizontally or vertically.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollButton : MonoBehaviour, IPointerClickHandler
{
    public ScrollRect scroll;
    public bool moveHorizontal;

    public float step;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (scroll)
        {
            if (moveHorizontal)
            {
                // The scrollable distance is the content size minus the viewport size. Example:
                // content 1000, viewport 400 and step 150 give 150 / 600 = 0.25 of the range,
                // clamped to stay within 0..1. A negative step scrolls back.
                float scrollWidth = Mathf.Max(0, scroll.content.rect.width - scroll.viewport.rect.width);
                float stepPerc = step / scrollWidth;
                scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition + stepPerc); 
            }
            else
            {
                float scrollHeight = Mathf.Max(0, scroll.content.rect.height - scroll.viewport.rect.height);
                float stepPerc = step / scrollHeight;
                scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + stepPerc);
            }
        }
    }
}
