using UnityEngine;

/// <summary>
/// Layout corrections for screens taller than the 16:9 portrait (720x1280 UI units) the menus are
/// laid out for. On a 16:9 or wider screen every multiplier is 1 and every offset 0.
/// </summary>
public static class UIAppleFixer
{
	private const float m_layoutWidth = 720f;
	private const float m_layoutHeight = 1280f;

	// Screen height over width (portrait).
	static float GetAspect()
	{
		return (Screen.width > 0) ? (float)Screen.height / Screen.width : m_layoutHeight / m_layoutWidth;
	}

	// UI units of height a taller screen adds to the layout.
	static float GetExtraHeight()
	{
		return Mathf.Max(0f, m_layoutWidth * GetAspect() - m_layoutHeight);
	}

	// Widens the vertical field of view so a taller screen keeps the 16:9 horizontal view.
	public static float GetCameraAnimMultiplierFOV()
	{
		return Mathf.Max(1f, GetAspect() / (m_layoutHeight / m_layoutWidth));
	}

	public static float GetCameraInGameMultiplierFOV()
	{
		return GetCameraAnimMultiplierFOV();
	}

	// Scroll lists: [0] is added to the clip centre y, [1] to the clip height.
	static float[] GetListOffset()
	{
		float extra = GetExtraHeight();
		return new float[] { -extra * 0.5f, extra };
	}

	public static float[] GetAchievementsOffset() { return GetListOffset(); }
	public static float[] GetChallengesListOffset() { return GetListOffset(); }
	public static float[] GetAlbumSwapScaleOffset() { return GetListOffset(); }

	// The y position of the album notifications list.
	public static float GetAlbumNotificationsOffset() { return -GetExtraHeight() * 0.5f; }

	public static float GetEndlessModeBGOffset() { return GetExtraHeight() * 0.5f; }
	public static float GetEndlessModeScrollOffset() { return -GetExtraHeight() * 0.5f; }
}
