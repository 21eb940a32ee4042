/*
 * Times a cutscene and then returns to scene 1 with the map as the start state. Start loads
 * m_totalTime into the static timer and logs a screen named after the cutscene, with spaces turned
 * into underscores. Update counts down and exits when the timer drops below zero or a touch ends
 * while skipping is enabled.
 */
using UnityEngine;

public class UIManagerCutscene : MonoBehaviour 
{
	public static float m_currTimer = -1f;

	[HideInInspector]
	static public bool m_enableSkipButton = false;
	public float m_totalTime;
	public string m_cutsceneName;

	// Use this for initialization
	void Start () 
	{
		m_currTimer = m_totalTime;
		if (GoogleAnalyticsV4.instance)
		{
			GoogleAnalyticsV4.instance.LogScreen("Cutscene_" + m_cutsceneName.Replace(' ', '_'));
		}
	}

	void OnDestroy()
	{
	}

	// Update is called once per frame
	void Update () 
	{
		// A negative timer means no countdown is running.
		if(m_currTimer >= 0) {
			m_currTimer -= Time.deltaTime;
			
			if(m_currTimer < 0) {
				UIManagerMain.m_colorOverlay = Color.white;
				ExitScene();
			}
		}
		
		if (m_enableSkipButton)
		{
			foreach (Touch myTouch in Input.touches)
			{
				if (myTouch.phase == TouchPhase.Ended)
				{
					ExitScene();
				}
			}
		}
	}

	void ExitScene() {
		if (m_enableSkipButton)
		{
			m_enableSkipButton = false;
		}

		m_currTimer = -1f;
		UIManagerMain.m_startState = GameState.Map;
		Application.LoadLevel(1);
	}
}
