/*
 * Collects extension methods for flag enums, colour and time conversion, Unity hierarchy traversal
 * and component removal, LitJson access and Photon sync setup. The removal helpers gather targets
 * with GetComponentsInChildrenAll, including the root itself. They then destroy each target with
 * DestroyImmediate outside play mode and Destroy while playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Research;

using LitJson;


public static class ExtensionMethods
{
    #region Enums

    /// <summary>
    /// True when every bit of b is set in a, so a zero-valued b always matches; a = 0b0101 with b =
    /// 0b0100 gives true.
    /// </summary>
    public static bool HasFlag( this BonusType a, BonusType b) 
    {
        return (a & b) == b;
    }

    /// <summary>
    /// Yields each declared BonusType value contained in input, including any zero-valued member.
    /// </summary>
    public static IEnumerable<BonusType> GetFlags( this BonusType input) 
    {
        foreach(BonusType value in Enum.GetValues(input.GetType())) 
        {
            if(input.HasFlag(value)) 
            {
                yield return value;
            }
        }
    }

    #endregion

    #region Types

    /// <summary>
    /// Produces "#RRGGBBAA" in uppercase hex, so (255, 0, 128, 255) gives "#FF0080FF".
    /// </summary>
    public static string ToHex(this Color32 color)
    {
        var hex = "#";
        hex += color.r.ToString("X2");
        hex += color.g.ToString("X2");
        hex += color.b.ToString("X2");
        hex += color.a.ToString("X2");
        return hex;
    }

    public static string ToHex(this Color color)
    {
        // The cast to Color32 maps each channel from 0–1 onto a byte before formatting.
        return ToHex((Color32) color);
    }

    public static int ToTimestamp(this DateTime date)
    {
        var origin = new DateTime(1970,1,1,0,0,0,0);
        // Whole seconds since the Unix epoch, rounded down, so 90.5 seconds after it gives 90.
        return (int) Math.Floor((date - origin).TotalSeconds);
    }

    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        // A linear map with no clamping: 5 from 0..10 onto 100..200 gives 150, and 15 gives 250;
        // equal from1 and to1 divide by zero.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    public static string GetString(this AuthService service)
    {
        switch(service)
        {
            case AuthService.Email:         return "email";
            case AuthService.FaceBook:      return "fb";
            case AuthService.GooglePlay:    return "gp";
            case AuthService.Temp:          return "temp";
        }
        // Any service not listed yields "err".
        return "err";
    }

    #endregion

    #region Components

    /// <summary>
    /// Walks child transforms directly and recurses depth first, so children are reached whether or
    /// not they are active. A null or destroyed comp gives an empty array.
    /// </summary>
    public static T[] GetComponentsInChildrenAll<T>(this Component comp, bool includeSelf = false) where T : Component
    {
        if(!comp || !comp.transform) return new T[0];

        var result = new List<T>();
        T[] components;

        // include himself
        if(includeSelf)
        {
            components = comp.GetComponents<T>();
            if(components.Length > 0) result.AddRange(components);
        }

        for(var i = 0; i < comp.transform.childCount; i++)
        {
            var child = comp.transform.GetChild(i);
            if(child)
            {
                components = child.GetComponents<T>();
                if(components.Length > 0) result.AddRange(components);

                // Searches depth first, adding a parent's components before its children's.
                // Passing child as the component keeps includeSelf false, so child is not added
                // twice.
                if(child.childCount > 0) result.AddRange(GetComponentsInChildrenAll<T>(child));
            }
        }

        return result.ToArray();
    }

    public static T GetComponentInParentRecursively<T>(this Component comp, bool includeSelf = false)
    {
        if(includeSelf)
        {
            var component = comp.GetComponent<T>();
            if(component != null) return component;
        }

        var target = comp.GetComponentInParent<T>();
        if(target != null) return target;

        // When GetComponentInParent finds nothing, the search retries from the parent and ends at
        // the root with default(T).
        return comp.transform.parent ? comp.transform.parent.GetComponentInParentRecursively<T>() : default(T);
    }

    /// <param name="children">replace layer for all children</param>
    public static void SetLayer(this GameObject gameObject, int layer, bool children = true)
    {
        if(children)
        {
            // Includes gameObject itself and inactive children.
            foreach(var child in gameObject.GetComponentsInChildren<Transform>(true))
            {
				child.gameObject.layer = layer;
			}
		}
        else
        {
            // With children false, only this object's layer changes.
            gameObject.layer = layer;
        }
	}

    #endregion

    #region JSON

    /// <summary>
    /// Any exception from the lookup, such as a missing key or a non-object value, returns false
    /// and leaves val as it was.
    /// </summary>
    public static bool TryGet(this JsonData data, string key, ref string val)
    {
        try
        {
            val = data[key].ToString();
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool TryGet(this JsonData data, string key, ref object val)
    {
        try
        {
            val = data[key];
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool TryGet(this JsonData data, string key, ref JsonData val)
    {
        try
        {
            val = data[key];
            return true;
        }
        catch
        {
            return false;
        }
    }

    #endregion

    public static void SetSyncVals(this PhotonTransformView ptv, bool pos, bool rot, bool scale)
    {
        ptv.m_PositionModel.SynchronizeEnabled = pos;
        ptv.m_RotationModel.SynchronizeEnabled = rot;
        ptv.m_ScaleModel.SynchronizeEnabled = scale;
    }

    // этот метод - тупое решение, т.к. просто не оказалось места вызова этого кода (проблема с двумя классами и порядком инициализации).
    // при наличвии места - можно использовать прямой вызов "_photonTransformView.m_PhotonView = nView;"
    public static void SetPhotonView(this PhotonTransformView ptv, PhotonView view)
    {
        ptv.m_PhotonView = view;
    }

    public static void RemoveChildren(this Transform transform)
    {
        var mark = new List<GameObject>();
        for(int i = 0, c = transform.childCount; i < c; ++i)
        {
            // Children are collected before destruction because DestroyImmediate detaches them at
            // once, which would shift the GetChild indices mid-loop.
            mark.Add(transform.GetChild(i).gameObject);
        }

        foreach(var child in mark)
        {
            if(!Application.isPlaying)
                UnityEngine.Object.DestroyImmediate(child);
            else
                UnityEngine.Object.Destroy(child);
        }
    }

    #region Photon

    /// <summary>
    /// Removes dependent components before the ones they need: the Photon views before PhotonView,
    /// and Joint2D before Rigidbody2D, which every Joint2D requires.
    /// </summary>
    public static void RemoveAllPhysics(this Transform transform)
    {
        RemoveComponents<PhotonTransformView>(transform);
        RemoveComponents<PhotonRigidbody2DView>(transform);
        RemoveComponents<PhotonView>(transform);
        RemoveComponents<Joint2D>(transform);
        RemoveComponents<Joint2D>(transform);
        RemoveComponents<Rigidbody2D>(transform);
    }

    public static void RemovePhotonComponents(this Component root)
    {
        RemoveComponents<PhotonTransformView>(root);
        RemoveComponents<PhotonRigidbody2DView>(root);
        RemoveComponents<PhotonView>(root);
    }

    public static void RemoveComponents<T>(this Component root) where T : Component
    {
        // Includes root itself as well as every descendant.
        var components = root.GetComponentsInChildrenAll<T>(true);
        foreach(var component in components)
        {
            if(component != null) 
            {
                if(!Application.isPlaying)
                    UnityEngine.Object.DestroyImmediate(component);
                else
                    UnityEngine.Object.Destroy(component);
            }
        }
    }

    #endregion

    #region JSON

    public static JsonData Clone(this JsonData json)
    {
        // Deep copy made by writing the data to JSON text and parsing it back.
        return JsonMapper.ToObject(json.ToJson(false));
    }

    public static bool ContainsKey(this JsonData json, string key)
    {
        // Arrays and plain values return false instead of throwing on Keys.
        if(json.GetJsonType() != JsonType.Object)
            return false;

        return json.Keys.Contains(key);
    }

    public static bool Contains(this JsonData json, object value)
    {
        // Only arrays are searched. Items are compared by string form, so the number 5 matches
        // "5".
        if(json.GetJsonType() == JsonType.Array)
        {
            for(var i = 0; i < json.Count; i++)
            {
                if(json[i].ToString().Equals(value.ToString()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    #region Misc

    public static Sprite GetSprite(this ControllerIcon ci)
    {
        // Loads "Controls/" plus the lower-cased enum name from Resources, which returns null when
        // no sprite is found.
        return Resources.Load<Sprite>("Controls/" + ci.ToString().ToLower());
    }

    public static bool HasParameter(this Animator animator, string paramName)
    {
        foreach(var param in animator.parameters)
        {
            if(param.name == paramName)
                return true;
        }
       return false;
    }

    #endregion
}
