/*
 * Opens or closes the menu by setting the Animator's IsOpen parameter, or by toggling the object's
 * active state when there is no Animator.
 */
using UnityEngine;

public class SlideMenu : MonoBehaviour
{
    public void SetState(bool isOpen)
    {
        Animator anim = GetComponent<Animator>();
        if (anim)
        {
            anim.SetBool("IsOpen", isOpen);
        }
        else
        {
            gameObject.SetActive(isOpen);
        }
    }
}
