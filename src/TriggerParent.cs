/*
 * Forwards physics trigger and collision callbacks from this collider to an ancestor through
 * SendMessage. The method name is the event name plus an underscore and m_methodSuffix. Each event
 * type has its own flag, so by default only trigger enter and exit are forwarded.
 */
using UnityEngine;

public class TriggerParent : MonoBehaviour
{
	public string m_methodSuffix;
	public int    m_parentingCount = 1;
	
	public bool   m_triggerOnEnter = true;
	public bool   m_triggerOnStay = false;
	public bool   m_triggerOnExit = true;
	
	public bool   m_collisionOnEnter = false;
	public bool   m_collisionOnExit = false;
	
	private void OnTriggerEnter(Collider other) 
	{
		if (m_triggerOnEnter)
		{
			Transform t = transform;
			// Climbs up to m_parentingCount levels and stops early at the root. With a count of 0
			// or less, the message goes to this object's own transform.
			for (int i = 0; i < m_parentingCount; i++)
			{
				if (t && t.parent)
					t = t.parent;
				else
					break;
			}
			t.SendMessage("OnTriggerEnter_" + m_methodSuffix, other);
		}
	}

	private void OnTriggerExit(Collider other) 
	{
		if (m_triggerOnExit)
		{
			Transform t = transform;
			for (int i = 0; i < m_parentingCount; i++)
			{
				if (t && t.parent)
					t = t.parent;
				else
					break;
			}
			t.SendMessage("OnTriggerExit_" + m_methodSuffix, other);
		}
	}

	private void OnTriggerStay(Collider other) 
	{
		if (m_triggerOnStay)
		{
			Transform t = transform;
			for (int i = 0; i < m_parentingCount; i++)
			{
				if (t && t.parent)
					t = t.parent;
				else
					break;
			}
			t.SendMessage("OnTriggerStay_" + m_methodSuffix, other);
		}
	}

	private void OnCollisionEnter(Collision collision) 
	{
		if (m_collisionOnEnter)
		{
			Transform t = transform;
			for (int i = 0; i < m_parentingCount; i++)
			{
				if (t && t.parent)
					t = t.parent;
				else
					break;
			}
			// Collision events forward only the other collider, so every forwarded message carries
			// a Collider argument.
			t.SendMessage("OnCollisionEnter_" + m_methodSuffix, collision.collider);
		}
	}	
	
	private void OnCollisionExit(Collision collision) 
	{
		if (m_collisionOnExit)
		{
			Transform t = transform;
			for (int i = 0; i < m_parentingCount; i++)
			{
				if (t && t.parent)
					t = t.parent;
				else
					break;
			}
			t.SendMessage("OnCollisionExit_" + m_methodSuffix, collision.collider);
		}
	}	
}
