/*
 * Keeps a float per VehicleAttribute in the base class's dic. The indexer reads through
 * TryGetValue without storing anything, so reading an attribute never adds it to what the
 * enumerator yields.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A part's attribute values; an unset attribute reads 0. Enumerates the stored entries only.
/// </summary>
[Serializable]
public class VehicleAttributes : SerializableDictionary<VehicleAttribute, float>, IEnumerable<KeyValuePair<VehicleAttribute, float>>
{
    public VehicleAttributes() { }

    public VehicleAttributes(VehicleAttributes obj) : base(obj) { }

    public float this[VehicleAttribute attribute]
    {
        get { float v; return dic.TryGetValue(attribute, out v) ? v : 0f; }
        set { dic[attribute] = value; }
    }

    public IEnumerator<KeyValuePair<VehicleAttribute, float>> GetEnumerator()
    {
        return dic.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Tests only for null: an empty instance is still true.
    /// </summary>
    public static implicit operator bool(VehicleAttributes a)
    {
        return a != null;
    }
}
