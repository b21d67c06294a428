using System.Linq;
using UnityEngine;

/// <summary>
/// Typed contacts ("Contact.Hit A B"): the host reports that two objects touched, as Unity's physics
/// would. A and B are "Type[i]" with an optional child path ("Melee/Blade"), counting only objects that
/// still have an enabled collider there (a bolt that stuck has none); their first colliders meet.
/// </summary>
public static class Contact
{
    /// <summary>A trigger on either side sends OnTriggerEnter2D to both, else OnCollisionEnter2D to both.</summary>
    public static void Hit(string a, string b)
    {
        Collider2D ca = Collider(a), cb = Collider(b);
        if (ca.isTrigger || cb.isTrigger)
        {
            Host.SendTrigger(ca.gameObject, cb);
            Host.SendTrigger(cb.gameObject, ca);
        }
        else
        {
            Host.SendCollision(ca.gameObject, cb);
            Host.SendCollision(cb.gameObject, ca);
        }
    }

    static Collider2D Collider(string path)
    {
        var parts = path.Split('/', 2);
        var type = GameApp.FindType(parts[0], out int i);
        return Object.FindObjectsOfType<Component>().Where(type.IsInstanceOfType)
            .Select(c => (parts.Length > 1 ? c.transform.Find(parts[1]) : c.transform)?.GetComponents<Collider2D>().FirstOrDefault(k => k.enabled))
            .Where(k => k).ElementAt(i);
    }
}
