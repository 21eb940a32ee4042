/*
 * Setting m_repositionNow makes every child UIGrid reposition two Update calls after the one that
 * consumes the flag.
 */
using UnityEngine;

public class UpdateTables : MonoBehaviour
{
	public bool m_repositionNow;
	private int m_repositionCounter = -1;
	
	void Update()
	{
		if (m_repositionCounter > 0)
		{
			m_repositionCounter--;
			if (m_repositionCounter == 0)
				foreach (UIGrid grid in GetComponentsInChildren<UIGrid>())
					grid.repositionNow = true;
		}
		
		if (m_repositionNow)
		{
			m_repositionNow = false;
			m_repositionCounter = 2;
		}
	}
}
