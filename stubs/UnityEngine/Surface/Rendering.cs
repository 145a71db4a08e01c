// Stand-in for the Unity engine: rendering surface (renderers, sprites, textures, materials, cameras, lights, fonts, screen).
// Everything holds its values and draws nothing; art is a blank placeholder. Camera conversions are real orthographic math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, BGRA32 = 14 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum LightType { Spot, Directional, Point, Area }
    public enum IMECompositionMode { Auto, On, Off }

    // The project's layer tables are not available: built-in names keep their numbers, other names get the next free slot.
    internal sealed class NameTable
    {
        private readonly Dictionary<string, int> m_Ids = new Dictionary<string, int>();
        private int m_Next;
        public NameTable(int firstFree, params (string, int)[] builtIn) { m_Next = firstFree; foreach (var (n, i) in builtIn) m_Ids[n] = i; }
        public int Id(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            lock (m_Ids) { if (!m_Ids.TryGetValue(name, out int id)) m_Ids[name] = id = m_Next++; return id; }
        }
        public string Name(int id) { lock (m_Ids) return m_Ids.FirstOrDefault(p => p.Value == id).Key ?? ""; }
    }

    public struct LayerMask
    {
        private static readonly NameTable s_Layers = new NameTable(8, ("Default", 0), ("TransparentFX", 1), ("Ignore Raycast", 2), ("Water", 4), ("UI", 5));
        public static int NameToLayer(string layerName) => s_Layers.Id(layerName);
    }

    public struct SortingLayer
    {
        private static readonly NameTable s_Layers = new NameTable(1, ("Default", 0));
        public static int NameToID(string name) => s_Layers.Id(name);
        internal static string IDToName(int id) => s_Layers.Name(id);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Texture mainTexture { get; set; }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public void SetVector(string name, Vector4 value) { m_Props[name] = value; }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
    }

    public class Renderer : Component
    {
        private Material m_Material;
        private int m_SortingLayerId;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get => m_SortingLayerId; set => m_SortingLayerId = value; }
        public string sortingLayerName { get => SortingLayer.IDToName(m_SortingLayerId); set => m_SortingLayerId = SortingLayer.NameToID(value); }
        // As in the engine, reading material gives this renderer its own material.
        public Material material { get => m_Material ??= new Material(); set => m_Material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] m_Data;
        /// <summary>
        /// The format, mip chain and linear flags are ignored here; Unity allocates the texture
        /// with them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height;
        }
        public void LoadRawTextureData(byte[] data) { m_Data = data; }
        /// <summary>
        /// Empty here; in Unity it uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        /// <summary>
        /// Only the rect is kept; the texture and pivot are ignored, whereas Unity's sprite draws
        /// from that texture around that pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Always the whole screen here; in Unity it is the camera's pixel rect, which its viewport
        /// rect or target texture sets.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        private float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // The first enabled camera tagged "MainCamera", as the engine answers it.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));

        // Orthographic camera looking along +z: the view is 2*orthographicSize high, centred on the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = 2f * orthographicSize, w = h * aspect;
            return new Vector3((position.x - c.x) / w + 0.5f, (position.y - c.y) / h + 0.5f, position.z - c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = 2f * orthographicSize, w = h * aspect;
            return new Vector3(c.x + (position.x / pixelWidth - 0.5f) * w, c.y + (position.y / pixelHeight - 0.5f) * h, c.z + position.z);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public struct CharacterInfo
    {
        public int index;
        public int advance;
        public int minX, maxX, minY, maxY;
        public Vector2 uvTopLeft, uvTopRight, uvBottomLeft, uvBottomRight;
    }

    public class Font : Object
    {
        public static event Action<Font> textureRebuilt;
        private readonly HashSet<char> m_Requested = new HashSet<char>();
        private bool m_Rebuilding;
        public Material material { get; set; } = new Material();
        public int fontSize { get; private set; }

        // The glyphs in the atlas; assigning null empties it.
        public CharacterInfo[] characterInfo
        {
            get => m_Requested.Select(ch => { GetCharacterInfo(ch, out CharacterInfo i); return i; }).ToArray();
            set { m_Requested.Clear(); if (value != null) foreach (CharacterInfo i in value) m_Requested.Add((char)i.index); }
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname, fontSize = size };

        // Glyphs are placeholders: a requested character has a square cell of the font size.
        // textureRebuilt is not raised again while its handlers run (a handler may request glyphs).
        public void RequestCharactersInTexture(string characters)
        {
            bool added = false;
            foreach (char ch in characters ?? "") added |= m_Requested.Add(ch);
            if (!added || m_Rebuilding) return;
            m_Rebuilding = true;
            try { textureRebuilt?.Invoke(this); } finally { m_Rebuilding = false; }
        }
        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            info = default;
            if (!m_Requested.Contains(ch)) return false;
            info.index = ch;
            info.advance = info.maxX = info.maxY = fontSize;
            info.uvTopLeft = new Vector2(0, 1); info.uvTopRight = new Vector2(1, 1); info.uvBottomRight = new Vector2(1, 0);
            return true;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public FontStyle fontStyle { get; set; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// Fixed here and untouched by SetResolution; Unity reports the display's current mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Takes effect at once here; Unity applies the new resolution at the end of the frame.
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        internal static int level { get; private set; }
        public static void SetQualityLevel(int index) { level = index; }
    }
}
