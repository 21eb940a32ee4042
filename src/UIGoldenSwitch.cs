/*
 * Base for widgets that follow the golden flag of a UIGoldenSwitchSource found by
 * NGUITools.FindInParents. CheckSwitch runs on Awake, OnEnable and each Update, in the editor too.
 * It calls DoSwitch on the first check that finds a source and whenever the flag changes;
 * subclasses override DoSwitch.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGoldenSwitch : MonoBehaviour
{
	private UIGoldenSwitchSource m_source;
	private bool m_myGoldenSwitch;

	private bool m_firstRun = true;

	[ContextMenu("Golden Switch: ON")]
	public void callGoldenSwitchOn()
	{
		if(!m_source){
			FindSource();
		}

		if(m_source){
			m_source.m_goldenSwitch = true;
		}
	}

	[ContextMenu("Golden Switch: OFF")]
	public void callGoldenSwitchOff()
	{
		if(!m_source){
			FindSource();
		}
		
		if(m_source){
			m_source.m_goldenSwitch = false;
		}
	}

	private void FindSource()
	{
		m_source = NGUITools.FindInParents<UIGoldenSwitchSource>(this.gameObject);
	}

	private void CheckSwitch()
	{
		if(!m_source){
			FindSource();
		}
		
		if(m_source)
		{
			if(m_firstRun || m_source.m_goldenSwitch != m_myGoldenSwitch){
				m_firstRun = false;
				m_myGoldenSwitch = m_source.m_goldenSwitch;
				DoSwitch(m_myGoldenSwitch);
			}
		}
	}

	private void Awake()
	{
		CheckSwitch ();
	}

	private void OnEnable()
	{
		CheckSwitch ();
	}

	private void Update()
	{
		CheckSwitch ();
	}

	public virtual void DoSwitch(bool isGolden){}
}
