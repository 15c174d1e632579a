using UnityEngine.UI;

/// <summary>
/// A dummy component to render a capture fade over time. Either the dummy should be turned off or the Raycast
/// target should be disabled when we do not need to render the capture anymore. 
/// </summary>
public class DummyUIElement : Graphic
{
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// Adds no geometry, so nothing is drawn, yet as a Graphic it can still be a raycast
		// target.
		vh.Clear();
	}
}
