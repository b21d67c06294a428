/*
 * Forwards each drag on this UI object to the receiver's OnDraged method, if the receiver has one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragEventTranslater : MonoBehaviour, IDragHandler
{
    public MonoBehaviour receiver;
    
    public void OnDrag(PointerEventData eventData)
    {
        if (receiver)
        {
            receiver.SendMessage("OnDraged", eventData, SendMessageOptions.DontRequireReceiver);
        }
    }
}
