using System;
using LitJson;

/// <summary>
/// Slot key to part prefab; a missing key or a null part is an empty slot.
/// </summary>
[Serializable]
public class SlotsHeirarchy : SerializableDictionary<string, Additional>
{
    /// <summary>
    /// The car JSON "h" shape: slot key to part name, "0" for an empty slot.
    /// </summary>
    public JsonData ToJson()
    {
        var h = new JsonData();
        h.SetJsonType(JsonType.Object);
        foreach (var kvp in dic)
            h[kvp.Key] = kvp.Value ? kvp.Value.transform.name : "0";
        return h;
    }
}
