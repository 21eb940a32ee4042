/*
 * Animates one HUD key per fruit color. Each UpdateFruitHUD call compares the GridWorld count with
 * a smoothed copy: a rise pops the key to 1.4 scale, a fall shrinks it to 0.9, and otherwise it
 * eases back to 1. Update is empty, so nothing moves unless UpdateFruitHUD is called.
 */
using UnityEngine;

public class UIFruitHUD : MonoBehaviour
{
	public Transform[]		m_monkeyKeys;
	public UILabel[]		m_monkeyKeyLabels;
	public UITexture[]	m_monkeyKeyTextures;

	private float[]			m_labelsValue;
	private float[]			m_labelsScaleUpTimer;
	private float			m_alphaTimer = -1;

	private void Start()
	{
		m_labelsValue = new float[m_monkeyKeyLabels.Length];
		m_labelsScaleUpTimer = new float[m_monkeyKeyLabels.Length];

		m_alphaTimer = 2.0f;
	}

	private void Update()
	{

	}

	public void UpdateFruitHUD()
	{
		// Arrays are also created here in case this runs before Start.
		if(m_labelsValue == null){
			m_labelsValue = new float[m_monkeyKeyLabels.Length];
		}

		if(m_labelsScaleUpTimer == null){
			m_labelsScaleUpTimer = new float[m_monkeyKeyLabels.Length];
		}

		float dummy;
		for(int i=0 ; i<m_labelsValue.Length ; i++)
		{
			// Index i is cast to MatchColor, so the key arrays must follow the enum order.
			int value = GridWorld.FruitsCounter((MatchColor)i);

			// Alpha del botón:
			if(value < 1){
				// Keys with no fruit are dimmed; full alpha returns only on a rise.
				SetAlphaFruits(i, 0.2f, 0.5f);
			}

			// A rise starts a 0.25 s timer that holds the popped scale until it expires, even
			// after the smoothed value catches up.
			if(value > (int)m_labelsValue[i] || m_labelsScaleUpTimer[i] > 0){
				m_monkeyKeys[i].transform.localScale = new Vector3(1.4f, 1.4f, 1);
				SetAlphaFruits(i, 1.0f, 1.0f);
				if(value > (int)m_labelsValue[i]){
					m_labelsScaleUpTimer[i] = 0.25f;
				}
			}
			else if (value < (int)m_labelsValue[i]){
				m_monkeyKeys[i].transform.localScale = new Vector3(0.9f, 0.9f, 1);
			}
			else {
				m_monkeyKeys[i].transform.localScale = g_Misc.InterpolVector3(m_monkeyKeys[i].transform.localScale, new Vector3(1,1,1), 8.0f, Time.deltaTime, out dummy);
			}

			m_labelsScaleUpTimer[i] -= Time.deltaTime;
			m_labelsValue[i] = g_Misc.InterpolPoints(m_labelsValue[i], value, 8.0f, Time.deltaTime, 1);
		}
	}

	private void SetAlphaFruits(int index, float labelAlpha, float texAlpha)
	{
		Color c1 = m_monkeyKeyLabels[index].color;
		Color c2 = m_monkeyKeyTextures[index].color;
		
		c1.a = labelAlpha;
		c2.a = texAlpha;
		
		m_monkeyKeyLabels[index].color = c1;
		m_monkeyKeyTextures[index].color = c2;
	}
	
}
