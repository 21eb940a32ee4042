/*
 * One animation of a level object, holding its kind, speed and amount. GetCopy for an inverted
 * level negates the speed, so 2.0 becomes -2.0.
 */
using System;

public class LevelObjAnim
{
	public LevelObjAnim.Type m_type;
	public float m_speed = 1.0f;
	public float m_amount = 1.0f;
	
	public LevelObjAnim (Type type, float speed, float amount)
	{
		m_type = type;
		m_speed = speed;
		m_amount = amount;
	}
	
	public LevelObjAnim GetCopy(bool isInverted = false)
	{
		if (isInverted == false)
		{
			return new LevelObjAnim(m_type, m_speed, m_amount);
		}
		else
		{
			return new LevelObjAnim(m_type, m_speed * -1.0f, m_amount);
		}
	}
	
	public enum Type
	{
		None = 0,
		SlideH,
		SlideV,
		Scale,
		Rotate,
	};
}
