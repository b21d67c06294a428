/*
 * Shows the registered exhaust's reload progress on a fill image each frame, forwards presses to
 * it while alive, and hides itself otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccelerateButton : MonoBehaviour
{
    public Image reload;
    [HideInInspector]
    public ExhaustBase exhaust;

    void Update()
    {
        if (exhaust && exhaust.isAlive)
        {
            reload.fillAmount = exhaust.GetReloadingTime();
        }
        else this.gameObject.SetActive(false);
	}

    public void Action()
    {
        if (exhaust && exhaust.isAlive)
        {
            exhaust.Action();
        }
    }
}
