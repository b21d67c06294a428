/*
 * Shows a vehicle's flag sprite and supplies the flag list to other code. A shared prefab comes
 * from Bundle: either the external bundle stored by LoadBundle's callback or, when external
 * bundles are off, a copy loaded from Resources. On construction the part registers itself on the
 * vehicle and picks its sprite from the player's, the hangar's or the preview's flag code, falling
 * back to the default flag when the code is empty. GetList builds a sorted list of prefixed names
 * once, and the index lookups map positions in that sorted list back to sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;

public class Flag : Additional
{
    public SpriteRenderer spriteRenderer;
    public Sprite[] textures;

    /// <summary>
    /// Built once by GetList and shared by all instances. localizeds holds "f_" plus each texture
    /// name in sorted order; codes maps each such name to its texture index from before sorting.
    /// </summary>
    private static List<string> localizeds;
    private static Dictionary<string, int> codes;

    private static Flag _bundle;
    public static Flag Bundle
    {
        get
        {
            if (_bundle)
            {
                return _bundle;
            }
            // With external bundles on, this returns null until OnBundleLoaded has stored a
            // bundle.
            if (!GameSettings.UseExtarnalBundles)
            {
                return Resources.Load<Flag>("Bundles/flag");
            }
            return null;
        }
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);
        vehicle.flag = this;

        this.LoadFlag();
    }

    public static void LoadBundle()
    {
        BundlesManager.Load<Flag>("flag", OnBundleLoaded);
    }

    private static void OnBundleLoaded(Flag flag)
    {
        _bundle = flag;
    }

    public string GetRandomCode()
    {
        return this.textures[UnityEngine.Random.Range(0, this.textures.Length)].name;
    }

    public void LoadFlag()
    {
        if (vehicle.vPlayer)
        {
            spriteRenderer.sprite = GetTexture(!string.IsNullOrEmpty(vehicle.vPlayer.flagCode) ? vehicle.vPlayer.flagCode : GameSettings.DefaultFlag);
        }
        else if (vehicle.vPreview)
        {
            if (vehicle.vPreview.mainPreviewCar)
            {
                // The main preview car reads its flag from the current hangar purchases under the
                // "flag" key.
                spriteRenderer.sprite = GetTexture(!string.IsNullOrEmpty(Hangar.currentCarPurchases["flag"].ToString()) ? Hangar.currentCarPurchases["flag"].ToString() : GameSettings.DefaultFlag);
            }
            else
            {
                spriteRenderer.sprite = GetTexture(!string.IsNullOrEmpty(vehicle.vPreview.flagCode) ? vehicle.vPreview.flagCode : GameSettings.DefaultFlag);
            }
        }
    }

    public List<string> GetList()
    {
        if (localizeds != null)
        {
            return localizeds;
        }
        localizeds = new List<string>();
        codes = new Dictionary<string, int>();
        foreach (var texture in this.textures)
        {
            var localized = "f_" + texture.name;
            // Dictionary.Add throws if two textures share a name.
            codes.Add(localized, localizeds.Count);
            localizeds.Add(localized);
        }
        // Sorting reorders the names, but codes keeps the original texture indices. For example,
        // textures b and a give f_b→0 and f_a→1 and the sorted list f_a, f_b, so index 0 maps to
        // texture 1.
        localizeds.Sort();
        return localizeds;
    }

    public Sprite GetTexture(string flag)
    {
        // A code of "1" is treated as the default flag.
        if (flag == "1")
        {
            flag = GameSettings.DefaultFlag;
        }
        // Linear search by sprite name; an unknown code returns null.
        foreach (var texture in this.textures)
        {
            if (texture.name == flag)
            {
                return texture;
            }
        }
        return null;
    }

    public Sprite GetTexture(int index)
    {
        // Both index lookups need GetList to have run first; before that they return null or an
        // empty string.
        if (localizeds != null && localizeds.Count > index && codes.ContainsKey(localizeds[index]))
        {
            return this.textures[codes[localizeds[index]]];
        }
        return null;
    }

    public string GetCode(int index)
    {
        if (localizeds != null && localizeds.Count > index && codes.ContainsKey(localizeds[index]))
        {
            return this.textures[codes[localizeds[index]]].name;
        }
        return string.Empty;
    }
}
