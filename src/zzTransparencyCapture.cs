/*
 * Recovers per-pixel transparency from the main camera by rendering the scene twice, over black
 * and over white, and comparing the two reads. captureScreenshot covers the whole screen and can
 * write the result as a PNG. The camera's clear settings are restored afterwards.
 */
using UnityEngine;
using System;
using System.IO;


public class zzTransparencyCapture {
	
	public static Texture2D capture(Rect pRect) {
		
		Camera lCamera = Camera.main;
		Texture2D lReturn;
		
		CameraClearFlags lOriginalClearFlags = lCamera.clearFlags;
		Color lOriginalColor = lCamera.backgroundColor;
		
		// Over black a pixel reads color times alpha, and over white it reads that plus 1 - alpha,
		// so the difference gives alpha.
		lCamera.clearFlags = CameraClearFlags.SolidColor;
		lCamera.backgroundColor = Color.black;
		lCamera.Render();
		Texture2D lTextureBlack = captureView(pRect);
		
		lCamera.backgroundColor = Color.white;
		lCamera.Render();
		Texture2D lTextureWhite = captureView(pRect);
		
		for (int i = 0; i < lTextureWhite.width; i++) {
			for (int j = 0; j < lTextureWhite.height; j++) {
				Color lColorBlack = lTextureBlack.GetPixel(i, j);
				Color lColorWhite = lTextureWhite.GetPixel(i, j);
				// Pixels that read as Color.clear on black keep their white-background values.
				if (lColorBlack != Color.clear)
					lTextureWhite.SetPixel(i, j, getColor(lColorBlack, lColorWhite));
			}
		}
		lTextureWhite.Apply();
		
		lReturn = lTextureWhite;
		GameObject.DestroyImmediate(lTextureBlack);
		
		lCamera.backgroundColor = lOriginalColor;
		lCamera.clearFlags = lOriginalClearFlags;
		
		return lReturn;
	}
	
	public static Texture2D captureScreenshot() {
		return(capture(new Rect(0, 0, Screen.width, Screen.height)));
	}
	
	public static void captureScreenshot(String pFileName) {
		Texture2D lImage = captureScreenshot();
		try {
			using (FileStream lFileStream = new FileStream(pFileName, FileMode.Create)) {
				BinaryWriter lBinary = new BinaryWriter(lFileStream);
				lBinary.Write(lImage.EncodeToPNG());
			}
		} finally {
			// The texture is destroyed even if writing the file throws.
			GameObject.DestroyImmediate(lImage);
		}
	}
	
	static Color getColor(Color pColorWhenBlack, Color pColorWhenWhite) {
		// Only red is used for alpha. Black 0.3 and white 0.8 give alpha 0.5 and red 0.6, and an
		// alpha at or below 0 becomes Color.clear.
		float lAlpha = getAlpha(pColorWhenBlack.r, pColorWhenWhite.r);
		if (lAlpha <= 0f)
			return Color.clear;
		return new Color(pColorWhenBlack.r / lAlpha, pColorWhenBlack.g / lAlpha, pColorWhenBlack.b / lAlpha, lAlpha);
	}
	
	static float getAlpha(float pColorWhenZero, float pColorWhenOne) {
		return 1 + pColorWhenZero - pColorWhenOne;
	}
	
	static Texture2D captureView(Rect pRect) {
		Texture2D lImage = new Texture2D((int)(pRect.width), (int)(pRect.height), TextureFormat.ARGB32, false);
		lImage.ReadPixels(pRect, 0, 0, false);
		return(lImage);
	}

}
