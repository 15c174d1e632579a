/*
 * Checks that a colour swap, once the controller grants it a layer link, completes with its
 * renderer's material moved to the link's render queue and keywords and recoloured. The calls run
 * in order: the asynchronous step, the layer request, the synchronous step, then Complete.
 */
using UnityEngine;
using Xunit;

public class SwapOperationTests
{
	[Fact]
	public void A_completed_swap_puts_its_materials_on_the_render_queue_and_layer_keywords_of_its_link()
	{
		using var env = new GameEnvironment();
		var renderer = new GameObject("Top").AddComponent<MeshRenderer>();
		renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
		var swap = new ColourSwapOperation(new Renderer[] { renderer }, Color.red, "_Color");
		LocalRenderQueueController controller = LocalRenderQueueController.Instance;
		controller.m_links.Add(new CharacterLayerLink { m_operationType = "ColourSwapOperation", m_renderQueueInc = 2, m_layerMaskAndKeywords = "MASK_TOP, MASK_SKIN" });

		Assert.False(swap.PerformAsynchronous());
		CharacterLayerLink link;
		Assert.True(controller.GetLayerMask(null, swap, out link));
		// The queue is the base 3000 plus the link's increment, 3000 + 2 = 3002, which the
		// assertion below reads back from the material.
		Assert.False(swap.PerformSynchronous(3000 + link.m_renderQueueInc, controller.GetRenderLayers(link.m_layerMaskAndKeywords)));
		swap.Complete(3000 + link.m_renderQueueInc, controller.GetRenderLayers(link.m_layerMaskAndKeywords));

		Material material = renderer.sharedMaterials[0];
		Assert.Equal(3002, material.renderQueue);
		Assert.True(material.IsKeywordEnabled("MASK_TOP") && material.IsKeywordEnabled("MASK_SKIN"));
		Assert.Equal(Color.red, renderer.materials[0].GetColor("_Color"));
	}
}
