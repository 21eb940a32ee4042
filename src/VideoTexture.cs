/*
 * Plays a looping image sequence on a UITexture by loading one encoded frame at a time from
 * Resources into a single 512x256 texture.
 */
using System;
using UnityEngine;

public class VideoTexture : MonoBehaviour
{
	private string    m_videoName = String.Empty;
	private float     m_videoFPS = 24.0f;
	private int       m_firstFrame;
	private int       m_lastFrame = 99;

	private float     m_startTime;
	private int       m_currFrame = -1;
	private Texture2D m_frameTemp;

	void Start()
	{
		if (m_frameTemp == null)
		{
			m_frameTemp = new Texture2D(512, 256, TextureFormat.RGBA32, false);
			GetComponent<UITexture>().mainTexture = m_frameTemp;
		}
	}
	
	public void PlayVideo(string name, float fps, int numFrames)
	{
		m_videoName = name;
		m_videoFPS  = fps;
		m_firstFrame = 0;
		m_lastFrame  = numFrames-1;
		
		m_startTime = Time.time;
		m_currFrame = -1;
	}
	
	void Update()
	{
		if (m_videoName != String.Empty)
		{
			float t = Time.time - m_startTime;
			int numFrames = m_lastFrame - m_firstFrame + 1;
			// The modulo makes playback loop. For example, at 24 fps with 100 frames, 5 seconds
			// gives 120 % 100, which is frame 20.
			int frame = ((int)Mathf.Floor(t * m_videoFPS)) % numFrames;
			
			if (frame != m_currFrame)
			{
				m_currFrame = frame;
				
				// Frame assets are named by the video name plus a five-digit zero-padded index, so
				// frame 7 becomes 00007.
				string thisFrameName = m_videoName + m_currFrame.ToString ("D5");
				TextAsset txt = Resources.Load (thisFrameName, typeof(TextAsset)) as TextAsset;
				m_frameTemp.LoadImage(txt.bytes);
				Resources.UnloadAsset(txt);
			}
		}
	}		
}
