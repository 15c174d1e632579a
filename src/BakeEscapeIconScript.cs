/*
 * Keeps this icon hidden: Start, OnEnable and every Update deactivate its object, and Pressed also
 * sets the bake-escape clicked flag on the injected game state.
 */
using UnityEngine;
using Zenject;

public class BakeEscapeIconScript : MonoBehaviour
{
	[Inject]
	private GameStateVariables m_gameStateVariables;
	
    // Use this for initialization
    void Start ()
    {
        Check();
    }

    void OnEnable()
    {
        Check();
    }

    void Check()
    {
		this.gameObject.SetActive (false);
	}
	
	// Update is called once per frame
	void Update ()
    {
		this.gameObject.SetActive (false);
	}

	public void Pressed()
	{
		this.gameObject.SetActive (false);
		m_gameStateVariables.m_bakeEscapeClicked = true;
	}
}
