// Stand-in for Unity's Input (keys and touches), set only by the host, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Space = 32, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downAt = new Dictionary<KeyCode, int>(), upAt = new Dictionary<KeyCode, int>();
        static readonly List<(Touch touch, Collider2D[] under)> pending = new List<(Touch, Collider2D[])>();
        static int touchFrame = -1;

        // What the host sets between frames is seen by the next frame.
        static int NextFrame => Time.frameCount + 1;

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down ? held.Add(key) : held.Remove(key)) (down ? downAt : upAt)[key] = NextFrame;
        }

        internal static void AddTouch(TouchPhase phase, Vector2 pos, Collider2D[] under)
        {
            if (touchFrame != NextFrame) { pending.Clear(); touchFrame = NextFrame; }
            // Finger ids here are the touch's place in this frame's list, so they do not follow
            // one finger from frame to frame as Unity's ids do.
            pending.Add((new Touch { fingerId = pending.Count, position = pos, phase = phase }, under ?? Array.Empty<Collider2D>()));
        }

        // The colliders the host put under the touch at this screen point (any touch of this frame when none is there).
        internal static List<Collider2D> Under(Vector2? screen)
        {
            var list = new List<Collider2D>();
            if (touchFrame != Time.frameCount) return list;
            foreach (var t in pending) if (screen == null || t.touch.position == screen.Value) list.AddRange(t.under);
            return list;
        }

        public static void HostReset() { held.Clear(); downAt.Clear(); upAt.Clear(); pending.Clear(); touchFrame = -1; }

        public static bool GetKeyDown(KeyCode key) => downAt.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => upAt.TryGetValue(key, out int f) && f == Time.frameCount;

        public static Touch[] touches
        {
            get
            {
                if (touchFrame != Time.frameCount) return Array.Empty<Touch>();
                var a = new Touch[pending.Count];
                for (int i = 0; i < a.Length; i++) a[i] = pending[i].touch;
                return a;
            }
        }
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index)
        {
            var t = touches;
            if (index < 0 || index >= t.Length) throw new ArgumentException("Index out of bounds.");
            return t[index];
        }
    }
}
