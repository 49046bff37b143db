using ValheimMods.Shared;
using UnityEngine;

namespace EverythingsANail;

// The tool's icon with the hammer's icon small in the corner, which tells you at a glance that the item is the
// hammer working as that tool. Built at runtime from the two sprites.
internal static class IconBadge
{
  private const int Size = 128;  // Side of the composed icon, in pixels.
  private const float BadgeScale = 0.5f; // Badge size as a share of the icon's side.

  // Draws the badge over the lower right of the icon into a new sprite; the plain icon if either is missing or the
  // drawing fails.
  public static Sprite Compose(Sprite icon, Sprite badge)
  {
    if (!icon || !badge) return icon;

    // The active render target is global state; finally puts it back even when drawing throws.
    var previous = RenderTexture.active;
    var target = RenderTexture.GetTemporary(Size, Size, 0, RenderTextureFormat.ARGB32);
    try
    {
      RenderTexture.active = target;
      GL.Clear(true, true, Color.clear);
      GL.PushMatrix();
      // With this matrix the badge rectangle at Size minus badgePixels lands in the lower right:
      // 64 to 128 on both axes for a 128 icon at 0.5.
      GL.LoadPixelMatrix(0, Size, Size, 0); // Top left origin, 1:1 pixels.
      Draw(icon, new Rect(0, 0, Size, Size));
      var badgePixels = Size * BadgeScale;
      Draw(badge, new Rect(Size - badgePixels, Size - badgePixels, badgePixels, badgePixels));
      GL.PopMatrix();

      var result = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { name = icon.name + "_nail" };
      // Reads from RenderTexture.active, so this must run before finally restores the previous
      // target.
      result.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
      result.Apply();
      var sprite = Sprite.Create(result, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100);
      sprite.name = result.name;
      return sprite;
    }
    catch (System.Exception e)
    {
      ModInfo.Log.LogWarning($"Couldn't draw the hammer badge on {icon.name}, using the plain icon: {e.Message}");
      return icon;
    }
    finally
    {
      RenderTexture.active = previous;
      RenderTexture.ReleaseTemporary(target);
    }
  }

  // Stretches whatever part of the sprite's image the sprite uses into a rectangle.
  private static void Draw(Sprite sprite, Rect dest)
  {
    var texture = sprite.texture; // It's only drawn from, never read back.
    if (!sprite.packed || sprite.packingMode == SpritePackingMode.Rectangle)
    {
      var rect = sprite.textureRect;
      // Source rect is in 0 to 1 UV units, e.g. a 32 pixel sprite at x 64 in a 256 wide atlas
      // gives x 0.25, width 0.125.
      Graphics.DrawTexture(dest, texture, new Rect(
        rect.x / texture.width,
        rect.y / texture.height,
        rect.width / texture.width,
        rect.height / texture.height), 0, 0, 0, 0);
      return;
    }

    // Packed tightly, so the sprite's UVs are the only record of where its pixels are: their bounds are drawn.
    var uv = sprite.uv;
    // Starting from inverted bounds so the first corner sets all four; the result is the UV
    // bounding box.
    var u0 = 1f; var v0 = 1f; var u1 = 0f; var v1 = 0f;
    foreach (var corner in uv)
    {
      u0 = Mathf.Min(u0, corner.x);
      v0 = Mathf.Min(v0, corner.y);
      u1 = Mathf.Max(u1, corner.x);
      v1 = Mathf.Max(v1, corner.y);
    }
    Graphics.DrawTexture(dest, texture, new Rect(u0, v0, u1 - u0, v1 - v0), 0, 0, 0, 0);
  }
}
