/*
 * Spawns the particle prefab at this object's position with no rotation, then enables its
 * ParticleDestroy component if the spawned object has one.
 */
using UnityEngine;

public class gachaParticlePop : MonoBehaviour
{
	public GameObject m_gachaParticle;

	void Start ()
	{
	}

	void Update ()
	{
	}

	public void GachaPopParticle ()
	{
		GameObject particle = Instantiate<GameObject>( m_gachaParticle, transform.position, Quaternion.identity );
		ParticleDestroy particleDestroy = particle.GetComponent<ParticleDestroy>();
		if ( particleDestroy != null ) {
			particleDestroy.enabled = true;
		}
	}
}
