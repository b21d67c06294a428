// Stand-in for Unity's serializer (Unity engine): one walker over serialized fields for Instantiate, asset loading and placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    internal static class Serializer
    {
        /// <summary>
        /// Nested serializable classes stop at 7 levels here and come back null past that, whereas
        /// Unity's serializer allows a depth of 10.
        /// </summary>
        const int MaxNest = 7, MaxBlankDepth = 3;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields, as Unity picks them: public or [SerializeField], not static/const/readonly/[NonSerialized],
        // of a type Unity can store. The engine's own types store all their non-[NonSerialized] fields.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && Supported(f.FieldType)
                        && (f.IsPublic || t.Assembly == engine || f.IsDefined(typeof(SerializeField)))));
            return fields[type] = list.ToArray();
        }

        static Type Element(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var e = Element(t);
            if (e != null) return (!t.IsArray || t.GetArrayRank() == 1) && Element(e) == null && Supported(e);
            return IsStruct(t) || IsClass(t);
        }

        static bool Custom(Type t) => t.Assembly != typeof(object).Assembly && !t.ContainsGenericParameters && t.IsDefined(typeof(SerializableAttribute), false);
        static bool IsStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && (t.Assembly == engine || Custom(t));
        static bool IsClass(Type t) => t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && Custom(t);

        internal static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // Deep copy of a serialized value; references to objects of a cloned tree are remapped through map.
        static object Copy(object v, Type t, Dictionary<Object, Object> map, int nest)
        {
            if (v == null || t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
            var e = Element(t);
            if (e != null)
            {
                var items = ((IEnumerable)v).Cast<object>().Select(x => Copy(x, e, map, nest)).ToArray();
                if (t.IsArray) { var a = Array.CreateInstance(e, items.Length); items.CopyTo(a, 0); return a; }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in items) l.Add(x);
                return l;
            }
            if (t.IsValueType && t.Assembly == engine) return v;
            if (nest >= MaxNest) return null;
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var n = New(t);
            CopyFields(v, n, map, nest + 1);
            (n as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return n;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int nest)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, nest));
        }

        // A copy of the tree with new component instances; the root is left as a template (in no scene, no messages).
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject Make(GameObject s, Transform parent)
            {
                var d = new GameObject(s.name, s.transform is RectTransform, parent, parent is null)
                    { activeSelfValue = s.activeSelfValue, layer = s.layer, tag = s.tag };
                map[s] = d;
                foreach (var c in s.components)
                {
                    var n = c is Transform ? d.transform : d.AddRaw(c.GetType());
                    if (n is Behaviour b) b.enabledValue = ((Behaviour)c).enabledValue;
                    map[c] = n;
                    pairs.Add((c, n));
                }
                foreach (var t in s.transform.children) Make(t.gameObject, d.transform);
                return d;
            }
            var root = Make(src, null);
            foreach (var (s, d) in pairs)
            {
                (s as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(s, d, map, 0);
            }
            foreach (var (_, d) in pairs) (d as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return root;
        }

        // Reads a value of the asset format; resolve turns a path inside the same prefab into an object.
        internal static object Read(JsonElement e, Type t, Func<string, Type, Object> resolve, int nest)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("resource", out var res)) return Resources.Load(res.GetString(), t);
                var s = e.GetString();
                // Apart from entries with a "resource" path, asset references such as sprites or
                // materials are not loaded but come from Assets.Blank by name.
                return typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t) ? resolve?.Invoke(s, t) : Assets.Blank(t, s);
            }
            var el = Element(t);
            if (el != null)
            {
                var items = e.EnumerateArray().Select(x => Read(x, el, resolve, nest)).ToArray();
                if (t.IsArray) { var a = Array.CreateInstance(el, items.Length); items.CopyTo(a, 0); return a; }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in items) l.Add(x);
                return l;
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                var nums = e.EnumerateArray().Select(x => x.GetDouble()).ToArray();
                var ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == nums.Length);
                if (ctor != null)
                    return ctor.Invoke(ctor.GetParameters().Select((p, i) => Convert.ChangeType(nums[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                var v = Activator.CreateInstance(t);
                var fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                for (int i = 0; i < nums.Length && i < fs.Length; i++) fs[i].SetValue(v, Convert.ChangeType(nums[i], fs[i].FieldType, CultureInfo.InvariantCulture));
                return v;
            }
            if (nest >= MaxNest) return null;
            var o = New(t);
            ReadFields(o, e, resolve, nest + 1);
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return o;
        }

        // Sets the fields present in the JSON object; then what is still null is given Unity's defaults.
        internal static void ReadFields(object target, JsonElement e, Func<string, Type, Object> resolve, int nest)
        {
            foreach (var f in Fields(target.GetType()))
                if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(f.Name, out var v))
                    f.SetValue(target, Read(v, f.FieldType, resolve, nest));
            Fill(target, null, MaxBlankDepth, false, nest);
        }

        // Fields still null: string "", array/List empty, [Serializable] class new; with blanks, object references
        // become blank objects (see the engine contract's placeholders), bounded by depth.
        internal static void Fill(object target, GameObject owner, int depth, bool blanks, int nest = 0)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                // A destroyed Object counts as missing, because its bool conversion is false, so
                // it is filled in like null.
                if (v != null && !(v is Object o && !o)) continue;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (Element(t) != null) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsClass(t) && nest < MaxNest)
                {
                    var n = New(t);
                    Fill(n, owner, depth, blanks, nest + 1);
                    f.SetValue(target, n);
                }
                else if (blanks && typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !f.IsDefined(typeof(HideInInspector)))
                    f.SetValue(target, Blank(f.Name, t, owner, depth));
            }
        }

        static Object Blank(string name, Type t, GameObject owner, int depth)
        {
            bool prefab = name.EndsWith("prefab", StringComparison.OrdinalIgnoreCase);
            bool isGo = t == typeof(GameObject), isTransform = typeof(Transform).IsAssignableFrom(t);
            if (!isGo && !typeof(Component).IsAssignableFrom(t))
            {
                if (!typeof(ScriptableObject).IsAssignableFrom(t)) return Assets.Blank(t, name);
                var so = ScriptableObject.CreateInstance(t);
                so.name = name;
                Fill(so, owner, depth + 1, false);
                return so;
            }
            // A blank component reference reuses a component of that type already on the owner,
            // unless the field name ends in "prefab".
            if (!isGo && !isTransform && !prefab && owner.GetComponent(t) is Component same) return same;
            if (depth >= MaxBlankDepth) return null;
            // A "prefab" field gets a parentless template object and any other field a child of
            // the owner; past MaxBlankDepth the reference stays null, which bounds the chain of
            // invented objects.
            var go = new GameObject(name, t == typeof(RectTransform) || owner.transform is RectTransform, prefab ? null : owner.transform, prefab);
            if (isGo) return go;
            if (isTransform) return go.transform;
            var c = go.AddComponent(t);
            foreach (var n in go.components.ToArray())
                if (!(n is Transform)) Fill(n, go, depth + 1, n.GetType().Assembly != engine);
            return c;
        }
    }
}
