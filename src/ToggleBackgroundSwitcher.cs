/*
 * Mirrors a Toggle's state onto groups of GameObjects and two events. Switch turns actives on and
 * inactives off when the toggle is on, and the reverse when it is off, then applies the enable and
 * disable lists for that state. SyncState, run at Start, subscribes Switch to the toggle and
 * applies the current state at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleBackgroundSwitcher : MonoBehaviour
{
    public Toggle toggle;
    public GameObject[] actives;
    public GameObject[] inactives;
    public GameObject[] enableOnActivated;
    public GameObject[] enableOnInactivated;
    public GameObject[] disableOnActivated;
    public GameObject[] disableOnInactivated;

    public Toggle.ToggleEvent onActive;
    public Toggle.ToggleEvent onInactive;

    void Start () {

        SyncState();
    }

    [ContextMenu("Set On")]
    public void SetOn()
    {
        // Falls back to a Toggle on this object when none is assigned; changing isOn fires
        // onValueChanged, and so Switch, once SyncState has subscribed.
        if(toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }
        if (toggle)
        {
            toggle.isOn = true;
        }
    }

    [ContextMenu("Set Off")]
    public void SetOff()
    {
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }
        if (toggle)
        {
            toggle.isOn = false;
        }
    }

    [ContextMenu("Sync State")]
    public void SyncState()
    {
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }
        if (toggle)
        {
            toggle.onValueChanged.AddListener(Switch);
            Switch(toggle.isOn);
        }
    }

    public void Switch(bool isOn)
    {
        SetStates(actives, isOn);
        SetStates(inactives, !isOn);

        if (isOn)
        {
            SetStates(enableOnActivated, true);
            SetStates(disableOnActivated, false);
            // onActive always receives true and onInactive always receives false.
            onActive.Invoke(true);
        }
        else
        {
            SetStates(enableOnInactivated, true);
            SetStates(disableOnInactivated, false);
            onInactive.Invoke(false);
        }
    }

    private void SetStates(GameObject[] objects, bool state)
    {
        foreach (GameObject go in objects)
        {
            // Null entries in the arrays are skipped.
            if (go)
                go.SetActive(state);
        }
    }
}
