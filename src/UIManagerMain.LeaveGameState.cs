/*
 * Hides the screen of the state being left, chosen by m_state rather than by the state being
 * entered. Most cases disable the buttons under that screen's transform and hide the named
 * objects. Some cases also hide the XP bar parts or the lives bar, or reactivate the Settings
 * object. nextState matters only when leaving Suits.
 */
using UnityEngine;

public partial class UIManagerMain : UIManager { 
	private void LeaveGameState(GameState nextState) {
		// States without a case here pass through with nothing changed.
		switch (m_state) {
		case GameState.Intro:
			SetEnabledButtons(FindTransform("ScreenIntro"), false);
			SetVisibility("ScreenIntro", false);
			NGUITools.SetActive(FindTransform("Settings").gameObject, true);
			NGUITools.SetActive(m_speech1.gameObject, false);
			break;
		case GameState.Start:
			SetEnabledButtons(FindTransform("ScreenStart"), false);
			SetVisibility("ScreenStart, XPBar", false);
			m_expBarStatic.SetVisibleStartStuff(false);
			
			// Only a non-negative timer is reset to -1 and the lives bar hidden; a negative timer
			// leaves both as they are.
			if (m_dailyRewardTimer >= 0) {
				m_dailyRewardTimer = -1;
				SetVisibleLivesBar(false);
			}
			break;
		case GameState.Fall:
			// Leaving Fall, UpChallenges or FallEndless only reactivates the Settings object.
			NGUITools.SetActive(FindTransform("Settings").gameObject, true);
			break;
		case GameState.UpChallenges:
			NGUITools.SetActive(FindTransform("Settings").gameObject, true);
			break;
		case GameState.FallEndless:
			NGUITools.SetActive(FindTransform("Settings").gameObject, true);
			break;
		case GameState.Settings:
			SetEnabledButtons(FindTransform("SettingsDialog"), false);
			SetVisibility("SettingsDialog, ComicBooks", false);
			break;
		case GameState.EnterCodeDialog:
			SetVisibility("DialogEnterCode", false);
			SetEnabledButtons(FindTransform("DialogEnterCode"), false);
			break;
		case GameState.Map:
			SetEnabledButtons(FindTransform("ScreenMap"), false);
			// ButtonAlbum is hidden only when level 2 is unlocked; then the list reads "ScreenMap,
			// XPBar, ButtonAlbum", otherwise "ScreenMap, XPBar".
			string maps = "ScreenMap, XPBar" + (g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked() ? ", ButtonAlbum" : string.Empty);
			SetVisibility(maps, false);
			m_expBarStatic.SetVisibleMapStuff(false);
			SetVisibleLivesBar(false);
			break;
		case GameState.ChallengesList:
			SetEnabledButtons(FindTransform("ScreenChallengesList"), false);
			SetVisibility("ScreenChallengesList, XPBar", false);
			m_expBarStatic.SetVisibleChallengesStuff(false);
			break;
		case GameState.ChallengesMap:
			SetEnabledButtons(FindTransform("ScreenChallengesMap"), false);
			// Same album rule as for the map screen.
			string maps2 = "ScreenChallengesMap, XPBar" + (g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked() ? ", ButtonAlbum" : string.Empty);
			SetVisibility(maps2, false);
			SetVisibleLivesBar(false);
			m_challengeTextureCallbackEnable = false;
			m_expBarStatic.SetVisibleChallengesStuff(false);
			break;
		case GameState.EndlessMode:
			SetEnabledButtons(FindTransform("ScreenEndlessMode"), false);
			SetVisibility("ScreenEndlessMode, XPBar", false);
			m_expBarStatic.SetVisibleEndlessStuff(false);

			SetVisibleLivesBar(false);

			Transform endlessScreen = FindTransform("ScreenEndlessMode");
			break;
		case GameState.Achievements:
			SetEnabledButtons(FindTransform("ScreenAchievements"), false);
			SetVisibility("ScreenAchievements", false);
			break;
		case GameState.Suits:
			SetEnabledButtons(FindTransform("ScreenSuits"), false);
			SetVisibility("ScreenSuits, ScreenSuitsBars", false);
			// The suit list is flagged for centering unless the next state is Settings or
			// RankingsLevel; leaving Suits for Map sets it true, and leaving for Settings sets it
			// false.
			m_centerSuitList = (nextState != GameState.Settings && nextState != GameState.RankingsLevel);
			break;
		case GameState.RankingsLevel:
			SetEnabledButtons(FindTransform("ScreenRanking"), false);
			SetVisibility("ScreenRanking", false);
			break;
		case GameState.RankingTopFriends:
			SetEnabledButtons(FindTransform("ScreenTopFriends"), false);
			SetVisibility("ScreenTopFriends", false);
			break;
		}
	}
}
