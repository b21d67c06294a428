// Stand-in for Unity's assets (Resources, AssetBundle, TextAsset, ScriptableObject), read from the plain asset format of Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            foreach (var m in new[] { "Awake", "OnEnable" })
            {
                var mi = Engine.Pick(Engine.Methods(type, m), null, false);
                if (mi != null) Engine.Call(so, mi);
            }
            return so;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            var full = Path.Combine(Host.ResourcesPath, path);
            var dir = Path.GetDirectoryName(full);
            var name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase) && Assets.Kinds.Contains(Path.GetExtension(file).ToLowerInvariant()))
                {
                    if (!Assets.files.TryGetValue(file, out var o) || !o) Assets.files[file] = o = Assets.Parse(file, File.ReadAllBytes(file));
                    if (Assets.As(o, systemTypeInstance) is Object r) return r;
                }
            return null;
        }

        /// <summary>
        /// The returned operation is already finished and nothing is unloaded; in Unity,
        /// UnloadUnusedAssets frees assets that nothing references and completes later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public sealed class AssetBundle : Object
    {
        string file;
        Object asset;

        // The bundle host's one-asset bundle: the file's name and content.
        public static AssetBundle FromFile(string fileName, byte[] body) =>
            new AssetBundle { file = fileName, asset = Assets.Parse(fileName, body), name = Path.GetFileNameWithoutExtension(fileName) };

        /// <summary>
        /// The one name given is the file name as passed in; Unity lists every asset of a bundle,
        /// as full asset paths in lower case.
        /// </summary>
        public string[] GetAllAssetNames() => new[] { file };
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type) =>
            this && string.Equals(name, file, StringComparison.OrdinalIgnoreCase) ? Assets.As(asset, type) : null;

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) Engine.DestroyNow(asset);
            destroyed = true;
        }
    }

    internal static class Assets
    {
        internal static readonly string[] Kinds = { ".json", ".txt", ".asset", ".prefab", ".sprite", ".wav" };
        internal static readonly Dictionary<string, Object> files = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), Object> blanks = new Dictionary<(Type, string), Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        // A blank asset (Sprite, AudioClip, ...) carrying its name; one per type and name.
        internal static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || name == null) return null;
            if (!blanks.TryGetValue((type, name), out var o) || !o)
                blanks[(type, name)] = o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        internal static Object As(Object o, Type type) =>
            !o ? null : type.IsInstanceOfType(o) ? o : o is GameObject g && !typeof(GameObject).IsAssignableFrom(type) ? g.GetComponent(type) : null;

        internal static Type FindType(string name)
        {
            if (name == null) return null;
            if (types.TryGetValue(name, out var t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                t = all.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Object).IsAssignableFrom(x));
                if (t != null) break;
            }
            if (t != null) types[name] = t;
            return t;
        }

        internal static Object Parse(string fileName, byte[] body)
        {
            var ext = Path.GetExtension(fileName).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(fileName);
            try
            {
                switch (ext)
                {
                    case ".json": case ".txt": return new TextAsset(body) { name = name };
                    // Sprite and sound files give an empty Sprite or AudioClip that carries only
                    // its name, reused per name by Blank; Unity loads the image or audio data into
                    // it.
                    case ".sprite": return Blank(FindType("UnityEngine.Sprite"), name);
                    case ".wav": return Blank(FindType("UnityEngine.AudioClip"), name);
                    case ".asset": case ".prefab": break;
                    default: return null;
                }
                using var doc = JsonDocument.Parse(new TextAsset(body).text, options);
                var root = doc.RootElement;
                if (ext == ".prefab") return Prefab(root);
                var type = FindType(root.GetProperty("type").GetString());
                var so = ScriptableObject.CreateInstance(type);
                Serializer.ReadFields(so, root.TryGetProperty("fields", out var f) ? f : default, null, 0);
                (so as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                so.name = name;
                return so;
            }
            catch (Exception e)
            {
                Debug.LogError($"Can't load asset '{fileName}': {e.Message}");
                return null;
            }
        }

        // A prefab: a template tree outside any scene, with its components' fields read from the file.
        static GameObject Prefab(JsonElement root)
        {
            var comps = new List<(Component c, JsonElement fields)>();
            GameObject Node(JsonElement n, Transform parent)
            {
                var list = n.TryGetProperty("components", out var cs) ? cs.EnumerateArray().ToList() : new List<JsonElement>();
                bool rect = list.Any(c => Str(c, "type") == "RectTransform");
                var go = new GameObject(Str(n, "name") ?? "", rect, parent, parent is null);
                if (n.TryGetProperty("active", out var a)) go.activeSelfValue = a.GetBoolean();
                if (n.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
                if (n.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
                var t = go.transform;
                if (n.TryGetProperty("position", out var p)) t.localPosition = Vec(p);
                if (n.TryGetProperty("rotation", out var r)) t.localRotation = Quaternion.Euler(Vec(r));
                if (n.TryGetProperty("scale", out var s)) t.localScale = Vec(s);
                foreach (var c in list)
                {
                    var type = FindType(Str(c, "type"));
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogWarning($"Unknown component '{Str(c, "type")}' in prefab '{go.name}'"); continue; }
                    comps.Add((typeof(Transform).IsAssignableFrom(type) ? t : go.AddRaw(type), c.TryGetProperty("fields", out var f) ? f : default));
                }
                if (n.TryGetProperty("children", out var ch))
                    foreach (var c in ch.EnumerateArray()) Node(c, t);
                return go;
            }
            var top = Node(root, null);
            Object Resolve(string path, Type type)
            {
                var t = string.IsNullOrEmpty(path) ? top.transform : top.transform.Find(path);
                return t is null ? null : type == typeof(GameObject) ? t.gameObject : (Object)t.GetComponent(type);
            }
            foreach (var (c, f) in comps) Serializer.ReadFields(c, f, Resolve, 0);
            foreach (var (c, _) in comps) (c as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return top;
        }

        static string Str(JsonElement e, string key) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out var v) ? v.GetString() : null;

        static Vector3 Vec(JsonElement e)
        {
            var a = e.EnumerateArray().Select(x => (float)x.GetDouble()).ToArray();
            return new Vector3(a.Length > 0 ? a[0] : 0, a.Length > 1 ? a[1] : 0, a.Length > 2 ? a[2] : 0);
        }

        internal static void Reset()
        {
            foreach (var o in files.Values.Concat(blanks.Values)) Engine.DestroyNow(o);
            files.Clear();
            blanks.Clear();
        }
    }
}
