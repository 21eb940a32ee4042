// Stand-ins for small UnityEngine parts: Screen, SleepTimeout, SystemInfo, QualitySettings, JsonUtility, attributes, enums.
using System;
using System.Text.Json;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Fixed values here; Unity reports the real screen or window size.
		/// </summary>
		public static int width => 720;
		public static int height => 1280;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel => "Host";
	}

	public static class QualitySettings
	{
		internal static int s_level;
		public static int GetQualityLevel() => s_level;
		/// <summary>
		/// applyExpensiveChanges is ignored and the index is only stored; Unity also applies that
		/// level's settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_level = index;
	}

	public static class JsonUtility
	{
		/// <summary>
		/// System.Text.Json with IncludeFields writes public fields and public properties; Unity's
		/// JsonUtility writes public and [SerializeField] fields but no properties.
		/// </summary>
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_options);
		public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), s_options);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type requiredComponent) { } }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum Space { World, Self }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
}

// The game imports these namespaces without using them.
namespace UnityEngine.Events { public class UnityEvent { } }
namespace UnityEngine.EventSystems { public class EventSystem : UnityEngine.MonoBehaviour { } }
