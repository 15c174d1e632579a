using UnityEngine;

public class RedirectPhysics : MonoBehaviour
{
    /// <summary>
    /// Has no behaviour yet.
    /// </summary>
    public SkinnedMeshRenderer m_targetRenderer;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
