/*
 * Drives four ponytail joints on a character's head from a chain of five simulation transforms.
 * Awake moves the first sim transform and this object under the head joint, then finds the joints
 * by name. Each Update compares the character's hair id with the last one seen and, on a change,
 * shows or hides the sim transforms after a four-frame delay according to the hair recipe.
 * LateUpdate, only while active, puts each joint on a sim point and aims it at the next one.
 */
using UnityEngine;
using System.Collections;

public class PonyTailScript : MonoBehaviour
{
	//********************************
	//Public Vars
	//********************************
	//tail sim
	[SerializeField]
	public Vector3 m_posOffset = Vector3.zero;
	[SerializeField]
	public Vector3 m_rotOffset = Vector3.zero;
	[SerializeField]
	public bool m_forceFixedLength = false;
	//********************************
	//Private Vars
	//********************************
	private Transform m_joint1 = null;
	private Transform m_joint2 = null;
	private Transform m_joint3 = null;
	private Transform m_joint4 = null;

	private bool m_active = false;
	private string m_activeHairId = null;

	//********************************
	//Inspector References
	//********************************
	[SerializeField]
	private CharacterCustomisation m_charCustom = null;
	
	[SerializeField]
	private Transform m_sim1 = null;
	[SerializeField]
	private Transform m_sim2 = null;
	[SerializeField]
	private Transform m_sim3 = null;
	[SerializeField]
	private Transform m_sim4 = null;
	[SerializeField]
	private Transform m_sim5 = null;

	//********************************
	//Private Const Vars
	//********************************
	private const string m_headJoint = "f:jnt_c_torso_head";
	
	private const string m_ponyTailJoint1 = "f:jnt_c_hair_ponyTail_1";
	private const string m_ponyTailJoint2 = "f:jnt_c_hair_ponyTail_2";
	private const string m_ponyTailJoint3 = "f:jnt_c_hair_ponyTail_3";
	private const string m_ponyTailJoint4 = "f:jnt_c_hair_ponyTail_4";

	private void Awake()
	{
		// The head joint is searched for under the customisation object, so m_charCustom must be
		// assigned before Awake runs.
		Transform headT = BRIBERO.Utilities.FindInChildren (m_charCustom.gameObject.transform, m_headJoint);

		//parent the sim trans to the head
		m_sim1.SetParent(headT, false);
		m_sim1.localPosition = m_posOffset;

		//parent ponytail script to head
		transform.SetParent(headT, false);

		// Joints are searched only beneath the head, so the ponytail rig must sit below it in the
		// hierarchy.
		m_joint1 = BRIBERO.Utilities.FindInChildren (headT, m_ponyTailJoint1);
		m_joint2 = BRIBERO.Utilities.FindInChildren (headT, m_ponyTailJoint2);
		m_joint3 = BRIBERO.Utilities.FindInChildren (headT, m_ponyTailJoint3);
		m_joint4 = BRIBERO.Utilities.FindInChildren (headT, m_ponyTailJoint4);
	}

	// Use this for initialization
	private void Start ()
	{
		//initialise it to be disabled
		StartCoroutine (SetActive(false));
	}

	private IEnumerator SetActive (bool active)
	{
		//wait for a few frames
		for (int i = 0; i < 4; i++)
		{
			yield return null;
		}

		// m_active also gates LateUpdate, so while the sims are hidden the joints are not touched
		// by this script.
		m_active = active;
		m_sim1.gameObject.SetActive (m_active);
		m_sim2.gameObject.SetActive (m_active);
		m_sim3.gameObject.SetActive (m_active);
		m_sim4.gameObject.SetActive (m_active);
		m_sim5.gameObject.SetActive (m_active);
	}

	private void UpdateActive ()
	{
		var activeHairId = m_charCustom.m_currentCharacterInfo.hairId;

		if (m_charCustom.HairDatabase != null &&
		    !string.IsNullOrEmpty (activeHairId) && activeHairId != m_activeHairId)
		{
			HairRecipe recipe = null;
			if (m_charCustom.HairDatabase.TryGetHair (activeHairId, out recipe))
			{
				StartCoroutine (SetActive (recipe.m_isPonytail));
			}

			// The id is recorded even when the lookup fails, so an unknown id is not looked up
			// again until the hair changes.
			m_activeHairId = activeHairId;
		}
	}

	// Update is called once per frame
	private void Update ()
	{
		UpdateActive ();
	}

	private void LateUpdate ()
	{
		if (!m_active)
		{
			return;
		}

		// The parent's forward, in world space, is the up hint for every LookAt in the chain.
		Vector3 upVec = m_joint1.parent.TransformDirection (Vector3.forward);

		m_joint1.LookAt (m_sim2.position, upVec);
		m_joint1.Rotate (m_rotOffset);

		// Each joint is moved onto the sim point its predecessor aimed at, then aimed at the next
		// one; for example joint2 sits at sim2 and faces sim3.
		m_joint2.position = m_sim2.position;
		m_joint2.LookAt (m_sim3.position, upVec);
		m_joint2.Rotate (m_rotOffset);

		m_joint3.position = m_sim3.position;
		m_joint3.LookAt (m_sim4.position, upVec);
		m_joint3.Rotate (m_rotOffset);

		m_joint4.position = m_sim4.position;
		m_joint4.LookAt (m_sim5.position, upVec);
		m_joint4.Rotate (m_rotOffset);

		if (m_forceFixedLength)
		{
			// Replaces the sim-driven positions with 0.03 units along each parent's negative local
			// y.
			m_joint2.localPosition = new Vector3 (0f, -0.03f, 0f);
			m_joint3.localPosition = new Vector3 (0f, -0.03f, 0f);
			m_joint4.localPosition = new Vector3 (0f, -0.03f, 0f);
		}
	}
}
