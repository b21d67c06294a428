/*
 * Gathers every IAwakeable and IUpdateable in its hierarchy, inactive children included, during
 * Awake and calls OnAwake on each awakeable; in Start it calls OnStart on the same set.
 */
using UnityEngine;

public class Awaker : MonoBehaviour
{
    public IAwakeable[] awakeables;
    public IUpdateable[] updateables;

    void Awake()
    {
        awakeables = GetComponentsInChildren<IAwakeable>(true);
        updateables = GetComponentsInChildren<IUpdateable>(true);

        foreach(IAwakeable awakeable in awakeables)
        {
            awakeable.OnAwake();
        }
    }

    void Start()
    {
        foreach (IAwakeable awakeable in awakeables)
        {
            awakeable.OnStart();
        }
    }
}
