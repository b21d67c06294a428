// Frame carrier for the plug-in stand-ins: runs their deferred work on a later frame, where an SDK's callbacks would arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginLoop : MonoBehaviour
{
    static PluginLoop self;
    List<(int frame, Action action)> queue = new List<(int, Action)>();

    internal static PluginLoop Self
    {
        get
        {
            if (!self)
            {
                var go = new GameObject("PluginLoop");
                DontDestroyOnLoad(go);
                self = go.AddComponent<PluginLoop>();
            }
            return self;
        }
    }

    /// <summary>Runs the action on a later frame than this one; an exception is logged, as Unity logs one thrown in a callback.</summary>
    internal static void Later(Action action) => Self.queue.Add((Time.frameCount, action));

    void Update()
    {
        var due = queue.FindAll(q => q.frame < Time.frameCount);
        queue.RemoveAll(q => q.frame < Time.frameCount);
        foreach (var q in due)
            try { q.action(); } catch (Exception e) { Debug.LogException(e); }
    }
}
