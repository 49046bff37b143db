/*
 * Builds a new sprite for a disguised hammer. The tool's icon is drawn to fill a 128 by 128
 * temporary render texture, the hammer's icon is drawn over its bottom-right quarter, and the
 * pixels are read back into a texture. Each sprite is drawn through its mesh vertices and UVs, so
 * atlas-packed and tightly cropped sprites land in the right place with their proportions kept.
 * Any exception while drawing falls back to the plain tool icon, and the previously active render
 * texture is always put back.
 */
using System;
using UnityEngine;
using ValheimMods.Shared;

namespace EverythingsANail
{
    /// <summary>
    /// Puts a small hammer in the corner of a tool's icon, so the hotbar and inventory show that
    /// the item is really the hammer.
    /// </summary>
    internal static class IconBadge
    {
        private const int Size = 128;
        private const float BadgeScale = 0.5f; // of the icon's width

        /// <summary>
        /// The tool's icon with the hammer badge in the bottom-right corner. Returns the icon itself
        /// when it can't be drawn, so a missing icon never stops a tool from showing up.
        /// </summary>
        public static Sprite? Compose(Sprite? icon, Sprite? badge)
        {
            // With either sprite missing there is nothing to combine, and the tool icon, possibly
            // null, is returned unchanged.
            if (!icon || !badge) return icon;

            // Saved so that the finally block can hand the render target back to whatever was
            // active before.
            RenderTexture? previous = RenderTexture.active;
            RenderTexture target = RenderTexture.GetTemporary(Size, Size, 0, RenderTextureFormat.ARGB32);
            try
            {
                RenderTexture.active = target;
                GL.Viewport(new Rect(0f, 0f, Size, Size));
                GL.Clear(true, true, Color.clear);
                GL.PushMatrix();
                GL.LoadPixelMatrix(0, Size, Size, 0); // pixel coordinates with a top-left origin

                Draw(icon!, new Rect(0f, 0f, Size, Size));
                // With Size 128 and scale 0.5, the badge box is 64 pixels square at (64, 64). In
                // top-left pixel coordinates that is the bottom-right quarter.
                float dim = Size * BadgeScale;
                Draw(badge!, new Rect(Size - dim, Size - dim, dim, dim));

                GL.PopMatrix();

                Texture2D texture = new Texture2D(Size, Size, TextureFormat.RGBA32, mipChain: false)
                {
                    name = icon!.name + "_nail",
                };
                // Reads from the active render texture, so this must happen before the finally
                // block restores the previous one.
                texture.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0);
                // Uploads the pixels just read, so the sprite shows the composed image.
                texture.Apply();

                Sprite result = Sprite.Create(texture, new Rect(0f, 0f, Size, Size),
                    new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect);
                result.name = texture.name;
                return result;
            }
            catch (Exception e)
            {
                ModInfo.Log.LogWarning("Couldn't draw the hammer badge on " + icon!.name + ", using the plain icon: " + e.Message);
                return icon;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }

        /// <summary>
        /// Draws the sprite's cropped rect into <paramref name="dest"/>, fitting without distorting.
        /// </summary>
        private static void Draw(Sprite sprite, Rect dest)
        {
            Rect region = sprite.rect;
            // A zero-sized rect would divide by zero in Fit, so such a sprite is skipped.
            if (region.width <= 0f || region.height <= 0f) return;

            Rect target = Fit(region.size, dest);

            // A cropped sprite isn't a rectangle in its atlas, so the fit can only be done through
            // the meshes: where each corner ended up in UV, and where in the sprite that corner is.
            Vector2[] vertices = sprite.vertices;
            Vector2[] corners = sprite.uv;
            // This check also guarantees that Bounds receives at least one point.
            if (vertices.Length == 0 || vertices.Length != corners.Length) return;

            (Vector2 vertMin, Vector2 vertMax) = Bounds(vertices);
            (Vector2 uvMin, Vector2 uvMax) = Bounds(corners);

            float ppu = sprite.pixelsPerUnit;
            Vector2 pivot = sprite.pivot;
            // Converts the mesh bounds from units to pixels relative to the sprite rect, then to
            // fractions of it. For example, with 100 pixels per unit, pivot x 32 and rect width
            // 64, a vertMin.x of -0.32 gives (-32 + 32) / 64 = 0, so the mesh starts at the rect's
            // left edge.
            float left = (vertMin.x * ppu + pivot.x) / region.width;
            float right = (vertMax.x * ppu + pivot.x) / region.width;
            float bottom = (vertMin.y * ppu + pivot.y) / region.height;
            float top = (vertMax.y * ppu + pivot.y) / region.height;

            // The vertical position uses 1 - top because the pixel matrix puts y = 0 at the top,
            // while these fractions count from the bottom. The source rect is the UV bounding box
            // within the sprite's texture.
            Graphics.DrawTexture(
                new Rect(target.x + left * target.width,
                         target.y + (1f - top) * target.height,
                         (right - left) * target.width,
                         (top - bottom) * target.height),
                sprite.texture, new Rect(uvMin, uvMax - uvMin), 0, 0, 0, 0);
        }

        /// <summary>The largest size of <paramref name="size"/> that fits in <paramref name="dest"/>, centred.</summary>
        public static Rect Fit(Vector2 size, Rect dest)
        {
            // Taking the smaller ratio keeps the aspect. For example, a 64 by 32 size in a 128
            // square gives scale min(2, 4) = 2, so the result is 128 by 64, offset 32 down.
            float scale = Mathf.Min(dest.width / size.x, dest.height / size.y);
            float w = size.x * scale, h = size.y * scale;
            return new Rect(dest.x + (dest.width - w) / 2f, dest.y + (dest.height - h) / 2f, w, h);
        }

        private static (Vector2 min, Vector2 max) Bounds(Vector2[] points)
        {
            // Starting from the first point needs a non-empty array, which Draw checks first.
            Vector2 min = points[0], max = points[0];
            foreach (Vector2 p in points) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            return (min, max);
        }
    }
}
