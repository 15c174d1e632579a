using System;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

/**
 * This sets the player view of the Match 3 board.
 * Both the rendering camera and VFX camera are modified
 * to match background and UI layout.
 */
public class Match3LayoutScript : MonoBehaviour
{
	// Camera shape can be modified in portrait and landscape mode.
	public float m_portraitOrthographicSize = 12.0f;
	public float m_landscapeOrthographicSize = 12.0f;

	// These are the cameras that you should modify to match the layout
	public Camera m_match3Camera;
	public Camera m_match3VFXCamera;

	// These are used to define the position of the game board
	public GameObject m_portraitBackground;
	public GameObject m_landscapeRHBackground;
	public GameObject m_landscapeLHBackground;

	// Reference board. Once we know this has been sorted, we then posistion the
	// Match 3 cameras to match.
	public GameObject m_referenceBoard;

	public GameObject m_UIRoot;
	public GameObject m_portraitUI;
	public GameObject m_landscapeRHUI;
	public GameObject m_landscapeLHUI;

	private bool m_layoutChanged; //!< Flag to indicate the layout has changed

	// Hook into game manager events
	private void Awake()
	{
		BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Subscribe( HandleGameManagerEvent );
		// Layout runs straight away, but the flag is set again so that LateUpdate repeats the
		// layout once the canvas is ready.
		DoLayout();
		m_layoutChanged = true;
	}

	private void OnDestroy()
	{
		if( BRIBERO.Singleton<GameManager>.Instance != null && BRIBERO.Singleton<GameManager>.Instance.m_eventManager != null)
		{
			BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Unsubscribe( HandleGameManagerEvent );
		}
	}

	private void HandleGameManagerEvent( MonoBehaviour eventSource, EventManager.EventPayload eventArgs )
	{
		switch( eventArgs.Event )
		{
			case( EventManager.EventType.ResolutionChanged ):
				m_layoutChanged = true;
			break;
			
			case( EventManager.EventType.SceneTransitionIn ):
				m_layoutChanged = true;
			break;
		}
	}

	private void LateUpdate()
	{
		if( m_layoutChanged )
		{
			DoLayout();
		}
	}

	private void DoLayout()
	{
		// All backgrounds are hidden first so that only the one for the current layout is left
		// active.
		m_portraitBackground.SetActive( false );
		m_landscapeRHBackground.SetActive( false );
		m_landscapeLHBackground.SetActive( false );

		RectTransform referenceBoardTransform = m_referenceBoard.GetComponent<RectTransform>();
		Graphic graphic = m_referenceBoard.GetComponent<Graphic>();
		Canvas canvas = graphic.canvas;

		// Canvas might not be immediately available, this throws out errors in the console
		// however it will work once the canvas has been init
		if( canvas == null )
		{
			// The flag stays set here, so the layout is retried every LateUpdate until the canvas
			// exists.
			return;
		}

		// Set the rect of the camera to match the UI
		Camera UICamera = canvas.worldCamera;
		Vector3[ ] worldCorners = new Vector3[ 4 ];
		referenceBoardTransform.GetWorldCorners( worldCorners );
		// Corners 0 and 2 are bottom-left and top-right. Dividing by the screen size gives a
		// viewport rect, so a board spanning x 270..810 on a 1080-wide screen gives 0.25..0.75.
		Vector3 minCorner = UICamera.WorldToScreenPoint( worldCorners[0] );
		Vector3 maxCorner = UICamera.WorldToScreenPoint( worldCorners[2] );

		Rect screenRect = new Rect();
		screenRect.xMin = minCorner.x / Screen.width;
		screenRect.xMax = maxCorner.x / Screen.width;
		screenRect.yMin = minCorner.y / Screen.height;
		screenRect.yMax = maxCorner.y / Screen.height;

		switch( BRIBERO.Singleton<GameManager>.Instance.ScreenLayout )
		{
			case( GameManager.ScreenLayoutType.Portrait ):
			// Any unknown layout falls back to portrait.
			default:
				m_portraitBackground.SetActive( true );
				
				m_match3Camera.rect = screenRect;
				m_match3VFXCamera.rect = screenRect;
				
				m_match3Camera.orthographicSize = m_portraitOrthographicSize;
				m_match3VFXCamera.orthographicSize = m_portraitOrthographicSize;
			break;
			
			case( GameManager.ScreenLayoutType.LandscapeRightHanded ):
				m_landscapeRHBackground.SetActive( true );
				
				m_match3Camera.rect = screenRect;
				m_match3VFXCamera.rect = screenRect;
				
				m_match3Camera.orthographicSize = m_landscapeOrthographicSize;
				m_match3VFXCamera.orthographicSize = m_landscapeOrthographicSize;
			break;
			
			case( GameManager.ScreenLayoutType.LandscapeLeftHanded ):
				m_landscapeLHBackground.SetActive( true );

				m_match3Camera.rect = screenRect;
				m_match3VFXCamera.rect = screenRect;
				
				m_match3Camera.orthographicSize = m_landscapeOrthographicSize;
				m_match3VFXCamera.orthographicSize = m_landscapeOrthographicSize;
			break;
		}

		m_layoutChanged = false;
	}
}
