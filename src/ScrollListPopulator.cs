/*
 * Builds and tears down one dev-menu page. PopulateList instantiates a row from a reference prefab
 * for each ScrollListItem and parents it under the content panel; DepopulateList destroys every
 * row and hides the canvas. DevOptionsMenu calls these as menus are pushed and popped.
 * PopulateList adds rows on top of any already present, so it relies on a depopulate having come
 * first.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


#pragma warning disable 0649 // variable declared but not used.
#pragma warning disable 0219 // variable declared but not used.
#pragma warning disable 0067 // event never used
#pragma warning disable 0168 // caught exception is never used
#pragma warning disable 0414 // private field assigned but not used.

public class ScrollListPopulator : FullInspector.BaseBehavior
{
	public string m_heading;
	public List<ScrollListItem> m_itemList;
	
	public Canvas m_canvas;
	public Text m_headingText;
	public Transform m_contentPanel;
	public GameObject m_referenceButton;
	public GameObject m_referenceSliderButton;
	
	private List<ScrollListButton> m_buttonList;

	protected override void Awake()
	{
		base.Awake();

		// Reference should already exist, but make sure it does if it doesn't for some reason...
		EnsureObjectInScene.TouchPrefab( m_referenceButton, this.gameObject.transform.root.gameObject.scene );
	}
	
	// Use this for initialization
	void Start()
	{
		m_buttonList = new List<ScrollListButton>();

		if( m_headingText && m_headingText.canvas )
			m_headingText.canvas.gameObject.SetActive( false );
	}
	
	// populate from all the items
	public void PopulateList()
	{
		// The canvas is hidden while rows are being added and shown once all of them exist.
		if( m_canvas )
			m_canvas.gameObject.SetActive( false );

		if( m_headingText != null )
			m_headingText.text = m_heading;
		
		foreach( ScrollListItem item in m_itemList )
		{
			AddButton( item );
		}
		
		if( m_canvas )
			m_canvas.gameObject.SetActive( true );
	}
	
	public void DepopulateList()
	{
		// Doesn't work as you think it would, backwards might be more efficient..?
		while( m_buttonList.Count > 0 )
		{
			// RemoveButton takes the row out of m_buttonList, so repeatedly removing index 0 ends
			// once the list is empty.
			RemoveButton( m_buttonList[ 0 ] );
		}

		if( m_canvas )
			m_canvas.gameObject.SetActive( false );
	}

	public ScrollListButton AddButton( ScrollListItem item )
	{
		GameObject newButton = null;
		
		// Action and Boolean rows share the plain prefab and Float and Int rows use the slider
		// prefab; a missing prefab returns null and adds nothing to m_buttonList.
		switch( item.m_type )
		{
			case ScrollListButton.ButtonType.Action:
			case ScrollListButton.ButtonType.Boolean:
			{
				if( m_referenceButton == null )
					return null;

				newButton = Instantiate( m_referenceButton );
				break;
			}
			
			case ScrollListButton.ButtonType.Float:
			case ScrollListButton.ButtonType.Int:
			{
				if( m_referenceSliderButton == null )
					return null;
				
				newButton = Instantiate( m_referenceSliderButton );
				break;
			}
		};
		
		newButton.SetActive( true );
		
		// hook up item.
		ScrollListButton listButton = newButton.GetComponent<ScrollListButton>();
		
		// parent things.
		newButton.transform.SetParent( m_contentPanel, false );
		
		// Passing false to SetParent above keeps the prefab's local layout under the content panel
		// instead of preserving its world position.
		listButton.InitFromItem( item );
		m_buttonList.Add( listButton );
		
		return listButton;
	}

	public void RemoveButton( ScrollListButton button )
	{
		m_buttonList.Remove( button );
		// Unity destroys the object at the end of the frame, so the row stays visible until then.
		Destroy( button.gameObject );
	}
}
