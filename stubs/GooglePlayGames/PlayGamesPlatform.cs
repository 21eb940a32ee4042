// Stands in for the Google Play Games plugin's PlayGamesPlatform: nobody is signed in unless AccountId is set (the host's --google option).
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		/// <summary>The account a sign-in succeeds with; null (the default) makes every sign-in fail.</summary>
		public static string AccountId;

		static PlayGamesPlatform s_instance;
		public static PlayGamesPlatform Instance { get { return s_instance ?? (s_instance = new PlayGamesPlatform()); } }

		readonly LocalUser m_localUser = new LocalUser();
		readonly SavedGameClient m_savedGame;

		PlayGamesPlatform() { m_savedGame = new SavedGameClient(() => m_localUser.id); }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { s_instance = new PlayGamesPlatform(); }

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return m_localUser; } }
		public ISavedGameClient SavedGame { get { return m_savedGame; } }

		public void SignOut() { m_localUser.id = null; }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("PlayGames ReportProgress " + achievementID + " " + progress);
			if (callback != null)
				callback(m_localUser.authenticated);
		}

		public void ShowAchievementsUI() { Debug.Log("PlayGames ShowAchievementsUI"); }

		class LocalUser : ILocalUser
		{
			public string id { get; set; }
			public bool authenticated { get { return id != null; } }

			public void Authenticate(Action<bool> callback)
			{
				id = AccountId;
				if (callback != null)
					callback(authenticated);
			}
		}
	}
}
