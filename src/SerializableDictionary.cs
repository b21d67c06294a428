using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary kept as parallel key and value lists, which Unity can serialize.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : ISerializationCallbackReceiver
{
    public Dictionary<TKey, TValue> dic = new Dictionary<TKey, TValue>();

    public List<TKey> keys = new List<TKey>();
    public List<TValue> values = new List<TValue>();

    public SerializableDictionary() { }

    public SerializableDictionary(SerializableDictionary<TKey, TValue> obj)
    {
        dic = new Dictionary<TKey, TValue>(obj.dic);
    }

    public void OnBeforeSerialize()
    {
        keys = new List<TKey>(dic.Keys);
        values = new List<TValue>(dic.Values);
    }

    public void OnAfterDeserialize()
    {
        dic = new Dictionary<TKey, TValue>();
        // A null key (e.g. a missing object) cannot be stored and is skipped.
        for (int i = 0; i < Mathf.Min(keys.Count, values.Count); i++)
        {
            if (keys[i] != null)
                dic[keys[i]] = values[i];
        }
    }
}
