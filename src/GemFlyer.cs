/*
 * Starts a gem reward effect by spawning a particle at the source, opening the target panel and
 * pinning the cash display at the pre-reward balance. ParticleCurrencyArrives sets the override
 * back to -1, which lets the text count up.
 */
using UnityEngine;
using Zenject;

public class GemFlyer : MonoBehaviour {

	[Inject]
	private PlayerProfile m_playerProfile = null;

	[Inject]
	private GameStateVariables m_gameStateVariables = null;

	[SerializeField]
	private CurrencyGemTargetPanel m_gemTargetPanel = null;

	[SerializeField]
	private ParticleTransitionHelper m_particleTransitionSetup = null;

	private bool m_startedWithCamera = false;

	void Start()
	{
		m_particleTransitionSetup.SetPathTarget(0, m_gemTargetPanel.m_gemTarget);
	}

	void Update()
	{
		m_particleTransitionSetup.Update();
	}

	void OnDisable()
	{
		m_particleTransitionSetup.Dispose();

		m_gemTargetPanel.CloseNow();
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
	}

	public void TriggerFlyingGems(GameObject source, int quantity)
	{
		int currentQuantity = m_playerProfile.HardCurrency;
		
		// Expects the reward to be added already: a balance of 120 with quantity 20 pins the
		// display at 100.
		int preAddQuantity = currentQuantity - quantity;

		m_particleTransitionSetup.SpawnParticle(source, "Gems");

		m_gemTargetPanel.OpenPanelDefaultTime();
		
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = preAddQuantity;
	}

	public void ParticleCurrencyArrives()
	{
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
	}
}
