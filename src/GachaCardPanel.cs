/*
 * Fills in the single reference result card with a dance move's name, icon, objective gem sprite
 * and tint colour, editing that card in place.
 */
using System;
using FullInspector;
using I2;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityEngine.Assertions;

public class GachaCardPanel : BaseBehavior
{

	public ResultCard m_referenceResultCard;


	public DanceMoveImages m_moveSolidImages;
	public ObjectiveColours m_objectiveColours;
	public ObjectiveImages m_gemImages;

	public void SetCardValues(DanceScript.MoveType moveType, int oldAmount, int newAmount)
	{
		ResultCard cardToSpawn = m_referenceResultCard;
		
        string danceName = DanceScript.DanceMoveToDanceMoveName(moveType);
        int oldDanceIndex = DanceScript.DanceMoveToDanceMoveIndex(moveType);

        cardToSpawn.m_danceName.text = danceName ;
        
        // The icon is optional: without m_moveSolidImages, the card keeps whatever icon it already
        // had.
        if(m_moveSolidImages != null)
        {
	        Sprite moveSprite = m_moveSolidImages.SafeGetImage(moveType);
	        cardToSpawn.m_danceIcon.overrideSprite = moveSprite;
        }



		// The tint colour and the gem sprite both come from the objective type the move maps to;
		// m_gemImages is indexed directly by that type.
		GameManager.CoreLoopObjectiveType objectiveType = DanceScript.GetObjectiveTypeForDanceMove(moveType);
		
		Color tintColour = m_objectiveColours.FindColour( objectiveType );
		Sprite gemSprite = m_gemImages.m_objectiveImages[ objectiveType ];


		cardToSpawn.SetTintElementsColour(tintColour, 1.0f);
		cardToSpawn.m_objectiveImage.sprite = gemSprite;
	}
}
