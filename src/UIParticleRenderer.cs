/*
 * Draws the sibling ParticleSystem's particles as a UI Graphic, one coloured, rotated quad per
 * particle. LateUpdate requests a mesh rebuild while particles exist. It requests one more after
 * the last particle dies, because hasParticles still holds the previous build's result, so that
 * final empty rebuild clears the quads. OnPopulateMesh copies live particles into a reusable cache
 * and turns each into four vertices.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class UIParticleRenderer : Graphic
{
	[SerializeField]
	Texture m_particleTexture;

	public override Texture mainTexture
	{
		get
		{
			// Texture priority is m_particleTexture, then the material's main texture, then the
			// Graphic default.
			if (m_particleTexture)
				return m_particleTexture;

			var material = this.material;
			if (material)
				return material.mainTexture;

			return base.mainTexture;
		}
	}

	ParticleSystem m_particleSystem;
	ParticleSystem.Particle[] m_particleCache;
	UIVertex[] m_currentQuad = new UIVertex[4];
	private bool hasParticles;

	protected override void OnEnable()
	{
		base.OnEnable();

		m_particleCache = new ParticleSystem.Particle[32];
		m_particleSystem = GetComponent<ParticleSystem>();
		if (!m_particleSystem)
		{
			enabled = false;
		}
	}

	void LateUpdate()
	{
		if (hasParticles || m_particleSystem.particleCount > 0)
		{
			UpdateGeometry();
		}
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
		hasParticles = false;

		var count = m_particleSystem.particleCount;
		if (count <= 0)
			return;

		if (m_particleCache == null || count > m_particleCache.Length)
		{
			// Grows to the next power of two at or above count; 40 particles gives 64.
			var newSize = 1;
			while (newSize < count)
				newSize <<= 1;
			m_particleCache = new ParticleSystem.Particle[newSize];
		}

		var cachedCount = m_particleSystem.GetParticles(m_particleCache);
		hasParticles = cachedCount > 0;
		for (int i = 0; i < cachedCount; ++i)
		{
			var particle = m_particleCache[i];
			var color = particle.GetCurrentColor(m_particleSystem);
			var particleSize = particle.GetCurrentSize(m_particleSystem) * 0.5f;
			var position = (Vector3)particle.position;
			// The added quarter turn puts the corners on the diagonals, so an unrotated particle
			// gives an axis-aligned square whose corners lie particleSize, half the particle size,
			// from its centre. The negated y terms turn it clockwise.
			var rotation = particle.rotation * Mathf.Deg2Rad + Mathf.PI * 0.25f;
			var rotation90 = rotation + Mathf.PI / 2;
			float sin1 = Mathf.Sin(rotation);
			float cos1 = Mathf.Cos(rotation);
			float sin2 = Mathf.Sin(rotation90);
			float cos2 = Mathf.Cos(rotation90);
			m_currentQuad[0].position = position + new Vector3(particleSize * cos2, -particleSize * sin2);
			m_currentQuad[0].uv0 = new Vector2(0f, 0f);
			m_currentQuad[0].color = color;

			m_currentQuad[1].position = position + new Vector3(particleSize * cos1, -particleSize * sin1);
			m_currentQuad[1].uv0 = new Vector2(1f, 0f);
			m_currentQuad[1].color = color;

			m_currentQuad[2].position = position - new Vector3(particleSize * cos2, -particleSize * sin2);
			m_currentQuad[2].uv0 = new Vector2(1f, 1f);
			m_currentQuad[2].color = color;

			m_currentQuad[3].position = position - new Vector3(particleSize * cos1, -particleSize * sin1);
			m_currentQuad[3].uv0 = new Vector2(0f, 1f);
			m_currentQuad[3].color = color;

			vh.AddUIVertexQuad(m_currentQuad);
		}
	}
}
