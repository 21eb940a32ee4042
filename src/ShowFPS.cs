/*
 * Shows a frame-rate label in debug builds only. Update averages per-frame FPS over an interval
 * and refreshes the coloured text when the interval runs out. OnGUI draws the text on every GUI
 * pass, with an optional black outline.
 */
using UnityEngine;

internal class ShowFPS : MonoBehaviour 
{
    public float m_updateInterval = 0.5F;
	public int m_fontSize = 24;
 	public Vector2 m_position = new Vector2(10, 10);
 	public bool m_border = true;
 	
 	private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private string m_text;
    private GUIStyle m_style;
    private GUIStyle m_backgroundStyle;
    
    void Start()
    {
    	// Disabling stops Update and OnGUI, so outside debug builds the styles and text are never
    	// set.
    	if (Debug.isDebugBuild == false)
    	{
           	enabled = false;
    		return;
    	}
    	
        timeleft = m_updateInterval;  

        m_style = new GUIStyle();
        m_style.fontSize = m_fontSize;
        m_style.fontStyle = FontStyle.Bold;
        
        m_backgroundStyle = new GUIStyle();
        m_backgroundStyle.fontSize = m_fontSize;
        m_backgroundStyle.fontStyle = FontStyle.Bold;
        m_backgroundStyle.normal.textColor = Color.black;
    }
    
    float m_prevTime;
    bool m_firstRun = true;
    
    void Update()
    {
		if (m_firstRun)
		{
			m_firstRun = false;
			// Seeding the previous time on the first frame makes its delta zero, which the check
			// below skips.
			m_prevTime = Time.realtimeSinceStartup;
		}
		
		
		// Real time keeps the measurement correct when Time.timeScale is changed or zero.
		float curTime = Time.realtimeSinceStartup;
        float deltaTime = curTime - m_prevTime;
        m_prevTime = curTime;


		if (deltaTime > 0)
		{
            timeleft -= deltaTime;
            // accum sums instant rates, so the shown value is their mean: frames of 0.01 s and
            // 0.03 s give (100 + 33.3) / 2 ≈ 67, not 50.
            accum += 1.0F / deltaTime;
            ++frames;
        }

		// Interval ended - update GUI text and start new interval
       	if( timeleft <= 0.0 )
       	{
        	//       display no fractional digits (F0 format)
            float fps = accum/frames;
            
            m_text = string.Format("{0:F0} FPS", fps);
	
			if (m_style != null)
			{ 
     			// Below 10 is red, 10 to under 30 is yellow, and 30 or above is green.
     			if (fps < 10)
            		m_style.normal.textColor = Color.red;
		   		else
		   		{
		   			if (fps < 30)
		            	m_style.normal.textColor = Color.yellow;
		   			else
		            	m_style.normal.textColor = Color.green;
		   		}
			}
            
            timeleft = m_updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }

	
    public void OnGUI()
    {
    	if (m_border)
    	{
		    // Black copies shifted by one pixel form the outline, and the coloured label drawn
		    // last sits on top.
		    GUI.Label( new Rect(m_position.x - 1, m_position.y - 1, 100, 50), m_text, m_backgroundStyle);
		    GUI.Label( new Rect(m_position.x - 0, m_position.y - 1, 100, 50), m_text, m_backgroundStyle);
		    GUI.Label( new Rect(m_position.x + 1, m_position.y + 1, 100, 50), m_text, m_backgroundStyle);
		    GUI.Label( new Rect(m_position.x + 0, m_position.y + 1, 100, 50), m_text, m_backgroundStyle);
		}
		
	    GUI.Label( new Rect(m_position.x, m_position.y, 100, 50), m_text, m_style);
    }
}
