// Stand-in for the Unity engine's rendering types. The renderer is not rebuilt: cameras draw nothing and
// a screenshot is a blank picture of the screen size. Texture2D keeps real pixels; PNG encoding and
// decoding hand on to StbImageWriteSharp and StbImageSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mipmap arguments are ignored here. Every texture stores plain Color32
        /// pixels, whereas in Unity the format sets how the texture is stored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { alloc(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) { alloc(width, height); }
        void alloc(int w, int h) { this.width = w; this.height = h; pixels = new Color32[w * h]; }

        /// <summary>Row 0 is the bottom row, as in Unity.</summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] p) { Array.Copy(p, pixels, Math.Min(p.Length, pixels.Length)); }
        /// <summary>
        /// Apply does nothing here because SetPixel writes straight into the stored pixels. In
        /// Unity, Apply uploads the pending pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads from the active render target; nothing is rendered, so the area comes out blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, new Color(0, 0, 0));
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                }
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            alloc(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int o = (y * width + x) * 4;
                    pixels[(height - 1 - y) * width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
                }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
        }
    }

    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// This copy takes only mainTexture, color, mainTextureOffset and name, so mainTextureScale
        /// goes back to its default. Unity's copy constructor copies every property.
        /// </summary>
        public Material(Material source) { if (source != null) { mainTexture = source.mainTexture; color = source.color; mainTextureOffset = source.mainTextureOffset; name = source.name; } }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        Material mat;
        Material[] mats;
        public bool enabled { get; set; } = true;
        /// <summary>The first use of <c>material</c> gives the renderer its own copy, as in Unity.</summary>
        public Material material { get { if (mat == null) mat = new Material(); return mat; } set { mat = value; } }
        public Material[] materials { get { if (mats == null) mats = new[] { material }; return mats; } set { mats = value; } }
        /// <summary>
        /// Unlike Unity, which gives the world box around the drawn mesh, this centres a box on the
        /// transform's position and uses lossyScale as its size, as if every renderer were a unit
        /// cube.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetVertexCount(int n) { positionCount = n; }
        public void SetPosition(int i, Vector3 p) { points[i] = p; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetColors(Color a, Color b) { startColor = a; endColor = b; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// The aspect here is always the screen's width over its height. It ignores targetTexture
        /// and viewport settings, which Unity's camera takes into account.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1f;
        public void SetAlpha(float a) { alpha = a; }
        public float GetAlpha() { return alpha; }
    }

    public class Font : Object
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { Play(); }
        public void Stop() { isPlaying = false; }
        public Color startColor { get; set; } = Color.white;
        /// <summary>
        /// Simulate does nothing here, so no particles advance, unlike Unity.
        /// </summary>
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public float emissionRate { get; set; }
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float c) { constant = c; }
            public static implicit operator MinMaxCurve(float c) { return new MinMaxCurve(c); }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem p) { ps = p; }
            public MinMaxCurve rate { get { return new MinMaxCurve(ps.emissionRate); } set { ps.emissionRate = value.constant; } }
        }
    }

}
