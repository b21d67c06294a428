/*
 * Lets another event fire a given button's onClick listeners as if it were clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvokeButtonEvents : MonoBehaviour
{
    public void InvokeOnClickEvents(Button btn)
    {
        if(btn && btn.onClick != null)
        {
            btn.onClick.Invoke();
        }
    }
}
