using UnityEngine;

/// <summary>
/// Damage over time on a part: every period seconds until it expires, while the target lives.
/// </summary>
public class Debuff
{
    public Additional owner;

    Additional target;
    float damage;
    float period;
    DamageType type;
    float endTime;
    float nextTime;

    float time { get { return Time.timeSinceLevelLoad; } }

    public Debuff(Additional owner, Additional target, float damage, float duration, float period, DamageType type)
    {
        this.owner = owner;
        this.target = target;
        this.damage = damage;
        this.period = period;
        this.type = type;
        Refresh(duration);
    }

    public void Refresh(float duration)
    {
        endTime = time + duration;
    }

    /// <summary>
    /// The first tick is immediate. Only the owner's side applies damage, as every peer runs this.
    /// </summary>
    public void Calc()
    {
        if (time > endTime || time < nextTime || !target || !target.isAlive || !owner)
            return;
        nextTime = time + period;
        if (owner.isLocal || owner.isControlledByBot)
        {
            target.ApplyDamage(damage, type);
            owner.MakeFlyDamage(target.transform.position, damage, false, false, type);
        }
    }
}
