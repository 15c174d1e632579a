// Stand-in for the TextureScale helper: rescales a Texture2D's pixels in place (bilinear or nearest point).
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		Scale(tex, newWidth, newHeight, true);
	}

	public static void Point(Texture2D tex, int newWidth, int newHeight)
	{
		Scale(tex, newWidth, newHeight, false);
	}

	static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear)
	{
		int w = tex.width, h = tex.height;
		Color[] src = tex.GetPixels();
		Color[] dst = new Color[newWidth * newHeight];
		if (src.Length > 0)
		{
			for (int y = 0; y < newHeight; y++)
			{
				for (int x = 0; x < newWidth; x++)
				{
					if (!bilinear)
					{
						dst[y * newWidth + x] = src[Mathf.Min(y * h / newHeight, h - 1) * w + Mathf.Min(x * w / newWidth, w - 1)];
						continue;
					}
					// The new pixel's centre on the old texture, between its four nearest pixels.
					float fx = Mathf.Clamp((x + 0.5f) * w / newWidth - 0.5f, 0, w - 1), fy = Mathf.Clamp((y + 0.5f) * h / newHeight - 0.5f, 0, h - 1);
					int x0 = (int)fx, y0 = (int)fy, x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
					Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0);
					Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0);
					dst[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
				}
			}
		}
		tex.Resize(newWidth, newHeight);
		tex.SetPixels(dst);
		tex.Apply();
	}
}
