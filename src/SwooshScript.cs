/*
 * Plays an animated banner over the game: ShowSwoosh scales the banner for wide screens, fades in
 * a dark input-blocking overlay and starts AnimateSwoosh, which slides the banner in through
 * material floats, fires text triggers, waits, slides it out and fades the overlay away. For level
 * objectives it also drives the booster and input steps of Match3Script and raises the static
 * events. Coroutines run on the OffNodeCoroutine singleton rather than on this component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using BRIBERO;
using System;

public class SwooshScript : MonoBehaviour
{
	/// <summary>
	/// Static, so shared by all instances; true from the start of AnimateSwoosh until just before
	/// the overlay fades out.
	/// </summary>
	public static bool SwooshActive { get; set; }
	public static event Action OnDisplayObjectives;
	public static event Action OnDisplayDressBoosters;
	public static event Action OnApplyDressBoosters;
	
	public void InstantHideSwoosh()
		{
			m_swooshObject.SetActive( false );	
		}

	public void ShowSwoosh( TitleState state ) 
	{

		// Zero means the authored scale has not been captured yet; it is read once so later aspect
		// scaling starts from the original, not from a previously scaled value.
		if( m_originalXScale == 0.0f )
		{
			RectTransform rectTransform = m_swooshObject.GetComponent<RectTransform>();
			m_originalXScale = rectTransform.localScale.x;
			m_originalYScale = rectTransform.localScale.y;
		}

		float screenAspect = ((float)Screen.width / (float)Screen.height);

		float originalScreenAspect = 16.0f / 9.0f;

		// Only screens wider than 16:9 are scaled: 2560x1080 gives 2.370 / 1.778 = 1.333, so both
		// axes grow by a third; narrower screens keep whatever scale is already set.
		if( screenAspect > originalScreenAspect )
		{
			float scaleAdjustment = screenAspect / originalScreenAspect;
			Vector3 newScale = new Vector3( m_originalXScale * scaleAdjustment, m_originalYScale * scaleAdjustment, 1.0f);
			RectTransform rectTransform = m_swooshObject.GetComponent<RectTransform>();
			rectTransform.localScale = newScale;
		}

		m_swooshObject.SetActive( true );
		Singleton<OffNodeCoroutine>.Instance.StartCoroutine( FadeOverlay( true ) );

		if( m_swooshMat == null )
		{
			m_swooshMat = m_swooshObject.GetComponent<Image>().material;
		}

		// The in slider restarts at zero so a repeated show slides in from the start.
		m_swooshMat.SetFloat( "_SwooshSliderIn", 0.0f );
		Singleton<OffNodeCoroutine>.Instance.StartCoroutine( AnimateSwoosh( true, state ) );
		
		// Sound
		AkSoundEngine.PostEvent( "ui_ECL_banner_in", gameObject );
	}
	
	public void BeginShowSwooshAfterConversation( TitleState state ) 
	{
		Singleton<OffNodeCoroutine>.Instance.StartCoroutine( ShowSwooshAfterConversation( state ) );
	}
	
	private void AnimateText( TitleState state )
	{		
		if( state == TitleState.LevelObjectives )
		{
			m_textAnim.SetTrigger( m_textObjectivesHash );

			if( OnDisplayObjectives != null)
			{
				OnDisplayObjectives.Invoke();
			}
		}
		else if( state == TitleState.LetsDance ) 
		{
			m_textAnim.SetTrigger( m_textDanceHash );
		}
		else if( state == TitleState.Shuffle ) 
		{
			m_textAnim.SetTrigger( m_textReshuffleHash );
		}
		else if( state == TitleState.ObjectivesFailed ) 
		{
			m_textAnim.SetTrigger( m_sessionCompleteHash );
		}
		else if( state == TitleState.DressBoosters )
		{
			m_textAnim.SetTrigger( m_dressBoosterHash );
		}		
		else if (state == TitleState.ObjectivesCompleted)
		{
			m_textAnim.SetTrigger(m_objectivesCompletedHash);
		}

		m_textAnim.speed = m_textAnimSpeed;
	}

	private IEnumerator ShowSwooshAfterConversation( TitleState state ) 
	{		
		// Keep spinning while the blockers are there.
		bool block;
		// The do-while yields before its first check, so the banner appears no sooner than the
		// next frame even with no active blockers.
		do 
		{			
			yield return null;
			
			block = false;			
			foreach( GameObject blocker in m_swooshBlockers )
			{
				if( blocker.activeInHierarchy ) 
				{
					block = true;
					break;
				}
			}
		}
		while( block );
		
		ShowSwoosh( state );
	}

	private IEnumerator AnimateSwoosh( bool swooshIn, TitleState state )
	{
		SwooshActive = true;
		float timeScale = 1.0f;
		AnimateText( state );

		float sliderValue = 0.0f;

		while( sliderValue < 1.0f )
		{
			// For example, speed 2 at 60 frames per second adds about 0.033 per frame, so the
			// slide takes about 30 frames; the value is clamped at 1.
			sliderValue += m_swooshInSpeed * Time.deltaTime * timeScale;

			if( sliderValue > 1.0f )
			{
				sliderValue = 1.0f;
			}

			m_swooshMat.SetFloat( "_SwooshSliderIn", sliderValue );
			yield return null;
		}

		if( state == TitleState.LevelObjectives )
		{
			yield return new WaitForSeconds( m_swooshObjectivesDelay );

			// Training or FTUE runs show LetsDance for twice m_swooshDelay; other runs show
			// DressBoosters, raise OnDisplayDressBoosters after m_swooshDelay, then wait
			// m_swooshDelay minus m_displayBoosterDelay, e.g. 1.0 - 0.25 = 0.75 s more.
			if( Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining || m_match3.m_runningFtue )
			{
				AnimateText( TitleState.LetsDance );
				yield return new WaitForSeconds( m_swooshDelay * 2.0f);
			}
			else 
			{
				AnimateText( TitleState.DressBoosters );
				yield return new WaitForSeconds( m_swooshDelay );

				if( OnDisplayDressBoosters != null )
				{
					OnDisplayDressBoosters.Invoke();
				}

				if( m_swooshDelay > m_displayBoosterDelay )
				{
					yield return new WaitForSeconds( m_swooshDelay - m_displayBoosterDelay );
				}
			}
		}
		else 
		{
			yield return new WaitForSeconds( m_swooshDelay );
		}

		// The out slider starts full and the in slider is reset before sliding out.
		m_swooshMat.SetFloat( "_SwooshSliderOut", 1.0f );
		m_swooshMat.SetFloat( "_SwooshSliderIn", 0.0f );
		
		// Sound
		AkSoundEngine.PostEvent( "ui_ECL_banner_out", gameObject );

		sliderValue = 1.0f;

		while( sliderValue > 0.0f )
		{
			// Not clamped, so the last value written can be just below zero.
			sliderValue -= m_swooshOutSpeed * Time.deltaTime * timeScale;

			m_swooshMat.SetFloat( "_SwooshSliderOut", sliderValue );
			yield return null;
		}

		// After the slide-out, training re-enables input and applies boosters, FTUE only
		// re-enables input, and other runs raise OnApplyDressBoosters and wait
		// m_swooshBoosterDelay.
		if( state == TitleState.LevelObjectives )
		{
			if( Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining )
			{
				m_match3.EnableInput( true );
				m_match3.TrainingApplyBoosters();
			}
			else if( m_match3.m_runningFtue )
			{
				m_match3.EnableInput( true );
			}
			else 
			{
				if( OnApplyDressBoosters != null ) 
				{
					OnApplyDressBoosters.Invoke();
				}
				yield return new WaitForSeconds( m_swooshBoosterDelay );
			}
		}

		// The banner object is hidden only after the overlay fade has had m_swooshDelay to run.
		SwooshActive = false;
		Singleton<OffNodeCoroutine>.Instance.StartCoroutine( FadeOverlay( false ) );
		yield return new WaitForSeconds( m_swooshDelay );
		m_swooshObject.SetActive( false );
	}

	private IEnumerator FadeOverlay( bool fadeIn )
	{
		// Fades to black from the current alpha: out to zero followed by
		// CheckForThreatFtueDisplay, or in up to 0.5.
		float alpha = m_overlayImage.color.a;
		// The overlay catches raycasts only while fading in or shown, so input is blocked during
		// the banner.
		m_overlayImage.raycastTarget = fadeIn;

		if(!fadeIn)
		{
			while( alpha > 0.0f )
			{
				alpha -= m_overlayFadeSpeed * Time.deltaTime;
				m_overlayImage.color = new Color( 0.0f, 0.0f, 0.0f, alpha );
				yield return null;
			}
			m_match3.CheckForThreatFtueDisplay();
		}
		else 
		{
			while( alpha < 0.5f )
			{
				alpha += m_overlayFadeSpeed * Time.deltaTime;
				m_overlayImage.color = new Color( 0.0f, 0.0f, 0.0f, alpha );
				yield return null;
			}
		}
	}

	[SerializeField]
	private float m_displayBoosterDelay = 0.25f;

	[SerializeField]
	private GameObject m_swooshObject;

	[SerializeField]
	private float m_swooshInSpeed;

	[SerializeField]
	private  float m_swooshOutSpeed;

	[SerializeField]
	private float m_swooshObjectivesDelay;

	[SerializeField]
	private float m_swooshBoosterDelay;

	[SerializeField]
	private float m_swooshDelay;

	private Material m_swooshMat;

	[SerializeField]
	private Image m_overlayImage;

	[SerializeField]
	private float m_overlayFadeSpeed;

	[SerializeField]
	private Animator m_textAnim;
	
	[SerializeField]
	private float m_textAnimSpeed = 1.0f;

	/// <summary>
	/// Trigger names are hashed once per instance for SetTrigger.
	/// </summary>
	private int m_textObjectivesHash = Animator.StringToHash("LevelObjectivesTrigger"); 

	private int m_textDanceHash = Animator.StringToHash("LetsDanceTrigger"); 

	private int m_textReshuffleHash = Animator.StringToHash("ReshuffleTrigger"); 

	private int m_sessionCompleteHash = Animator.StringToHash("SessionCompleteTrigger"); 

	private int m_dressBoosterHash = Animator.StringToHash("DressBoosterTrigger");

	private int m_objectivesCompletedHash = Animator.StringToHash("ObjectiveCompleteTrigger");

	public Match3Script m_match3;

	/// <summary>
	/// While any of these is active in the hierarchy, BeginShowSwooshAfterConversation keeps
	/// waiting.
	/// </summary>
	[SerializeField]
	private List<GameObject> m_swooshBlockers;

	private float m_originalXScale;
	private float m_originalYScale;
}
