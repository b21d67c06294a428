// Stand-in for Unity's rendering types (renderers, camera, sprites, textures, animator): they hold their state and draw nothing. Written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Vector2 mainTextureScale = Vector2.one;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Keeps real RGBA32 pixels; EncodeToPNG writes a plain "TX2D" + width + height + RGBA byte block that LoadImage reads back.</summary>
    public class Texture2D : Texture
    {
        static readonly byte[] magic = { (byte)'T', (byte)'X', (byte)'2', (byte)'D' };
        Color32[] pixels;

        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var a = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) a[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            return a;
        }

        public void SetPixels(Color[] colors)
        {
            // Needs exactly width*height colours, so a longer array also throws here, although
            // Unity only needs at least that many.
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i];
        }

        /// <summary>
        /// Empty because pixels are read and encoded straight from the array; Unity's Apply uploads
        /// the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var b = new byte[12 + pixels.Length * 4];
            magic.CopyTo(b, 0);
            BitConverter.TryWriteBytes(b.AsSpan(4), width);
            BitConverter.TryWriteBytes(b.AsSpan(8), height);
            for (int i = 0; i < pixels.Length; i++) { var p = pixels[i]; b[12 + i * 4] = p.r; b[13 + i * 4] = p.g; b[14 + i * 4] = p.b; b[15 + i * 4] = p.a; }
            return b;
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 12 || !data.AsSpan(0, 4).SequenceEqual(magic)) return false;
            int w = BitConverter.ToInt32(data, 4), h = BitConverter.ToInt32(data, 8);
            if (w <= 0 || h <= 0 || data.Length != 12 + (long)w * h * 4) return false;
            width = w; height = h; pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(data[12 + i * 4], data[13 + i * 4], data[14 + i * 4], data[15 + i * 4]);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        public float pixelsPerUnit = 100;
    }

    public struct SortingLayer
    {
        // Layers in drawing order; a layer's id is its index here.
        static readonly List<string> names = new List<string> { "Default", "Center", "After Car" };
        public static int NameToID(string name) => Math.Max(0, names.IndexOf(name));
        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
        public static int GetLayerValueFromID(int id) => id;
    }

    public class Renderer : Component
    {
        public int sortingLayerID, sortingOrder;
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        Material mat;
        /// <summary>
        /// The first read makes a fresh blank Material, unlike Unity, which gives a per-renderer
        /// copy of the shared material.
        /// </summary>
        public Material material { get => mat ? mat : (mat = new Material()); set => mat = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        /// <summary>
        /// The box is centred on the transform and ignores rotation and the sprite's pivot, which
        /// Unity's bounds take into account.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position,
            sprite ? Vector3.Scale(sprite.rect.size / sprite.pixelsPerUnit, transform.lossyScale) : Vector3.zero);
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class ParticleSystem : Component
    {
        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem system;
            public float xMultiplier { get => system.velocity.x; set => system.velocity.x = value; }
            public float yMultiplier { get => system.velocity.y; set => system.velocity.y = value; }
        }
        Vector2 velocity;
        public bool isPlaying { get; private set; }
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule { system = this };
        public void Play() => isPlaying = true;
    }

    public struct AnimatorStateInfo { public int shortNameHash; }
    public class AnimatorControllerParameter { public string name; }

    /// <summary>Keeps the parameters set and the state last played per layer; no animation runs.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        /// <summary>
        /// Only "Base Layer" is known; Unity looks the name up among the controller's layers.
        /// </summary>
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0) =>
            states[Math.Max(layer, 0)] = new AnimatorStateInfo { shortNameHash = stateNameHash };
        public void Play(string stateName, int layer = -1, float normalizedTime = 0) => Play(StringToHash(stateName), layer, normalizedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : default;
        /// <summary>
        /// The trigger stays set because no transition ever consumes it, and GetBool reads it as
        /// true.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;
        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        /// <summary>
        /// Lists only the names set so far, not the parameters a controller defines as in Unity.
        /// </summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var k in values.Keys) list.Add(new AnimatorControllerParameter { name = k });
                return list.ToArray();
            }
        }
    }

    public class Canvas : Behaviour { }

    /// <summary>A plain orthographic camera: the screen (Screen.width x Screen.height) shows 2 * orthographicSize world units vertically around the camera.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main
        {
            get
            {
                // Takes the first active, enabled camera and ignores tags, whereas Unity's
                // Camera.main needs the "MainCamera" tag.
                foreach (var c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) return c;
                return null;
            }
        }
        float UnitsPerPixel => 2 * orthographicSize / Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), Vector3.forward) { screen = new Vector2(p.x, p.y) };
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingLayerID, sortingOrder;
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
    }
}
