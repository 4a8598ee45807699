using UnityEngine;

/// <summary>
/// Resizing of textures on the CPU.
/// </summary>
public static class TextureScaler
{
  /// <summary>
  /// A new width x height texture: the middle of src cropped to the target's aspect ratio, then
  /// scaled to the target size with bilinear filtering. src is not changed.
  /// </summary>
  public static Texture2D CropAndScale(Texture2D src, int width, int height)
  {
    int srcW = src.width;
    int srcH = src.height;
    Color[] srcPixels = src.GetPixels();

    // The largest centred region of src with the target's aspect ratio.
    float cropW = srcW;
    float cropH = srcH;
    float targetAspect = (float)width / height;
    if ((float)srcW / srcH > targetAspect)
    {
      cropW = srcH * targetAspect;
    }
    else
    {
      cropH = srcW / targetAspect;
    }
    float x0 = (srcW - cropW) * 0.5f;
    float y0 = (srcH - cropH) * 0.5f;

    var pixels = new Color[width * height];
    for (int y = 0; y < height; y++)
    {
      // Pixel centres of the target mapped into the crop, in src pixel coordinates.
      float sy = y0 + (y + 0.5f) * cropH / height - 0.5f;
      for (int x = 0; x < width; x++)
      {
        float sx = x0 + (x + 0.5f) * cropW / width - 0.5f;
        pixels[y * width + x] = Bilinear(srcPixels, srcW, srcH, sx, sy);
      }
    }

    var result = new Texture2D(width, height);
    result.SetPixels(pixels);
    result.Apply();
    return result;
  }

  private static Color Bilinear(Color[] pixels, int w, int h, float x, float y)
  {
    x = Mathf.Clamp(x, 0f, w - 1);
    y = Mathf.Clamp(y, 0f, h - 1);
    int x0 = (int)x;
    int y0 = (int)y;
    int x1 = Mathf.Min(x0 + 1, w - 1);
    int y1 = Mathf.Min(y0 + 1, h - 1);
    float fx = x - x0;
    float fy = y - y0;

    Color bottom = Color.Lerp(pixels[y0 * w + x0], pixels[y0 * w + x1], fx);
    Color top = Color.Lerp(pixels[y1 * w + x0], pixels[y1 * w + x1], fx);
    return Color.Lerp(bottom, top, fy);
  }
}
