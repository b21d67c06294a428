/*
 * Forwards pointer-down events to the receiver as an OnTapped message, ignoring receivers without
 * that method.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PonterDownEventTranslater : MonoBehaviour, IPointerDownHandler 
{
    public MonoBehaviour receiver;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if(receiver)receiver.SendMessage("OnTapped", eventData, SendMessageOptions.DontRequireReceiver);
    }
}
