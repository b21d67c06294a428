/*
 * Switches the hit area and its animator's Active flag together, and passes each overlapping
 * collider to the owning weapon on every physics step.
 */
using UnityEngine;

public class DamageCollider : MonoBehaviour 
{
    public Animator 			animator;
    public Weapon 				weapon;

    public void SetActive (bool state)
    {
        gameObject.SetActive(state);

        if (animator)
        {
            animator.SetBool("Active", state);
        }
    }

    public void OnTriggerStay2D(Collider2D other)
    {
        if (weapon)
            weapon.OnDamageCollider(other);
    }
}
