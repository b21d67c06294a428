using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using LitJson;

public static class CWUtils
{
    #region Objects

    /// <summary>
    /// Clones original under parent keeping the prefab's local values, then resets the local
    /// position (b1), scale (b2) and rotation (b3).
    /// </summary>
    public static T Instantiate<T>(this T original, Transform parent = null, bool b1 = true, bool b2 = true, bool b3 = true) where T : Component
    {
        T clone = UnityEngine.Object.Instantiate(original, parent, false);
        if (b1) clone.transform.localPosition = Vector3.zero;
        if (b2) clone.transform.localScale = Vector3.one;
        if (b3) clone.transform.localRotation = Quaternion.identity;
        return clone;
    }

    public static void ObjectDestroy(this UnityEngine.Object obj)
    {
        // Destroy is not allowed outside play mode.
        if (Application.isPlaying)
            UnityEngine.Object.Destroy(obj);
        else
            UnityEngine.Object.DestroyImmediate(obj);
    }

    /// <summary>
    /// True for a destroyed or null object.
    /// </summary>
    public static bool ObjectPredicate(UnityEngine.Object obj)
    {
        return !obj;
    }

    /// <summary>
    /// Adds a CollisionTranslater to every object under root, root included, that has a collider.
    /// </summary>
    public static void AddCollisionTranlaters(Transform root, Additional owner)
    {
        foreach (var c in root.GetComponentsInChildren<Collider2D>(true))
        {
            if (!c.GetComponent<CollisionTranslater>())
                c.gameObject.AddComponent<CollisionTranslater>().owner = owner;
        }
    }

    /// <summary>
    /// True when a draws above b: sorting layer first, then the order of the enclosing sorting
    /// group, then the renderer's own order.
    /// </summary>
    public static bool CompareSorting(SpriteRenderer a, SpriteRenderer b)
    {
        int la = SortingLayer.GetLayerValueFromID(a.sortingLayerID), lb = SortingLayer.GetLayerValueFromID(b.sortingLayerID);
        if (la != lb) return la > lb;
        var ga = a.GetComponentInParent<SortingGroup>();
        var gb = b.GetComponentInParent<SortingGroup>();
        int oa = ga ? ga.sortingOrder : a.sortingOrder, ob = gb ? gb.sortingOrder : b.sortingOrder;
        return oa != ob ? oa > ob : a.sortingOrder > b.sortingOrder;
    }

    #endregion

    #region Numbers

    /// <summary>
    /// Accepts int, long, double and numeric strings; anything else throws.
    /// </summary>
    static double ToDouble(JsonData data)
    {
        if (data.IsInt) return (int)data;
        if (data.IsLong) return (long)data;
        if (data.IsDouble) return (double)data;
        return double.Parse((string)data, CultureInfo.InvariantCulture);
    }

    public static int ToInt(this JsonData data)
    {
        return (int)ToDouble(data);
    }

    public static int ToInt(this string s, int fallback)
    {
        int result;
        return int.TryParse(s, out result) ? result : fallback;
    }

    public static float ToFloat(this JsonData data)
    {
        return (float)ToDouble(data);
    }

    /// <summary>
    /// True with probability percent/100: never at 0 or below, always at max or above.
    /// </summary>
    public static bool Chance(float percent, int min = 1, int max = 100)
    {
        return UnityEngine.Random.Range(min, max + 1) <= percent;
    }

    #endregion

    #region Time

    static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Device clock, unix seconds.
    /// </summary>
    public static int GetTimeStamp()
    {
        return (int)(DateTime.UtcNow - epoch).TotalSeconds;
    }

    public static int GetServerTimeStamp()
    {
        return GetTimeStamp() - Core.timeDiff;
    }

    public static int ServerTimeStampToLocal(int t)
    {
        return t + Core.timeDiff;
    }

    public static DateTime DateTimeFromTimestamp(int t)
    {
        return epoch.AddSeconds(t).ToLocalTime();
    }

    public static string FormatDateTime(DateTime date)
    {
        return date.ToString("dd.MM HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "m:ss", or "h:mm:ss" from one hour on (or always with forceHours). Negative counts as 0.
    /// </summary>
    public static string FormatTime(int seconds, bool forceHours = false, bool showSeconds = true, bool padMinutes = false)
    {
        var t = TimeSpan.FromSeconds(Mathf.Max(0, seconds));
        int hours = (int)t.TotalHours;
        string s = hours > 0 || forceHours ? hours + ":" + t.Minutes.ToString("00") : t.Minutes.ToString(padMinutes ? "00" : "0");
        return showSeconds ? s + ":" + t.Seconds.ToString("00") : s;
    }

    /// <summary>
    /// "hh:mm:ss", with a leading "Nd " when days are left. Negative counts as 0.
    /// </summary>
    public static string FormatTimeLeft(int seconds)
    {
        var t = TimeSpan.FromSeconds(Mathf.Max(0, seconds));
        return (t.Days > 0 ? t.Days + "d " : string.Empty) + t.ToString(@"hh\:mm\:ss");
    }

    /// <summary>
    /// Gold to finish a research now: one per started minute left. The server charges the same.
    /// </summary>
    public static int TimeToGold(int secondsLeft)
    {
        return secondsLeft <= 0 ? 0 : (secondsLeft + 59) / 60;
    }

    #endregion

    #region Game

    /// <summary>
    /// Turns unit buy prices into the refund for count parts: each unit gives
    /// RoundToInt(price * GameSettings.DetailSellPrice). The server refunds the same.
    /// </summary>
    public static void DetailSellPrice(int count, ref int gold, ref int silver, ref int crystal)
    {
        gold = Mathf.RoundToInt(gold * GameSettings.DetailSellPrice) * count;
        silver = Mathf.RoundToInt(silver * GameSettings.DetailSellPrice) * count;
        crystal = Mathf.RoundToInt(crystal * GameSettings.DetailSellPrice) * count;
    }

    public static bool IsValidEmail(string email)
    {
        return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /// <summary>
    /// The inverse of ExtensionMethods.GetString; an unknown name gives None.
    /// </summary>
    public static void GetService(string name, out AuthService service)
    {
        switch (name)
        {
            case "email": service = AuthService.Email; break;
            case "fb": service = AuthService.FaceBook; break;
            case "gp": service = AuthService.GooglePlay; break;
            case "temp": service = AuthService.Temp; break;
            default: service = AuthService.None; break;
        }
    }

    /// <summary>
    /// Compact JSON, the same as ToJson(); every caller passes false.
    /// </summary>
    public static string ToJson(this JsonData data, bool pretty)
    {
        return data.ToJson();
    }

    #endregion
}
