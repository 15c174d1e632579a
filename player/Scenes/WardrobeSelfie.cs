// The wardrobe's selfie: the UI's selfie button (SelfieScript.TakeSelfie), which hides the wardrobe's UI,
// shows the frame with its watermarks while ShareManager takes the picture, then shows the photo with its
// share and close buttons; the lighting rig the picture is lit with.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class WardrobeSelfieBuilder
{
	public static void Build(GameObject root, GameObject ui)
	{
		GameObject selfie = Placeholders.Child(root, "Selfie");
		SelfieScript script = selfie.AddComponent<SelfieScript>();
		// SelfieScript and ShareManager sit on the same Selfie object, and the wiring below links
		// their events and fields to each other.
		ShareManager share = selfie.AddComponent<ShareManager>();
		Placeholders.Wire(Placeholders.Child<Button>(ui, "SelfieButton").onClick, script, "TakeSelfie");

		GameObject frame = Placeholders.Child(selfie, "SelfieFrame");
		// The frame stays hidden until SelfieScript enables it through m_objectsToEnable below.
		frame.SetActive(false);
		foreach (string mark in new[] { "Evmera", "Scd", "Jdj", "Badge", "BratazoCause" })
			Placeholders.Set(share, "m_" + char.ToLowerInvariant(mark[0]) + mark.Substring(1) + "Image", Placeholders.Child<Image>(frame, mark));
		Placeholders.Set(share, "m_supportObjectsRoot", frame);
		Placeholders.Set(share, "m_leaderboardBadgeSprites", new[] { Placeholders.Sprite("Badge1"), Placeholders.Sprite("Badge2"), Placeholders.Sprite("Badge3") });
		// The frame overlay is square, 1080 by 1080.
		share.m_frameOverlayWidth = 1080;
		share.m_frameOverlayHeight = 1080;
		LightingRig rig = Placeholders.Child<LightingRig>(selfie, "LightingRig");
		Placeholders.Set(rig, "m_shadowPassMaterial", new Material(Shader.Find("ShadowPass")));
		// An empty array is given, so the rig has no realtime lights to work with.
		Placeholders.Set(rig, "m_realtimeLights", new GalvodorRealtimeLight[0]);
		Placeholders.Set(share, "m_lightingRig", rig);

		GameObject photo = Placeholders.Child(selfie, "Photo");
		photo.SetActive(false);
		Placeholders.Set(share, "m_resultImage", Placeholders.Child<Image>(photo, "Picture"));
		Placeholders.Wire(Placeholders.Child<Button>(photo, "ShareButton").onClick, share, "ReshareImage");
		Placeholders.Wire(Placeholders.Child<Button>(photo, "CloseButton").onClick, photo, "SetActive", false);

		// The whole UI passed in is hidden during the selfie, and only the frame is shown.
		Placeholders.Set(script, "m_objectsToDisable", new List<GameObject> { ui });
		Placeholders.Set(script, "m_objectsToEnable", new List<GameObject> { frame });
		Placeholders.Set(script, "m_selfieActions", new UnityEvent());
		// The end actions show the photo first, then call RotatePhoto with that same photo object,
		// in the order they are wired.
		var shown = new UnityEvent();
		Placeholders.Wire(shown, photo, "SetActive", true);
		Placeholders.Wire(shown, script, "RotatePhoto", photo);
		Placeholders.Set(script, "m_selfieEndActions", shown);
	}
}
