// Stand-in for Unity's Social API: the default platform is local and nobody is signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string id, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}

	// The platform Unity uses when no other is active.
	class Local : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser => this;
		public bool authenticated => false;
		public string id => "0";
		/// <summary>
		/// Sign-in always fails here, while Unity's local platform accepts it and marks the user
		/// authenticated.
		/// </summary>
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
		public void ReportProgress(string id, double progress, Action<bool> callback) => callback?.Invoke(false);
		public void ShowAchievementsUI() => Debug.Log("Social: ShowAchievementsUI is not available on the local platform");
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform s_active;

		public static ISocialPlatform Active { get => s_active ??= new Local(); set => s_active = value; }

		public static ILocalUser localUser => Active.localUser;

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);

		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
	}
}
