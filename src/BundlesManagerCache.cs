using UnityEngine;

public partial class BundlesManager
{
    /// <summary>
    /// The cached asset of a bundle, converted to T: a component of a cached GameObject, or the
    /// GameObject of a cached component. Null when missing, destroyed or of another kind.
    /// </summary>
    public static T Get<T>(string bundleName) where T : UnityEngine.Object
    {
        UnityEngine.Object obj;
        if (!cache.TryGetValue(bundleName, out obj) || !obj)
            return null;
        if (obj is T)
            return (T)obj;
        var go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
        if (!go)
            return null;
        if (typeof(T) == typeof(GameObject))
            return go as T;
        return typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : null;
    }
}
