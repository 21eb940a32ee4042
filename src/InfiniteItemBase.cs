/*
 * Base component for items in an NGUI scrolling list. Every Update it works out whether the
 * widget's four corners fall inside the panel. When the item changes from visible to hidden, it
 * starts the list populator's ItemIsInvisible coroutine with the item's number. m_panel, m_widget
 * and m_listPopulator must be set before the first Update.
 */
using UnityEngine;

public class InfiniteItemBase : MonoBehaviour
{
	#region Variables

	public UIWidget m_widget;
	[HideInInspector] public UIPanel m_panel;
	[HideInInspector] public InfiniteListPopulator m_listPopulator;

	[HideInInspector] public int m_itemNumber;
	[HideInInspector] public int m_itemDataIndex;
	/// <summary>
	/// Starts as true, so an item that begins outside the panel reports itself hidden on its first
	/// Update.
	/// </summary>
	[HideInInspector] public bool m_isVisible = true;
	
	#endregion
	#region Methods
	public virtual void SetData(object data)
	{
	}
	
	public virtual void Start()
	{
		transform.localScale = new Vector3(1f,1f,1f);
	}
	
	public virtual void Update()
	{
		CheckVisibility();
	}
	
	public bool verifyVisibility()
	{ 
		return m_panel.IsVisible(
				NGUIMath.CalculateWidgetCorners(m_widget)[0], NGUIMath.CalculateWidgetCorners(m_widget)[1],
				NGUIMath.CalculateWidgetCorners(m_widget)[2], NGUIMath.CalculateWidgetCorners(m_widget)[3]);	
	}

	public virtual void OnDrag(Vector2 delta)
	{
	}
	
	public virtual void OnPress(bool isDown)
	{
	}

	void CheckVisibility()
	{
		bool isVisible = m_panel.IsVisible(
			NGUIMath.CalculateWidgetCorners(m_widget)[0], NGUIMath.CalculateWidgetCorners(m_widget)[1],
			NGUIMath.CalculateWidgetCorners(m_widget)[2], NGUIMath.CalculateWidgetCorners(m_widget)[3]);
		
		
		// Only a change of state counts. Becoming hidden notifies the populator; becoming visible
		// again only updates the flag.
		if(isVisible != m_isVisible)
		{
			m_isVisible = isVisible;
			
			if(!m_isVisible) 
			{
				StartCoroutine(m_listPopulator.ItemIsInvisible(m_itemNumber));
			}
		}
	}
	#endregion
}
