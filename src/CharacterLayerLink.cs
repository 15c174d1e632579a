/// <summary>
/// How one kind of swap on a character draws: its step above the base render queue, and the
/// layer mask keywords for its materials (space or comma separated; empty for none).
/// </summary>
[System.Serializable]
public class CharacterLayerLink
{
	public string m_operationType;
	public int m_renderQueueInc;
	public string m_layerMaskAndKeywords = string.Empty;
}
