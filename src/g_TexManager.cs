using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static cache of a fixed number of same-sized textures, filled from bundled resources, the
/// persistent data folder or the web. Start must be called before Update or any load, since the
/// cache slots and the coroutine host are only set there.
/// </summary>
internal static class g_TexManager
{
	/// <summary>
	/// All slots are allocated up front and reused, so memory stays fixed at this many textures.
	/// </summary>
	public const int m_maxTextureCache = 12;        // How many texture we keep in memory. 
	public const int m_maxSimultaneousRequests = 3; // Concurrent download of textures from internet.
	
	public const int m_cachedTexWidth  = 128; // Dimensions of all cached textures.
	public const int m_cachedTexHeight = 128;
	
	/// <summary>
	/// Every slot holds a texture from Start on, so lookups never meet a null slot after Start.
	/// </summary>
	private static CachedTex[] m_cachedTex2D = new CachedTex[m_maxTextureCache];

	private static List<string> m_requestsQueue   = new List<string>();
	private static List<string> m_requestsRunning = new List<string>();
	/// <summary>
	/// URLs that failed to download are kept here so RequestTexture does not queue them again until
	/// the reset timer runs out.
	/// </summary>
	private static List<string> m_requestsError   = new List<string>();
	/// <summary>
	/// One shared timer for the whole error list: each new failure restarts it at 60 seconds, and
	/// when it expires every entry is cleared at once.
	/// </summary>
	private static float        m_requestsErrorResetTimer = 0.0f;

	public static MonoBehaviour m_monoBehaviour = null;
	
	
	public static void Start(MonoBehaviour mb)
	{
		// Coroutines cannot be started on this static class, so the given MonoBehaviour is used for StartCoroutine.
		m_monoBehaviour = mb;
		
		// Create empty texture cache.
		for (int i = 0; i < m_cachedTex2D.Length; i++)
			m_cachedTex2D[i] = new CachedTex(new Texture2D(m_cachedTexWidth, m_cachedTexHeight, TextureFormat.DXT1, false));
	}

	/// <summary>
	/// Must be called every frame. It starts queued downloads and counts down the error reset
	/// timer.
	/// </summary>
	public static void Update()
	{
		// Fetch new URL requests (up to a certain number).
		while (m_requestsRunning.Count < m_maxSimultaneousRequests)
		{
			if (m_requestsQueue.Count == 0) 
				break;

			string url = m_requestsQueue[0];
			m_requestsQueue.RemoveAt(0);
			
			// A URL may have been queued again while an earlier request for it was still running.
			// Skipping it here keeps one coroutine per URL.
			if (!m_requestsRunning.Contains(url))
			{
				m_requestsRunning.Add(url);
				// DoRequest removes the URL from the running list when it finishes, which frees a
				// slot for the next frame.
				m_monoBehaviour.StartCoroutine(DoRequest(url));
			}
		}
		
		if (m_requestsErrorResetTimer > 0.0f)
		{
			m_requestsErrorResetTimer -= Time.deltaTime;
			if (m_requestsErrorResetTimer <= 0.0f)
				m_requestsError.Clear();
		}
	}
	
	
	/* --------------------------------------------------------------------------------
	 * Load a default texture that comes with the game. Update the timestamp of that asset in the cache. Call this method before the remote/live versions is fetched. This method always returns immediately.
	 * ---------------------------------------------------------------------------- */
	public static Texture2D LoadDefaultTexture(string url)
	{
		// Test if it is already cached. If yes, update timestamp.
		for (int i = 0; i < m_cachedTex2D.Length; i++)
			if (m_cachedTex2D[i].m_url == url)
			{
				// Refreshing the timestamp marks the slot as recently used so GetTexCacheIndex
				// evicts it last.
				m_cachedTex2D[i].m_timestamp = Time.time;
				return m_cachedTex2D[i].m_tex2D;
			}
		
		// Find out resource name from url.
		string localImageFilename = URLToLocalImageFilename(url);

		// Remove extension
		int lastDot = localImageFilename.LastIndexOf(".");
		if (lastDot >= 0)
			localImageFilename = localImageFilename.Substring(0, lastDot);
		
		// Bundled pictures are stored as TextAssets (raw image bytes), so the lookup uses the file
		// name without its extension.
		TextAsset textFile = (TextAsset)Resources.Load(localImageFilename, typeof(TextAsset));

		if (textFile != null)
		{
			Console.Log("*** DEFAULT LOADED: " + url);
			
			// This may overwrite the least recently used slot. Any UI still holding that Texture2D
			// will then show the new picture.
			int freeCacheIndex = GetTexCacheIndex();
			
			// If LoadImage fails, the slot keeps its old URL and timestamp, although its pixels
			// may already be changed.
			if (m_cachedTex2D[freeCacheIndex].m_tex2D.LoadImage(textFile.bytes))
			{
				m_cachedTex2D[freeCacheIndex].m_timestamp = Time.time;
				m_cachedTex2D[freeCacheIndex].m_url = url;
				
				Console.Log("*** DEFAULT CONVERTED: " + url);
				
				// Removing the URL lets a later RequestTexture fetch the live version of the
				// picture.
				m_requestsRunning.Remove(url);
				return m_cachedTex2D[freeCacheIndex].m_tex2D;
			}
			else
				Console.Log("*** DEFAULT ERROR: LoadImage failed.");
		}

		m_requestsRunning.Remove(url);
		return null;
	}

	
	/* --------------------------------------------------------------------------------
	 * Called by UITextureManipulator scripts to fetch textures. This method always returns immediately. Either the picture is returned or the fetching is scheduled for later. While the default textures are mainly used for pictures that are part of the game, this method is mainly for pictures on the Internet.
	 * ---------------------------------------------------------------------------- */
	public static Texture2D RequestTexture(string url)
	{
		// Empty URLs are ignored. A null URL falls through, and the lookup then matches any slot
		// whose URL is still null.
		if (url == String.Empty)
			return null;
		
		// Test if it is already cached. If yes, update timestamp.
		for (int i = 0; i < m_cachedTex2D.Length; i++)
		{
			if (m_cachedTex2D[i].m_url == url)
			{
				m_cachedTex2D[i].m_timestamp = Time.time;
				return m_cachedTex2D[i].m_tex2D;
			}
		}
		
		// Schedule a loading request if not yet scheduled.
		if (!m_requestsQueue.Contains(url) && !m_requestsRunning.Contains(url) && !m_requestsError.Contains(url))
		{
			Console.Log("*** START REQUEST: " + url);
			m_requestsQueue.Add(url);
		}
		
		return null;
	}
	
	
	/* --------------------------------------------------------------------------------
	 * Removes a queued request that has not been started yet. Call if the picture is no longer needed.
	 * ---------------------------------------------------------------------------- */
	public static void ForgetTexture(string url)
	{
		// Only queued requests are removed. A download already running still completes and fills a
		// cache slot.
		if (url == String.Empty)
			return;
		
		// Remove loading request if scheduled.
		if (m_requestsQueue.Contains(url))
		{
			Console.Log("*** REMOVE REQUEST: " + url);
			m_requestsQueue.Remove(url);
		}
	}
	
	/* --------------------------------------------------------------------------------
	 * Return free texture or the one with the smallest timestamp.
	 * ---------------------------------------------------------------------------- */
	static int GetTexCacheIndex()
	{
		int minCacheIndex = 0;
		float minTimestamp = 0.0f;
		
		for (int i = 0; i < m_cachedTex2D.Length; i++)
		{
			// Index 0 seeds the minimum, so the result is always a valid index even when every
			// timestamp is equal.
			if (i == 0 || m_cachedTex2D[i].m_timestamp < minTimestamp)
			{
				minTimestamp = m_cachedTex2D[i].m_timestamp;
				minCacheIndex = i;
			}
		}
		
		return minCacheIndex;
	}
	
	
	/* --------------------------------------------------------------------------------
	 * Coroutine that loads a texture into the cache, trying the bundled resources first, then the local file cache and finally the internet. Downloaded pictures are saved to the local file cache.
	 * ---------------------------------------------------------------------------- */
	public static IEnumerator DoRequest(string url)
	{
		Console.Log("*** PERFORM REQUEST: " + url);
		
		// All textures we cache from internet are saved in the internal persistend storage folder of the game.
		string localImageFilename = Application.persistentDataPath + "/" + URLToLocalImageFilename(url);

		// We first test the resources that come with the game.
		bool loaded = false;
		{
			// Find out resource name from url.
			string localImageResourceFilename = URLToLocalImageFilename(url);
			
			// Remove extension
			int lastDot = localImageResourceFilename.LastIndexOf(".");
			if (lastDot >= 0)
				localImageResourceFilename = localImageResourceFilename.Substring(0, lastDot);
		
			TextAsset textFile = (TextAsset)Resources.Load(localImageResourceFilename, typeof(TextAsset));

			if (textFile != null)
			{
				Console.Log("*** DEFAULT FOUND: " + url);
				
				int freeCacheIndex = GetTexCacheIndex();
				
				if (m_cachedTex2D[freeCacheIndex].m_tex2D.LoadImage(textFile.bytes))
				{
					m_cachedTex2D[freeCacheIndex].m_timestamp = Time.time;
					m_cachedTex2D[freeCacheIndex].m_url = url;
				
					Console.Log("*** DEFAULT CONVERTED: " + url);
					loaded = true;
				}
				else
					Console.Log("*** DEFAULT ERROR: LoadImage failed.");
			}
		}

		// Next test the local user folder (found under Application.persistentDataPath) before downloading.
		if (!loaded && System.IO.File.Exists(localImageFilename))
		{
			byte[] textureData = System.IO.File.ReadAllBytes(localImageFilename);
			// ReadAllBytes throws rather than returning null, so a read error stops the coroutine
			// before the URL is removed from the running list.
			if (textureData != null)
			{
				Console.Log("*** LOCAL CACHED: " + url);
				
				int freeCacheIndex = GetTexCacheIndex();
				
				if (m_cachedTex2D[freeCacheIndex].m_tex2D.LoadImage(textureData))
				{
					m_cachedTex2D[freeCacheIndex].m_timestamp = Time.time;
					m_cachedTex2D[freeCacheIndex].m_url = url;
				
					Console.Log("*** LOCAL CONVERTED: " + url);
					loaded = true;
				}
				else
					Console.Log("*** LOCAL ERROR: LoadImage failed.");
			}
		}
		
		// If we could not find the file locally, try download from internet.
		if (!loaded && !m_requestsError.Contains(url))
		{
			var imageRequest = new WWW(url);
			yield return imageRequest;
			
			if (String.IsNullOrEmpty(imageRequest.error) && imageRequest.bytes.Length > 0)
			{
				Console.Log("*** REMOTE ARRIVED: " + url);
				
				// Write PNG
				try
				{
					System.IO.File.WriteAllBytes(localImageFilename, imageRequest.bytes);
					Console.Log("*** REMOTE SAVED: " + localImageFilename);
				}
				catch (Exception e)
				{
					Console.LogError("*** REMOTE SAVE ERROR: " + e.Message);
				}
				
				// The slot is chosen after the yield, because other requests may have filled slots
				// during the download.
				int freeCacheIndex = GetTexCacheIndex();
				
				// Read PNG
				if (m_cachedTex2D[freeCacheIndex].m_tex2D.LoadImage(imageRequest.bytes))
				{
					m_cachedTex2D[freeCacheIndex].m_timestamp = Time.time;
					m_cachedTex2D[freeCacheIndex].m_url = url;
				
					Console.Log("*** REMOTE CONVERTED: " + url);
				}
				else
				{
					Console.Log("*** REMOTE ERROR: LoadImage failed.");
				
					// Decode failures count as errors too, so a bad image is not downloaded again
					// for 60 seconds.
					m_requestsError.Add(url);
					m_requestsErrorResetTimer = 60.0f;
				}
			}
			else
			{
				Console.LogError("*** REMOTE ERROR: " + imageRequest.error);

				m_requestsError.Add(url);
				m_requestsErrorResetTimer = 60.0f;
			}
		}

		// Remove the request from the running list (when it was taken from the queue it was added to the running list). The number of allowed concurrent requests will then automatically be updated by Update().
		m_requestsRunning.Remove(url);
	}
	
	/* --------------------------------------------------------------------------------
	 * Convert a URL to something that can be written locally. Must never change once it is published. Or we need some assets update mechanism.
	 * ---------------------------------------------------------------------------- */
	public static string URLToLocalImageFilename(string url)
	{
		// IMPORTANT: Do NOT use GetHashCode() here, because the value is different for each execution of the app/exe!! Instead do URL name extraction.
		return "IMG_" + url.Replace("/", "_").Replace("\\", "_").Replace("+", "_").Replace("?", "_").Replace(":", "_").Replace("/", "_").Replace("&", "_").Replace(" ", "_");
	}
}
