/*
 * Dims everything drawn beneath a UI element while it is enabled, and puts it all back when it is
 * disabled; the component is a Graphic that draws no mesh. On enable, unless m_dontDim is set, it
 * walks up from its own transform to the nearest Canvas, culling the CanvasRenderers of earlier
 * siblings at each level. It then disables every other scene Canvas that is not immune and tells
 * CameraCompositor to dim. Unless m_dontPause is set, it also pauses the compositor. On disable,
 * Cleanup uses the m_didDim and m_didPause flags to undo only what Setup did.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Dimmer : Graphic
{
	public bool m_dontDim;
	public bool m_dontPause;
	/// <summary>
	/// These record what Setup actually did, and they are set even when no compositor exists.
	/// </summary>
	private bool m_didDim;
	private bool m_didPause;

	List<CanvasRenderer> m_dimmedComponents =
		new List<CanvasRenderer>();
    List<Canvas> m_dimmedCanvases = new List<Canvas>();

	private void Cleanup()
	{
		CameraCompositor compositor = CameraCompositor.Instance;

		if (m_didDim)
		{
			foreach (CanvasRenderer renderer in m_dimmedComponents)
			{
				// The check on a Unity object skips renderers that were destroyed after they were
				// culled.
				if (renderer)
				{
					renderer.cull = false;
				}
			}
			m_dimmedComponents.Clear();
            foreach (Canvas canvas in m_dimmedCanvases)
            {
                if (canvas)
                {
                    canvas.enabled = true;
                }
            }
            m_dimmedCanvases.Clear();

			if (compositor)
			{
				compositor.Undim();
			}
		}

		if (m_didPause && compositor)
		{
			compositor.Resume();
		}

		if (compositor)
		{
			compositor.SetCurrentlyDimmed(null, null);
		}

		m_didDim = false;
		m_didPause = false;
	}

	private void Setup()
	{
		CameraCompositor compositor = CameraCompositor.Instance;

		if (!m_dontDim)
		{
			DimComponents();
	
			if (compositor)
			{
				compositor.Dim();
			}

			m_didDim = true;
		}

		if (!m_dontPause)
		{
			if (compositor)
			{
				compositor.Pause();
			}

			m_didPause = true;
		}
	}

    private Canvas DimDownRecurse(Transform transform)
    {
        Transform parent = transform.parent;
        if (parent)
		{
			// Earlier siblings are drawn before this transform, so their renderers sit beneath it.
			for (int i = 0; i < transform.GetSiblingIndex(); ++i)
			{
				Transform child = parent.GetChild(i);
				DimmerImmunity immunity = child.gameObject.GetComponent<DimmerImmunity>();
				if (immunity == null || !immunity.IsImmuneToDimmer(this))
				{
					// Renderers from every earlier sibling visited are appended to the list.
					m_dimmedComponents.AddRange(child.GetComponentsInChildren<CanvasRenderer>());
				}
			}
		}

        Canvas canvas = transform.GetComponent<Canvas>();
        if (canvas)
        {
            return canvas;
        }

        // If the walk reaches the root without finding a Canvas, it returns null, and
        // DimComponents then stops before disabling canvases or culling anything.
        if (!parent)
        {
            return null;
        }

        return DimDownRecurse(parent);
    }

    private void DimComponents()
    {
        Canvas canvas = DimDownRecurse(transform);
        if (!canvas)
        {
            return;
        }

        if (CameraCompositor.Instance != null)
        {
            CameraCompositor.Instance.SetCurrentlyDimmed(canvas, this);
        }

        { 
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            //Loop around all the returned objects
            foreach (Canvas c in canvases)
            {
                //Don't dim ourselves!
                if (c == canvas)
                {
                    // The canvas found by the walk is switched back on, which matters when a later
                    // rerun finds it disabled.
                    c.enabled = true;
                }
                else
                {
                    DimmerImmunity immunity = c.gameObject.GetComponent<DimmerImmunity>();

                    if (immunity == null || !immunity.IsImmuneToDimmer(this))
                    {
                        c.enabled = false;

                        m_dimmedCanvases.Add(c);
                    }
                }

            }
        }


        foreach (CanvasRenderer renderer in m_dimmedComponents)
        {
            if (renderer != null)
            {
                renderer.cull = true;
            }
        }
    }

	protected override void OnEnable()
	{
		base.OnEnable();
        Setup();
	    
	}

	protected override void OnDisable()
	{
		Cleanup();
		base.OnDisable();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }

    private void LateUpdate()
    {
        // If the compositor reports no dimmed canvas, or a disabled one, the whole dimming pass
        // runs again so that this Dimmer's canvas is shown and the others are hidden.
        if (m_didDim && CameraCompositor.Instance != null)
        {
            Canvas dimmedCanvas = CameraCompositor.Instance.GetCurrentlyDimmed();
            if (dimmedCanvas == null || !dimmedCanvas.enabled)
            {
                DimComponents();
            }
        }
    }
}
