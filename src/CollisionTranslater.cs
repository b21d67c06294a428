using UnityEngine;

/// <summary>
/// Forwards collision and trigger enters on its object to the part that owns it.
/// </summary>
public class CollisionTranslater : MonoBehaviour
{
    public Additional owner;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (owner)
            owner.OnEnterTrigger(other);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (owner)
            owner.OnEnterCollision(collision);
    }
}
