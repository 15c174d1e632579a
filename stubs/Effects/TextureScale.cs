// Stand-in for the TextureScale helper (rescales a Texture2D in place); plain: the texture keeps its size.
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
	}

	public static void Point(Texture2D tex, int newWidth, int newHeight)
	{
	}
}
