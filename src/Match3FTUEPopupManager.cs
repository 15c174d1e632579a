/*
 * Start runs as a coroutine that yields each frame until
 * CharacterCustomisation.ActiveStreamingCharacters is zero, then ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenject;

public class Match3FTUEPopupManager : MonoBehaviour 
{
	private IEnumerator Start() 
	{
		while( CharacterCustomisation.ActiveStreamingCharacters != 0 )
		{
			yield return null;
		}
	}
}
