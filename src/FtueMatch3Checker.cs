/*
 * Drives match-3 tutorial steps. On enable it registers itself on the scene's Match3Script, and
 * its public methods move the tutorial on through m_IncrementSubStateEvent. The boolean flags work
 * as one-shot gates: an advancing method fires only while its flag is set, then clears it, and the
 * setters turn it back on. Other methods highlight star objectives, step cards and chosen board
 * tiles by swapping in a stencilled material, and restrict board input to a listed set of
 * positions.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using BRIBERO;
using UnityEngine.UI;

public class FtueMatch3Checker : MonoBehaviour
{
    [Inject]
    private Match3Objectives m_match3Objectives;

    [SerializeField]
	private CoreTopPanelScript m_topPanelScript;

    [SerializeField]
    private Material m_ftueStencilledMaterial;

    [SerializeField]
    private Material m_spritesDefaultMaterial;

    [SerializeField]
    private Vector2[] m_tilesToHighlight;

    [SerializeField]
    private List<Vector2> m_inputLimit;

    public UnityEvent m_IncrementSubStateEvent;

    public UnityEvent m_LastStateEvent;

    public UnityEvent m_IntroduceMoveBombThreat;

    public UnityEvent m_IntroduceDeadDropperThreat;

    public bool IncorrectTileMatchCheck = true;

    public bool TileMatchCheck = true;

    public bool DanceStepCheck = true;

    public bool ThreatCheck = true;
    
    private Match3Script m_match3Script;

    void OnEnable()
    {
        // The lookup runs only when no reference is held yet; if the scene has no Match3Script,
        // registration is skipped and the reference stays null.
        if (m_match3Script == null)
        {
            m_match3Script = FindObjectOfType<Match3Script>();
        }

        if (m_match3Script != null)
        {
            m_match3Script.m_FtueMatch3Checker = this;
        }
    }

    public void SetHandlesTileMatchCheck(bool required)
    {
        TileMatchCheck = required;
    }

    public void SetHandlesDanceStepCheck(bool required)
    {
        DanceStepCheck = required;
    }

    /// <summary>
    /// The event fires before the flag is cleared, while the dance-step version clears it first. So
    /// a listener that calls back in during the invoke fires again only here.
    /// </summary>
    public void incrementSubStateByTileMatch()
    {
        if (TileMatchCheck)
        {
            m_IncrementSubStateEvent.Invoke();
            TileMatchCheck = false;
        }
    }

    public void incrementSubStateByDanceStep()
    {
        if (DanceStepCheck)
        {
            DanceStepCheck = false;
            m_IncrementSubStateEvent.Invoke();
        }
    }

    /// <summary>
    /// ThreatCheck is shared by both threat methods. With the flag set and the key at 0, a call
    /// shows the intro, clears the flag and sets the key. The next call to either method then only
    /// turns the flag back on. Once its key is 1, each call just sets the flag to true.
    /// </summary>
    public void ShowThreatMoveBombFtue()
    {
        if (ThreatCheck && PlayerPrefs.GetInt("IsThreadMoveBombFtueShowed", 0) == 0)
        {
            m_IntroduceMoveBombThreat.Invoke();
            ThreatCheck = false;
            PlayerPrefs.SetInt("IsThreadMoveBombFtueShowed", 1);
        }
        else
        {
            ThreatCheck = true;
        }
    }

    public void ShowThreatDeadDroperFtue()
    {
        if (ThreatCheck && PlayerPrefs.GetInt("IsThreadDeadDropperFtueShowed", 0) == 0)
        {
            m_IntroduceDeadDropperThreat.Invoke();
            ThreatCheck = false;
            PlayerPrefs.SetInt("IsThreadDeadDropperFtueShowed", 1);
        }
        else
        {
            ThreatCheck = true;
        }
    }

    public void SetIncorrectTileMatchCheck(bool input)
    {
        IncorrectTileMatchCheck = input;
    }

	#region HighlightStarObjectives
	public void EnableHighlightStarObjectives(bool enable){
		if (m_topPanelScript != null) 
		{
            // Skips quietly when the panel, its dance objective or the star array is missing.
            if (m_topPanelScript.m_danceObjective && m_topPanelScript.m_danceObjective.m_danceStarObjectives != null)
            {
				DanceStarObjective[] objectives = m_topPanelScript.m_danceObjective.m_danceStarObjectives;
				for(int i = 0; i < objectives.Length; ++ i)
				{
					if(enable)
					{
                        objectives[i].m_panelContainer.material = m_ftueStencilledMaterial;
					}
					else
					{
                        // Disabling clears the material override instead of assigning
                        // m_spritesDefaultMaterial, unlike the step and tile highlights.
                        objectives[i].m_panelContainer.material = null;
					}
				}
			}
		}
	}
	#endregion

	#region HighlightSteps
	public void EnableHighlightSteps(bool enable){
		if(m_topPanelScript != null) {
			if(m_topPanelScript.m_stepTileObjectives != null) {
				StepTilesObjective[] objectives = m_topPanelScript.m_stepTileObjectives;
				for(int i = 0; i < objectives.Length; ++ i) {
					if(enable)
					{
						// Greyed-out cards keep their current material when highlighting is
						// enabled, but every card is reset when it is disabled.
						if(!objectives[i].IsGreyedOut())
						{
                            objectives[i].m_cardBackImage.material = m_ftueStencilledMaterial;
                        }
					}
					else
					{
                        objectives[i].m_cardBackImage.material = m_spritesDefaultMaterial;
                    }
				}
			}
		}
	}
	#endregion

	#region ChangeStateOnSwooshEnd
	public void ChangeStateOnSwooshComplete()
	{
		// The coroutine runs on the singleton host, so how long it lives depends on that object
		// rather than on this one.
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(WaitForSwooshToEnd());
	}
	#endregion

	#region HighlightTiles
	public void EnableHighlightTiles(bool enable)
    {
        List <GameObject> tilesList = TileScript.m_activeTiles;
        // Makes sure the objective data for the current core loop exists before its grid width is
        // read.
        m_match3Objectives.EnsureObjective(GameManager.Instance.CoreLoopType);
        var objectives = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
        if (tilesList != null) {
            for (int i = 0; i < m_tilesToHighlight.Length; ++i) {
                // Positions are column x and row y in row-major order. For example (2,3) on a grid
                // 7 wide gives 2 + 3*7 = 23. Fractional coordinates are truncated by the int cast.
                int indexToGet = (int)m_tilesToHighlight[i].x + ((int)m_tilesToHighlight[i].y * objectives.m_gridWidth);
                // Indices at or past the active tile count are skipped instead of indexing out of
                // range.
                if (indexToGet < tilesList.Count) {
                    SpriteRenderer spriteRenderer = tilesList[indexToGet].GetComponent<SpriteRenderer>();
                    if (spriteRenderer != null) {
                        if (enable) {
                            spriteRenderer.material = m_ftueStencilledMaterial;
                        } else {
                            spriteRenderer.material = m_spritesDefaultMaterial;
                        }
                    }
                }
            }
        }
    }
    #endregion


    #region EnableControl
    public void EnableLimitInput(bool enable)
	{
		if(enable)
		{
			// The limit list is passed as configured. Tile sparkling is switched off while input
			// is limited and back on when the limit is cleared with null.
			m_match3Script.LimitMatch3Input(m_inputLimit);
			m_match3Script.EnableTileSparkling (false);
		}
		else
		{
			m_match3Script.LimitMatch3Input(null);
			m_match3Script.EnableTileSparkling (true);
		}
	}
	#endregion

	/// <summary>
	/// Waits for a swoosh to begin and then to finish before advancing. A swoosh already active
	/// when this starts passes the first loop at once. If none ever starts, the event never fires.
	/// </summary>
	IEnumerator WaitForSwooshToEnd(){
		while(!SwooshScript.SwooshActive){
			yield return null;
		}
		while(SwooshScript.SwooshActive){
			yield return null;
		}
		m_IncrementSubStateEvent.Invoke ();
	}
}
