// Stand-in for UnityEngine.Object (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0)
        {
            if (obj) Engine.destroyQueue.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A target that is not a root moves its whole root tree here, unlike Unity, which only
            // accepts root objects (or components on them) and otherwise warns and does nothing.
            if (go) go.transform.root.gameObject.sceneValue = Engine.ddol;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Find(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T)).Cast<T>().ToArray();

        static IEnumerable<Object> Find(Type type) => Engine.Live().SelectMany<GameObject, Object>(g => typeof(GameObject) == type
            ? new Object[] { g } : g.components.Where(type.IsInstanceOfType));

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, true, (position, rotation));

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)Serializer.New(original.GetType());
                Serializer.CopyFields(original, copy, null, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = Serializer.CloneTree(src, map);
            clone.name = src.name + "(Clone)";
            var t = clone.transform;
            if (parent is null)
            {
                clone.template = false;
                clone.sceneValue = Engine.active;
                Engine.roots.Add(clone);
                t.localPosition = src.transform.position;
                t.localRotation = src.transform.rotation;
            }
            else
            {
                clone.template = false;
                t.parentT = parent;
                parent.children.Add(t);
                if (worldStays && pose == null)
                {
                    t.position = src.transform.position;
                    t.rotation = src.transform.rotation;
                    t.localScale = Transform.Div(src.transform.lossyScale, parent.lossyScale);
                }
            }
            if (pose is var (pos, rot)) { t.position = pos; t.rotation = rot; }
            if (!Engine.loading && clone.activeInHierarchy) Engine.Activate(clone);
            return map[original];
        }
    }
}
