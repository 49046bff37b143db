// Stand-in for the Unity engine's drawing: textures that hold their pixels in memory, one active
// render target, a pixel matrix and a nearest-pixel Graphics.DrawTexture. No GPU, no renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }

        // Rows from the bottom up, as Unity stores them.
        internal Color32[] m_pixels = Array.Empty<Color32>();
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, m_pixels, m_pixels.Length);

        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();

        // Copies a block of the active render texture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture this stub throws, unlike Unity, which then reads from
            // the screen.
            RenderTexture rt = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels needs an active render texture");
            for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++)
            {
                int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                if (sx < rt.width && sy < rt.height && dx < width && dy < height)
                    m_pixels[dy * width + dx] = rt.m_pixels[sy * rt.width + sx];
            }
        }

        /// <summary>
        /// Does nothing in this stub, where the pixels already live in memory; Unity uploads them
        /// to the GPU here.
        /// </summary>
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_free = new List<RenderTexture>();

        public static RenderTexture? active { get; set; }

        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color32[width * height];
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // The depth and format arguments are ignored, and any free texture of the same size is
            // reused, while Unity's pool matches those too.
            RenderTexture? free = s_free.Find(rt => rt.width == width && rt.height == height);
            if (free == null) return new RenderTexture(width, height);
            s_free.Remove(free);
            return free;
        }

        public static void ReleaseTemporary(RenderTexture temp) => s_free.Add(temp);
    }

    public static class GL
    {
        private static Rect s_viewport;
        // The pixel matrix: left, right, bottom, top of the viewport in drawing coordinates.
        private static (float Left, float Right, float Bottom, float Top) s_matrix;
        private static readonly Stack<(float, float, float, float)> s_stack = new Stack<(float, float, float, float)>();

        internal static Rect CurrentViewport => s_viewport;
        internal static (float Left, float Right, float Bottom, float Top) Matrix => s_matrix;

        public static void Viewport(Rect rect)
        {
            s_viewport = rect;
            s_matrix = (0f, rect.width, 0f, rect.height);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture? rt = RenderTexture.active;
            if (clearColor && rt != null) for (int i = 0; i < rt.m_pixels.Length; i++) rt.m_pixels[i] = backgroundColor;
        }

        public static void PushMatrix() => s_stack.Push(s_matrix);

        public static void PopMatrix() => s_matrix = s_stack.Pop();

        public static void LoadPixelMatrix(float left, float right, float bottom, float top) => s_matrix = (left, right, bottom, top);
    }

    public static class Graphics
    {
        // Copies the source UV rect of the texture into screenRect of the active render texture,
        // nearest pixel, upright, blending by the source alpha.
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
        {
            RenderTexture? rt = RenderTexture.active;
            if (rt == null || texture.width == 0 || texture.height == 0) return;
            Rect view = GL.CurrentViewport;
            var (left, right, bottom, top) = GL.Matrix;
            for (int py = 0; py < rt.height; py++)
            for (int px = 0; px < rt.width; px++)
            {
                float mx = left + (px + 0.5f - view.x) / view.width * (right - left);
                float my = bottom + (py + 0.5f - view.y) / view.height * (top - bottom);
                float fx = (mx - screenRect.x) / screenRect.width, fy = (my - screenRect.y) / screenRect.height;
                if (fx < 0f || fx >= 1f || fy < 0f || fy >= 1f) continue;
                // Upright: the texture's top goes where the matrix puts the top.
                float v = top > bottom ? fy : 1f - fy;
                int sx = Math.Min((int)((sourceRect.x + fx * sourceRect.width) * texture.width), texture.width - 1);
                int sy = Math.Min((int)((sourceRect.y + v * sourceRect.height) * texture.height), texture.height - 1);
                Color32 src = texture.m_pixels[Math.Max(sy, 0) * texture.width + Math.Max(sx, 0)];
                if (src.a == 0) continue;
                rt.m_pixels[py * rt.width + px] = src;
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; } = null!;
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner, as Unity gives it.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            Create(texture, rect, pivot, 100f, 0u, SpriteMeshType.Tight);

        /// <summary>
        /// The extrude and mesh type are ignored in this stub, so the mesh is always the full rect,
        /// whereas Unity's Tight mesh follows the sprite's opaque outline.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };

        // The mesh is the full rect: its corners in units around the pivot.
        public Vector2[] vertices
        {
            get
            {
                float l = -pivot.x / pixelsPerUnit, b = -pivot.y / pixelsPerUnit;
                float r = (rect.width - pivot.x) / pixelsPerUnit, t = (rect.height - pivot.y) / pixelsPerUnit;
                return new[] { new Vector2(l, b), new Vector2(r, b), new Vector2(l, t), new Vector2(r, t) };
            }
        }

        // The same corners in the texture's UV space.
        public Vector2[] uv
        {
            get
            {
                float l = rect.x / texture.width, b = rect.y / texture.height;
                float r = (rect.x + rect.width) / texture.width, t = (rect.y + rect.height) / texture.height;
                return new[] { new Vector2(l, b), new Vector2(r, b), new Vector2(l, t), new Vector2(r, t) };
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite? sprite { get; set; }
    }
}
