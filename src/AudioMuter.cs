/*
 * Empty component; its Start method runs but does nothing.
 */
using UnityEngine;


public class AudioMuter : MonoBehaviour
{
	void Start()
	{
	}
}
