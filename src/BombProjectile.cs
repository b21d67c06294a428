/*
 * Projectile that explodes bombDelay seconds after it hits or is attached. The explosion frees and
 * shows the effect object and plays a sound. Only on the copy that was not replicated, it damages
 * each enemy part within bombRadius once. It then destroys the projectile.
 */
using UnityEngine;
using System.Collections.Generic;

public class BombProjectile : Projectile 
{  
    #region Attributes
    [Header("Bomb")]
    public AudioClip explosionSound;													// звук взрыва
    public float bombDamage;															// урон в радиусе взрыва
    public float bombDelay;																// задержка взрыва
    public float bombRadius;															// радиус взрыва

    public GameObject fx;																//взрыв
    private GameObject fxInst;	// инстанс взрыв
    #endregion

    #region Activate
    public override void Activate (Weapon weapon, bool replicated, int id)
    {
        // Extends the lifetime by the same delay the explosion waits.
        liveSpan += bombDelay;
        base.Activate (weapon, replicated, id);
    }

    protected override void OnHit(Collider2D other, bool missed = false, Additional part = null)
    {
        base.OnHit(other, missed, part);
        Invoke("Explode", bombDelay);
    }
    #endregion

    #region RPC
    public override void AttachTo(Transform parent, Vector3 position, Quaternion rotation)
    {
        base.AttachTo(parent, position, rotation);
        
        Invoke("Explode", bombDelay);
    }
    #endregion

    #region Explode

    void Explode ()
    {
        if (fx)
        {
            fx.SetActive(true);
            // Detached so the effect keeps playing after the projectile is destroyed below; it is
            // removed 5 seconds later.
            fx.transform.SetParent(null);
            Destroy(fx, 5);
        }

        if(explosionSound)
            SoundManager.Play(explosionSound, 1, false);

        if (!replicated)
        {
            // A cast with a zero direction returns every collider overlapping the circle.
            var hits = Physics2D.CircleCastAll(transform.position, bombRadius, Vector2.zero);

            var damagedParts = new List<Additional>();
            foreach (var hit in hits)
            {
                var other = hit.collider.GetComponentInParentRecursively<Additional>();

                // damagedParts stops a part with several colliders inside the radius from taking
                // damage more than once.
                if (!other || other.immortal || other.vehicle == weapon.vehicle || damagedParts.Contains(other))
                    continue;

                // назначить урон
                var dmg = other.ApplyDamage(bombDamage, hit.collider);
                weapon.OnHit(other.transform.position, dmg, false, other.GetArmor() > 0, false);
                damagedParts.Add(other);
            }
        }
        Destroy(gameObject);
    }
    #endregion
}
