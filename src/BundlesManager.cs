/*
 * Loads game assets from remote asset bundles, or from Resources/Bundles when external bundles are
 * off and the name is not in the downloadables list. The versions JSON fetched by LoadVersions
 * supplies each bundle's version, which becomes both the URL query value and the UnityWebRequest
 * cache version, so LoadVersions should finish before bundles load. Downloads run as coroutines
 * through Core and share a static list of in-flight names that limits concurrency and holds back
 * duplicate requests. They retry up to four times and keep the extracted asset in a static cache
 * when caching is enabled. Plain web requests, such as avatars, use the same coroutine helper.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
using LitJson;

public partial class BundlesManager : MonoBehaviour
{
    /// <summary>
    /// Maps a bundle name to its extracted asset. It is filled by both LoadBundle overloads only
    /// when GameSettings.UseCache is set, and emptied by CleanCache.
    /// </summary>
    static Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

    public static BundlesManager self;

    /// <summary>
    /// These bundles are downloaded even when external bundles are off; any other name then comes
    /// from Resources.
    /// </summary>
    static List<string> downloadables = new List<string>()
    {
        "lab",
        "balance",
        "langs",
        "bot_trials",
        "news"
    };

    /// <summary>
    /// The parsed versions file, mapping each bundle name to a version number; it stays null until
    /// LoadVersions succeeds.
    /// </summary>
    public static JsonData versions;

    /// <summary>
    /// Appends the lower-cased platform name and a slash to the base URL; for example, the Android
    /// platform yields a path ending in "android/".
    /// </summary>
    public static string bundlesUrl
    {
        get
        {
            return GameSettings.BundlesUrl + Application.platform.ToString().ToLower() + "/";
        }
    }

    void Awake()
    {
        // Each scene's Core brings a copy that removes itself; only the first manager, kept with
        // Core, empties the cache, so what "Updates" preloaded still serves the next scenes.
        if (!self)
        {
            self = this;
            CleanCache();
        }
        // Unity's disk cache drops bundles that have not been used for 14 days.
        Caching.expirationDelay = 14 * 24 * 60 * 60; //2 weeks

        // Frees unreferenced assets every 60 seconds, starting 60 seconds after Awake; the check
        // keeps a second schedule off this component.
        if (!IsInvoking("UnloadUnusedAssets"))
            InvokeRepeating("UnloadUnusedAssets", 60, 60);
    }

    [ContextMenu("UnloadUnusedAssets")]
    void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    public static string MakeUrl(string bundleName)
    {
        return bundlesUrl + bundleName + "?chache="+GetVersion(bundleName);
    }

    /// <summary>
    /// Falls back to the current time stamp when versions is null, lacks the name or holds
    /// something that does not convert to int, so the version and URL then come from the clock
    /// instead of the file.
    /// </summary>
    public static int GetVersion(string bundleName)
    {
        var result = 0;
        try
        {
            result = (int)versions[bundleName];
        }
        catch
        {
            result = CWUtils.GetTimeStamp();
        }
        return result;
    }

    /// <summary>
    /// Skips the download when versions are loaded, unless force is set. There are up to four
    /// attempts, and a failed request, unreadable JSON or a callback that throws uses one. After
    /// the fourth, initialization stops and an exception is thrown. The callback runs only on success.
    /// </summary>
    public static System.Collections.IEnumerator LoadVersions(Action callback = null, bool force = false)
    {
        // Versions that are already loaded are reused, and the callback runs at once.
        if (versions != null && !force)
        {
            if (callback != null)
                callback();
            yield break;
        }

        int tries = 1;
        int maxTries = 4;
        string fileName = "short_versions.json";

        // The full versions.json is fetched only when external bundles are used; otherwise the
        // short file is used.
        if (GameSettings.UseExtarnalBundles)
            fileName = "versions.json";

        while (tries <= maxTries)
        {
            // The time stamp query makes each attempt a distinct URL, so an earlier cached
            // response is not served.
            var www = UnityWebRequest.Get(bundlesUrl + fileName + "?" + CWUtils.GetTimeStamp());
            yield return www.Send();
            if (!www.isError)
            {
                try
                {
                    versions = JsonMapper.ToObject(www.downloadHandler.text);
                    if(callback != null)
                        callback();
                    tries = maxTries + 1;
                    break;
                }
                catch
                {
                    if (tries == maxTries)
                    {
                        Core.StopInitialization("Can't read verions file. Check your internet connection and try again. " + www.downloadHandler.text);
                        throw new Exception("Versions Text: " + www.downloadHandler.text);
                    }
                    else
                    {
                        tries++;
                    }
                }
            }
            else
            {
                if (tries == maxTries)
                {
                    Core.StopInitialization("Can't load verions file. Check your internet connection and try again. " + www.error);
                    throw new Exception("Versions Error: " + www.error);
                }
                else
                {
                    tries++;
                }
            }
        }
    }

    /// <summary>
    /// Waits for the whole list to preload and then calls the callback, which must not be null.
    /// </summary>
    public static System.Collections.IEnumerator Preload(ICollection<string> bundles, System.Action callback)
    {
        yield return Core.Coroutine(Preload(bundles));
        callback();
    }

    /// <summary>
    /// Names that are neither external nor downloadable are skipped but still counted, so progress
    /// receives 1 through bundles.Count, one call per name.
    /// </summary>
    public static System.Collections.IEnumerator Preload(ICollection<string> bundles, System.Action<int> progress = null)
    {
        // Caching.ready must be true before bundles can be requested through Unity's cache.
        while (!Caching.ready)
            yield return null;
        int i = 0;
        foreach (var bundleName in bundles)
        {
            if(GameSettings.UseExtarnalBundles || downloadables.Contains(bundleName))
                yield return Core.Coroutine(LoadBundle<UnityEngine.Object>(bundleName));
            if (progress != null)
            {
                i++;
                progress(i);
            }
        }
    }

    public static void CleanCache()
    {
        cache.Clear();
    }

    /// <summary>
    /// Checks Get first. On a miss, it either starts a download coroutine that calls back later, or
    /// loads Resources/Bundles/&lt;name&gt; synchronously. The Resources branch loads nothing when
    /// callback is null, and the callback receives null if the asset is missing.
    /// </summary>
    public static void Load<T>(string bundleName, Action<T> callback = null) where T : UnityEngine.Object
    {
        var result = Get<T>(bundleName);
        if (!result)
        {
            if (GameSettings.UseExtarnalBundles || downloadables.Contains(bundleName))
            {
                Core.Coroutine(LoadBundle(bundleName, callback));
            }
            else
            {
                if (callback != null)
                {
                    result = Resources.Load<T>("Bundles/" + bundleName);
                    callback(result);
                }
            }
        }
        else
        {
            if (callback != null)
                callback(result);
        }
    }


    /// <summary>
    /// A new download starts only when at most maxLoads names are in flight.
    /// </summary>
    static int maxLoads = 3;
    /// <summary>
    /// Names currently being downloaded, shared by both LoadBundle overloads; a name already listed
    /// makes a second request for it wait.
    /// </summary>
    static List<string> requests = new List<string>();

    /// <summary>
    /// Retries up to four times; after the fourth failure, the callback gets null and an exception
    /// ends the coroutine. On success, the first asset in the bundle is loaded, through its
    /// GameObject when T is a component type. The bundle is then unloaded with false, so the loaded
    /// asset stays valid.
    /// </summary>
    public static System.Collections.IEnumerator LoadBundle<T>(string bundleName, Action<T> callback = null) where T : UnityEngine.Object
    {
        while (!Caching.ready)
            yield return null;

        while (requests.Count > maxLoads || requests.Contains(bundleName))
            yield return null;

        requests.Add(bundleName);

        int tries = 1;
        int maxTries = 4;
        while (tries <= maxTries)
        {
            // The file's version is passed as the cache version, so Unity reuses a cached bundle
            // until that number changes; a crc of 0 skips the checksum check.
            var uwr = UnityWebRequest.GetAssetBundle(MakeUrl(bundleName), (uint)GetVersion(bundleName), 0);
            yield return uwr.Send();
            requests.Remove(bundleName);
            if (uwr.isError)
            {
                if (tries == maxTries)
                {
                    if (callback != null)
                        callback(null);
                    throw new Exception(string.Format("Error while loading bundle '{0}' : URL {1} : {2}", bundleName, MakeUrl(bundleName), uwr.error));
                }
                else
                {
                    tries++;
                }
            }
            else
            {
                
                var ab = DownloadHandlerAssetBundle.GetContent(uwr);

                if (ab)
                {
                    tries = maxTries + 1;
                    UnityEngine.Object result = null;
                    if (typeof(T).IsSubclassOf(typeof(Component)))
                    {
                        // Only the asset at index 0 of GetAllAssetNames is loaded, so each bundle
                        // is treated as holding one asset of interest.
                        result = ab.LoadAsset<GameObject>(ab.GetAllAssetNames()[0]).GetComponent<T>();
                    }
                    else
                    {
                        result = ab.LoadAsset<T>(ab.GetAllAssetNames()[0]);
                    }

                    if (GameSettings.UseCache)
                        cache[bundleName] = result;
                    ab.Unload(false);
                    if (callback != null)
                        callback((T)result);
                    break;
                }
                else
                {
                    if (tries == maxTries)
                    {
                        if (callback != null)
                            callback(null);
                        throw new Exception(string.Format("Error while extracting bundle '{0}' : URL {1}", bundleName, MakeUrl(bundleName)));
                    }
                    else
                    {
                        tries++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// With external bundles on, every name is downloaded regardless of downloadables. Otherwise,
    /// all come from Resources, and missing ones are left out of the dictionary rather than stored
    /// as null. The Resources path does nothing without a callback.
    /// </summary>
    public static void Load<T>(List<string> bundleNames, System.Action<Dictionary<string, T>> callback = null) where T : UnityEngine.Object
    {
        if (GameSettings.UseExtarnalBundles)
        {
            Core.Coroutine(LoadBundle(bundleNames, callback));
        }
        else
        {
            if (callback != null)
            {
                var result = new Dictionary<string, T>();
                foreach (var bundleName in bundleNames)
                {
                    var asset = Resources.Load<T>("Bundles/" + bundleName);
                    if(asset)
                        result.Add(bundleName, asset);
                }
                callback(result);
            }
        }
    }

    /// <summary>
    /// Handles names one at a time: cached assets are taken directly, and the rest are downloaded
    /// with the same wait and retry rules as the single-name overload. Failures do not stop the
    /// loop. Their messages are collected, the callback then gets whatever loaded, and an exception
    /// carrying all the messages is thrown afterwards.
    /// </summary>
    public static System.Collections.IEnumerator LoadBundle<T>(List<string> bundleNames, System.Action<Dictionary<string, T>> callback = null) where T : UnityEngine.Object
    {
        var result = new Dictionary<string, T>();
        var errors = string.Empty;
        foreach (var name in bundleNames)
        {
            var asset = Get<T>(name);
            if (asset)
                result.Add(name, asset);
            else
            {
                while (!Caching.ready)
                    yield return null;

                while (requests.Count > maxLoads || requests.Contains(name))
                    yield return null;

                requests.Add(name);

                int tries = 1;
                int maxTries = 4;
                while (tries <= maxTries)
                {
                    var uwr = UnityWebRequest.GetAssetBundle(MakeUrl(name), (uint)GetVersion(name), 0);
                    yield return uwr.Send();
                    requests.Remove(name);
                    if (uwr.isError)
                    {
                        if (tries == maxTries)
                        {
                            errors += string.Format("Error while loading bundle '{0}' : URL {1} from cache : {2} " + Environment.NewLine, name, MakeUrl(name), uwr.error);
                        }
                        tries++;
                    }
                    else
                    {
                        var ab = DownloadHandlerAssetBundle.GetContent(uwr);
                        if (ab)
                        {
                            
                            if (typeof(T).IsSubclassOf(typeof(Component)))
                            {
                                asset = ab.LoadAsset<GameObject>(ab.GetAllAssetNames()[0]).GetComponent<T>();
                            }
                            else
                            {
                                asset = ab.LoadAsset<T>(ab.GetAllAssetNames()[0]);
                            }
                            // An asset that failed to load is not added to the result dictionary.
                            if(asset)
                                result.Add(name, asset);

                            if (GameSettings.UseCache)
                                cache[name] = asset;
                            ab.Unload(false);

                            tries = maxTries + 1;
                        }
                        else
                        {
                            if (tries == maxTries)
                            {
                                if (callback != null)
                                    callback(null);                                
                                errors += string.Format("Error while extracting bundle '{0}' : URL {1} : {2} " + Environment.NewLine, name, MakeUrl(name), uwr.downloadHandler.text);
                            }
                            tries++;
                        }
                    }
                }
            }
        }
        if (callback != null)
            callback(result);
        if(!string.IsNullOrEmpty(errors))
            throw new Exception(errors);
    }

    /// <summary>
    /// Appends the id directly to the avatar endpoint URL; the callback receives the finished
    /// request whether or not it failed.
    /// </summary>
    public static void TryLoadAvatar(string id, Action<UnityWebRequest> callback = null)
    {
        var url = PHP.MakeURL(PHPAction.GetAvatar) + id;
        Core.Coroutine(RequestIEnum(url, callback));
    }

    public static void Request(string url, Action<UnityWebRequest> callback = null)
    {
        Core.Coroutine(RequestIEnum(url, callback));
    }

    /// <summary>
    /// The callback must check the request's error state itself, since it also runs on failure.
    /// </summary>
    public static System.Collections.IEnumerator RequestIEnum(string url, Action<UnityWebRequest> callback = null)
    {
        var uwr = UnityWebRequest.Get(url);
        yield return uwr.Send();
        if (callback != null)
            callback(uwr);
    }
}
