// Stand-in for UnityEngine.Transform and RectTransform (Unity engine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT is null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT is null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var w = lp + lr * Vector3.Scale(ls, p);
            return parentT is null ? w : parentT.TransformPoint(w);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = parentT is null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (l - lp), ls);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        internal static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) lr = lr * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT is null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform parent) => this == parent || (parentT is object && parentT.IsChildOf(parent));

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) is null) return null;
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            if (parentT is null)
            {
                if (!Engine.roots.Remove(go)) return;
                Engine.roots.Insert(Math.Clamp(index, 0, Engine.roots.Count), go);
                return;
            }
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Clamp(index, 0, parentT.children.Count), this);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        // Moves the object between parents (or the scene's root list); the change of activeInHierarchy raises OnEnable/OnDisable.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            if (p is object && p.IsChildOf(this)) { Debug.LogError("Cannot parent an object to its own child."); return; }
            var wp = position; var wr = rotation; var ws = lossyScale;
            bool was = go.activeInHierarchy;
            var oldRoot = root.gameObject;
            if (parentT is null) Engine.roots.Remove(go); else parentT.children.Remove(this);
            parentT = p;
            if (p is object) { p.children.Add(this); go.template = false; }
            else
            {
                go.sceneValue = oldRoot.sceneValue;
                go.template = oldRoot.template;
                if (!go.template) Engine.roots.Add(go);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p is null ? ws : Div(ws, p.lossyScale);
            }
            if (Engine.loading || was == go.activeInHierarchy) return;
            if (was) Engine.Deactivate(go); else Engine.Activate(go);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        /// <summary>
        /// Built from pivot and sizeDelta alone, so the anchors are ignored. In Unity the size also
        /// spans the anchors' share of the parent's rect, and it equals sizeDelta only when the
        /// anchors meet.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
