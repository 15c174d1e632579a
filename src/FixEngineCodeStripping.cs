///////////////////////////////////////////////////////////////////
//																 //
// Down here to fix bizarre engine code stripping on iOS builds  //
//																 //
///////////////////////////////////////////////////////////////////

using UnityEngine;

/// <summary>
/// Fields that only reference these engine types, so builds keep the types even when nothing else
/// uses them.
/// </summary>
public class FixEngineCodeStripping : MonoBehaviour
{
	private Avatar m_avatar;
	
	private Animation m_animation;
	private ParticleSystemRenderer m_particleSystemRenderer;
	private Flare m_flare;
	private AudioListener m_audioListener;
	private LensFlare m_lensFlare;
	private SpringJoint m_springJoint;
}
