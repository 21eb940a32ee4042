/*
 * Gathers static helpers used across the game. Most share one smoothing rule: each call moves cur
 * toward tgt by the fraction min(dt, 1/30)·speed of the remaining gap. The float, double and
 * Vector3 forms also snap to tgt within a threshold. The ...WithTime variants read Time.deltaTime
 * or Time.fixedDeltaTime themselves. The rest pull bracketed parameters out of a string, format
 * integers with the saved language's separator, count seconds from a fixed epoch, search a
 * Transform hierarchy by name, and keep a random device id in PlayerPrefs.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public static class g_Misc
{
	/// <summary>
	/// Capping dt at 1/30 keeps a long frame from taking a larger step. Example: cur 0, tgt 100,
	/// speed 6, dt 0.1 is capped to 1/30, giving 0 + 100·(1/30)·6 = 20. A speed above 30 makes the
	/// fraction exceed 1, so the step passes the target.
	/// </summary>
	public static float InterpolPoints(float cur, float tgt, float speed, float dt, float minPoints)
	{
		cur += (tgt-cur)*Mathf.Min(dt, 1.0f/30.0f)*speed;
		if (Mathf.Abs(tgt-cur) < minPoints) cur = tgt;
		return cur;
	}
	
	/// <summary>
	/// Same rule with double values, so large totals keep their precision. The remaining gap is
	/// compared against minPoints widened to double.
	/// </summary>
	public static double InterpolPoints(double cur, double tgt, float speed, float dt, float minPoints)
	{
		cur += (tgt-cur)*Mathf.Min(dt, 1.0f/30.0f)*speed;
		if (Math.Abs(tgt-cur) < (double)minPoints) cur = tgt;
		return cur;
	}
	
	/// <summary>
	/// Extension method, so it can be called as value.InterpolReal(tgt, speed, dt, minValue).
	/// </summary>
	public static float InterpolReal(this float cur, float tgt, float speed, float dt, float minValue)
	{
		cur += (tgt-cur)*Mathf.Min(dt, 1.0f/30.0f)*speed;
		if (Mathf.Abs(tgt-cur) < minValue) cur = tgt;
		return cur;
	}
	
	public static float InterpolReal(this float cur, float tgt, float speed, float dt)
	{
		return InterpolReal(cur, tgt, speed, dt, 0.01f);
	}
	
	
	/// <summary>
	/// Uses the per-frame Time.deltaTime, while the fixed variant below uses the physics step
	/// Time.fixedDeltaTime. Both snap within 0.01.
	/// </summary>
	public static float InterpolRealWithTime(float cur, float tgt, float speed)
	{
		return InterpolReal(cur, tgt, speed, Time.deltaTime, 0.01f);
	}
	public static float InterpolRealWithFixedTime(float cur, float tgt, float speed)
	{
		return InterpolReal(cur, tgt, speed, Time.fixedDeltaTime, 0.01f);
	}
	
	/// <summary>
	/// dist is measured after the step but before the snap, so on the frame that snaps it reports
	/// the small leftover gap rather than 0.
	/// </summary>
	public static Vector3 InterpolVector3(Vector3 cur, Vector3 tgt, float speed, float dt, out float dist)
	{
		cur += (tgt-cur)*Mathf.Min(dt, 1.0f/30.0f)*speed;
		dist = Vector3.Distance(tgt, cur);
		if (dist < 0.01f) cur = tgt;
		return cur;
	}
	public static Vector3 InterpolVector3(Vector3 cur, Vector3 tgt, float speed, float dt, float minDist)
	{
		cur += (tgt-cur)*Mathf.Min(dt, 1.0f/30.0f)*speed;
		float dist = Vector3.Distance(tgt, cur);
		if (dist < minDist) cur = tgt;
		return cur;
	}
	
	// 30hz
	public static Vector3 InterpolVector3WithTime(Vector3 cur, Vector3 tgt, float speed, out float dist)
	{
		cur += (tgt-cur)*Mathf.Min(Time.deltaTime, 1.0f/30.0f)*speed;
		dist = Vector3.Distance(tgt, cur);
		if (dist < 0.01f) cur = tgt;
		return cur;
	}
	
	/// <summary>
	/// The clamp keeps the Lerp fraction within 0 to 1, so for any speed the rotation stays between
	/// cur and tgt.
	/// </summary>
	public static Quaternion InterpolQuaternionWithTime(Quaternion cur, Quaternion tgt, float speed)
	{
		return Quaternion.Lerp(cur, tgt, Mathf.Clamp(Mathf.Min(Time.deltaTime, 1.0f/30.0f)*speed, 0.0f,1.0f));
	}
	
	
	public static Vector3 InterpolVector3WithFixedTime(Vector3 cur, Vector3 tgt, float speed, out float dist)
	{
		cur += (tgt-cur)*Mathf.Min(Time.fixedDeltaTime, 1.0f/30.0f)*speed;
		dist = Vector3.Distance(tgt, cur);
		if (dist < 0.01f) cur = tgt;
		return cur;
	}
	
	// for colors based from unity 'tint with r,g,b,a'
	public static Color InterpolColorWithTime(Color cur, Color tgt, float speed)
	{
		// Unlike the float and vector forms, there is no snap threshold, so the colour keeps
		// creeping toward tgt.
		cur += (tgt-cur)*Mathf.Min(Time.deltaTime, 1.0f/30.0f)*speed;
		return cur;
	}
	
	/// <summary>
	/// Extracts the parameters between open and close and removes them from the input
	/// </summary>
	public static bool ParseParams(ref string input, string open, string close, char separator, ref string[] outParams)
	{
		// Example: input "Go [a,b] now" with "[" and "]" and ',' yields outParams {"a","b"} and
		// input "Go  now". Only the first pair is removed. The parameters start one character
		// after open, so open and close are treated as single characters.
		int st = input.IndexOf(open);
		if(st >= 0)
		{
			int end = input.IndexOf(close, st+1);
			if(end >= 0)
			{
				outParams = input.Substring(st+1, end-st-1).Split(separator);
				
				if(end < input.Length-1)
				{
					input = input.Substring(0, st) + input.Substring(end+1);
				}
				else
				{
					input = input.Substring(0, st);
				}
				
				return true;
			}
			// An open marker with no close after it returns false and leaves input and outParams
			// untouched.
			return false;
		}
		return false;
	}
	
	//int to string, with thousands separator chosen by language.
	public static string PointsToString(int p, bool addPts=false)
	{
		// Example: 1234567 becomes "1,234,567", and for Spanish (index 1) the commas become '.' to
		// give "1.234.567".
		string pts = p.ToString("#,##0");
		
		if( g_Globals.m_languageNumberSep[g_SaveData.m_game.GetLanguageIndex()] != ',' ){
			pts = pts.Replace(',', g_Globals.m_languageNumberSep[g_SaveData.m_game.GetLanguageIndex()]);
		}
		
		if(addPts)
		{
			// The localized "GamePoints" text is used as a format string, with the number in place
			// of {0}.
			pts = string.Format(Localization.Localize("GamePoints"), pts);
		}
		
		return pts;
	}
	
	public static int GetTimestampNow()
	{
		// Passes local time, so stamps follow the device clock and time zone.
		return GetTimestamp(System.DateTime.Now);
	}
	
	// seconds since 1/2015, previous to 1/2015 will always be 0
	public static int GetTimestamp(System.DateTime date)
	{
		System.DateTime dratalorTime = new System.DateTime(2015, 1, 1, 00, 00, 00, 0);
		// The clamp maps any earlier date to 0 instead of a negative count.
		return Mathf.Max((int)(date-dratalorTime).TotalSeconds, 0);
	}

	public static Transform FindTransform(string name, Transform curr)
	{
		if (curr.gameObject.name == name) {
			return curr;
		}

		// The list includes inactive objects and curr itself, which is why the loops skip curr.
		// The first loop returns the first match in the order the list holds.
		var currHierarchy = curr.GetComponentsInChildren<Transform>(true);
		foreach (var t in currHierarchy) {
			if (t!=curr && t.gameObject.name==name) {
				return t;
			}
		}

		foreach (var t in currHierarchy) {
			if (t!=curr) {
				var r = FindTransform(name, t);
				if (r!=null) {
					return r;
				}
			}
		}

		return null;
	}

	public static string MyGetDeviceUniqueIdentifier()
	{
		string result = string.Empty;
		// The id is stored under "mdid", so every later call returns the same value until
		// PlayerPrefs are cleared.
		if (PlayerPrefs.HasKey("mdid")) {
			result = PlayerPrefs.GetString("mdid", result);
		}
		else {
			string chars = "0123456789abcdef";
			for (int i = 0 ; i < 32 ; i++) {
				// The integer Random.Range excludes its upper bound, giving indexes 0 to 15 and a
				// 32-character lowercase hex string.
				result += chars[Random.Range(0, chars.Length)];
			}
			PlayerPrefs.SetString("mdid", result);
			PlayerPrefs.Save();
		}
			
		Console.Log("mUId: "+result);

		return result;
	}

	public static void HapticFeedback(HapticFeedbackType type)
	{
		if (g_SaveData.m_game.UseHapticFeedback()) {
			switch (type) {
			case HapticFeedbackType.Tiny:
				break;
			case HapticFeedbackType.Light:
				break;
			case HapticFeedbackType.Medium:
				break;
			case HapticFeedbackType.Strong:
				break;
			case HapticFeedbackType.Success:
				break;
			case HapticFeedbackType.Warning:
				break;
			case HapticFeedbackType.Failure:
				break;
			}
		}
	}
}
