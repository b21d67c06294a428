/*
 * A serializable dictionary from 2D colliders to float values, plus an inspector count field.
 */
using UnityEngine;


[System.Serializable]
public class ExtraDamageParts : SerializableDictionary<Collider2D, float>
{
    public int inspectorCount = 0;


    public ExtraDamageParts() : base() { }

    public ExtraDamageParts(SerializableDictionary<Collider2D, float> obj) : base(obj) { }
}
