// Stand-in for UnityEngine.GameObject (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool template;
        internal Scene sceneValue;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), null, false)
        {
            foreach (var t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        // An object created directly under parent, or as a root (a template root is in no scene), without messages.
        internal GameObject(string name, bool rect, Transform parent, bool template)
        {
            this.name = name;
            this.template = template;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            if (parent is object) { transform.parentT = parent; parent.children.Add(transform); }
            else if (!template) { sceneValue = Engine.active; Engine.roots.Add(this); }
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parentT is null ? !template : transform.parentT.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.sceneValue;
        public bool CompareTag(string tag) => this.tag == tag;

        // Active counting the parents only: what lookups on a prefab template use.
        internal bool ActiveChain => activeSelfValue && (transform.parentT is null || transform.parentT.gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (Engine.loading || was == activeInHierarchy) return;
            if (value) Engine.Activate(this); else Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Only the first type a RequireComponent names is added here; Unity also adds the
            // second and third types it names.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = AddRaw(type);
            if (Engine.loading) Engine.built.Add(c);
            else if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.Where(c => c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(includeInactive).OfType<T>().ToArray();

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t is object; t = t.parentT)
                if (includeInactive || t.gameObject.ActiveChain) list.AddRange(t.gameObject.components.OfType<T>());
            return list.ToArray();
        }

        IEnumerable<Component> InChildren(bool includeInactive) =>
            (includeInactive || ActiveChain ? Subtree(includeInactive) : Enumerable.Empty<GameObject>()).SelectMany(g => g.components);

        IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            yield return this;
            foreach (var t in transform.children.ToArray())
                if (includeInactive || t.gameObject.activeSelfValue)
                    foreach (var g in t.gameObject.Subtree(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Message(methodName, value, value != null, options, false);
        public void SendMessage(string methodName, SendMessageOptions options) => Message(methodName, null, false, options, false);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Message(methodName, value, value != null, options, true);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => Message(methodName, null, false, options, true);

        void Message(string name, object value, bool hasArg, SendMessageOptions options, bool children)
        {
            if (!activeInHierarchy) return;
            bool any = false;
            foreach (var g in children ? Subtree(false).ToArray() : new[] { this })
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour b && b) any |= Engine.Send(b, name, value, hasArg);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {name} has no receiver!");
        }
    }
}
