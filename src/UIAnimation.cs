/*
 * Runs translate or scale tweens as coroutines on one lazily created host object, so callers need
 * no component of their own. The static entry points create that host on first use, can map the
 * destination between two cameras, and then hand off to StartLerp, which picks a coroutine by
 * type. Each coroutine advances by deltaTime times speed per frame, stops early once the object is
 * destroyed, and can destroy the object at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class UIAnimation : MonoBehaviour {
	
	
		public static UIAnimation uiAnimation;
	
		public enum AnimationType
		{
				Translate,
				Scale
		}
	
		private static void EnsureSingleton()
		{
		
				// Unity's null check is also true for a destroyed host, so a new host is made when
				// the old one is gone.
				if(uiAnimation == null)
				{
						GameObject animationManager = new GameObject();
						animationManager.name = "UI Animation Controller";
						uiAnimation = animationManager.AddComponent<UIAnimation>();
				}
		}
	
	
		public static void LinearInterpolation(AnimationType type, GameObject obj, Vector3 start, Vector3 dest, float speed, bool destroyAtFinish = false, bool worldSpace = false) 
		{	
				EnsureSingleton();
				uiAnimation.StartLerp(type, obj, start, dest, speed, destroyAtFinish, worldSpace, 0, null);
		}
	
		public static void LinearInterpolation(AnimationType type, GameObject obj, Vector3 start, Vector3 dest, float speed, bool destroyAtFinish, Camera camera1, Camera camera2) 
		{	
				EnsureSingleton();
				// The destination is read as a point seen by camera2, then placed at the same
				// screen position 4 units in front of camera1, and the tween runs in world space.
				dest=camera2.WorldToScreenPoint(dest);
				dest=new Vector3(dest.x, dest.y, 4.0f);
				dest=camera1.ScreenToWorldPoint(dest);
				uiAnimation.StartLerp(type, obj, start, dest, speed, destroyAtFinish, true, 0, null);
		}
	
		public static void CurveInterpolation(AnimationType type, GameObject obj, Vector3 start, Vector3 dest, float speed, bool destroyAtFinish, Camera camera1, Camera camera2, float curveFraction, AnimationCurve curveParticlePositionLerp) 
		{	
				EnsureSingleton();
				dest=camera2.WorldToScreenPoint(dest);
				dest=new Vector3(dest.x, dest.y, 4.0f);
				dest=camera1.ScreenToWorldPoint(dest);
				uiAnimation.StartLerp(type, obj, start, dest, speed, destroyAtFinish, true, curveFraction, curveParticlePositionLerp);
		}
	
		private void StartLerp(AnimationType type, GameObject obj, Vector3 start, Vector3 dest, float speed, bool destroyAtFinish, bool worldSpace, float curveFraction, AnimationCurve curveParticlePositionLerp)
		{
				switch(type)
				{
					case AnimationType.Translate:
						StartCoroutine(LerpPosition(obj, start, dest, speed, destroyAtFinish, worldSpace, curveFraction, curveParticlePositionLerp));
						break;
					case AnimationType.Scale:
						StartCoroutine(LerpScale(obj, start, dest, speed, destroyAtFinish, worldSpace));
						break;
				}
		}
	
		private IEnumerator LerpScale(GameObject obj, Vector3 start, Vector3 dest, float speed, bool destroyAtFinish, bool worldSpace)
		{
					float progress = 0.0f;
					// Speed is in full runs per second, so a speed of 2 finishes in about half a
					// second; obj != null turns false once the object is destroyed.
					while(progress < 1.0f &&  obj != null)
					{	
						progress += Time.deltaTime * speed;
						obj.transform.localScale = Vector3.Lerp(start, dest, progress);
						yield return null;
					}
				
					if (obj != null)
					{
						if (destroyAtFinish)
						{
							Destroy(obj);
						}
					}
			
		}
	
		private IEnumerator LerpPosition(GameObject obj, Vector3 start, Vector3 dest, float speed, bool destroyAtFinish, bool worldSpace, float curveFraction, AnimationCurve curveParticlePositionLerp) 
		{			
					float timeProgress = 0.0f;
					Vector3 delta = dest - start;
					// Only x and y set the arc height, so a change in depth does not raise the
					// curve.
					delta.z = 0.0f;
					Vector3 midOffset = new Vector3(0.0f, 0.0f, 0.0f);
					midOffset.y = delta.magnitude * curveFraction;
					while(timeProgress < 1.0f &&  obj != null)
					{
						timeProgress += Time.deltaTime * speed;
						timeProgress = Mathf.Clamp01(timeProgress);
						
						float distanceProgress = timeProgress;
						
						if (curveParticlePositionLerp != null) 
						{
							// The curve changes the arc as well as the pacing, because the
							// parabola is computed from distanceProgress.
							distanceProgress = curveParticlePositionLerp.Evaluate(timeProgress);
						}
						
						Vector3 position = Vector3.Lerp(start, dest, distanceProgress);
					
						// fromCentre runs from -1 to 1, so the offset equals midOffset at the
						// middle and zero at both ends: start (0,0), dest (10,0) and curveFraction
						// 0.5 peak 5 units up at distanceProgress 0.5.
						float fromCentre = (distanceProgress - 0.5f)*2.0f;
						float belowPeak = fromCentre * fromCentre;
						//Offset position by parabola shape
						position += midOffset * (1.0f - belowPeak);
					
						if(!worldSpace)
						{
							obj.GetComponent<RectTransform>().anchoredPosition = position;
						}
						else
						{
							obj.transform.position = position;
						}
						yield return null;
					}
				
					if(obj != null)
					{
						if(destroyAtFinish)
						{
							Destroy(obj);
						}
					}
	}
}
