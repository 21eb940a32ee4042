/*
 * Holds game-wide constants and static tables: build and store identifiers, encoded server
 * addresses, scene indexes, prices, life, level and sticker limits, and product-name arrays.
 * Several arrays are parallel and are read together by index, such as m_tokenIAP with
 * m_tokenAmount, or m_availableLanguages with the two separator tables. A full store ID is formed
 * by GetProductId, which appends a short product name to the bundle id and the current billing
 * suffix. m_allIAP instead spells out full IDs for every suffix. The static methods convert
 * between Gadget values, older one-letter suit codes and enum names.
 */
using System;
using UnityEngine;

public static class g_Globals
{
	// Game Info and Versions
	public const string m_gamePlatform          = "Android";
	public const string m_gameVersion           = "4.0";
	public const string m_gameLocation          = "Global";	// market the build is published for, sent as PB
	public const string m_facebookPageId        = "FACEBOOK_PAGE_ID";

	public static string m_facebookAppInviteURL = "https://fb.me/FACEBOOK_APP_LINK_ID";//Non-Korea
	public static string m_facebookAppInviteImg = "http://www.game-site.example/fb/app_invite.png";
	
	// comics
	public const string g_comicsURL = "http://www.game-site.example/comics?L={0}";
	
	// publisher id, this game identification in store
	public const string m_pubId = "RG";
	public const string m_gameName = "Starlit Adventures";
	public const string m_gameBundleId = "com.dratalor.starlit";
	public const string m_gameAppleId = "APPLE_APP_ID";

	// billing info
	public const string m_unibillFilename = "unibillInventory_Dratalor";
	public const string m_billingVersionSuffix = "v3";		// IMPORTANT KEEP UPDATED
	/// <summary>
	/// Every store product ID is built from this prefix, so bumping the suffix changes all IDs
	/// returned by GetProductId, e.g. "com.dratalor.starlit.v3.tokens1".
	/// </summary>
	public const string m_billingBaseURL = m_gameBundleId+"."+m_billingVersionSuffix;

	// Analytics and Reporting info
	public static string m_googleAnalyticsAndroidTrackingCode = "GA_TRACKING_ID";
	public static string m_googleAnalyticsiOSTrackingCode = "GA_TRACKING_ID";
	public static string m_googleAnalyticsOtherTrackingCode = "GA_TRACKING_ID";
	public static string m_flurryiOSApiKey = "FLURRY_IOS_API_KEY";
	public static string m_flurryAndroidApiKey = "FLURRY_ANDROID_API_KEY";
	
	// online localization
	public static char[] m_languageNumberSep = new char[] { ',', '.', '.', '.', '.', '.', '.', '.', '.', '.', '.' };
	/// <summary>
	/// Index i of this table and of m_languageNumberSep belongs to m_availableLanguages[i]. Index 0
	/// (English) uses ',' for thousands and '.' for decimals, and all ten other languages swap the
	/// two.
	/// </summary>
	public static char[] m_languageDecimalSep = new char[] { '.', ',', ',', ',', ',', ',', ',', ',', ',', ',', ',' };
	/// <summary>
	/// Eleven entries, the same count as both separator tables. PointsToString indexes the
	/// separator table with the saved language index, so any language added here needs a matching
	/// entry in both tables.
	/// </summary>
	public static string[] m_availableLanguages = new string[] { "English", "Spanish", "Portuguese", "French", "German", "Italian", "Dutch", "Polish", "Russian", "Swedish", "Turkish" };

	// Encoded urls
	public static string m_masterServerURL = "8D009jiPBlAHQ1Z4yK+YbUmSzq6FNY6ERxflTyN6qhPneHP23Slal5SFj3D4792a";
	public static string m_defaultBaseURL = "sx4eoNMF99ZE7ynWmxkH8r8bX/hUqSKlG9QTrivb1IY=";
	
	public static string m_serverBaseURL = string.Empty;

	// Scenes

	public const int m_sceneBoot           = 0;
	public const int m_sceneMainMenu       = 1;
	public const int m_sceneGameBase       = 2;
	public const int m_sceneTutorials      = 10;	// 2 + 8
	public const int m_sceneAlbum          = 11;	// 2 + 9
	public const int m_cutsceneBase        = 12;	// 2 + 10
	public const int m_sceneBonus          = 20;	// 2 + 18
	public const int m_sceneEndless        = 21;	// 2 + 19
	
	/// <summary>
	/// Also supplies the tokens2 amount in m_tokenAmount, so changing it changes that pack as well.
	/// </summary>
	public const int m_firstPurchaseGiftTokens = 100;
	public const int m_promoCodeTokens = 2500;

	// Packs
	public static int[] m_worldStarPrice = { 0, 14, 30, 48, 68, 88, 108, 128 };
	
	// Golden star packs
	public static int[] m_worldGoldenStarPrice = { 0, 2, 5, 8, 10, 11, 12, 13 };
	
	// Suit currently being used by the player
	public static Gadget m_gadget = Gadget.Arrow;
	
	// Character to suit lookup table
	private static char[] m_oldCharSuit = new char[] { 'C', 'A', 'B', 'S', 'W', 'H', 'D', 'F', 'E' };

	// match ids with strings
	public static string[] m_stickerTokens = { "stickers_1", "stickers_5", "stickers_10", "stickers_20" };
	/// <summary>
	/// Paired by index with m_stickerTokens, so "stickers_5" at index 1 goes with 5.
	/// </summary>
	public static int[] m_stickerAmount = { 1, 5, 10, 20 };

	public static string[] m_tokenIAP = { "tokens1", "tokens2", "tokens3", "tokens4" };
	/// <summary>
	/// Paired by index with m_tokenIAP, so tokens4 gives 3200. Index 1 takes its value of 100 from
	/// m_firstPurchaseGiftTokens.
	/// </summary>
	public static int[] m_tokenAmount = { 50, m_firstPurchaseGiftTokens, 200, 3200 };

	public static string[] m_healthIAP = { "infinite_lives" };

	/// <summary>
	/// Eleven short names. Passed through GetProductId while the suffix is v3, each becomes one of
	/// the v3 suit IDs in m_allIAP, e.g. "suit_ninja" gives the bundle id followed by
	/// ".v3.suit_ninja".
	/// </summary>
	public static string[] m_miscIAP = { 
		"suit_archer", "suit_bomber", "suit_flying", "suit_snow", "suit_diving", "suit_ninja",
		"suit_electric", "suit_fire", "suit_dragon", "suit_unicorn", "suit_dino" };
	
	public static string[] m_oneTimeIAP = { "one_time_dragon", "one_time_unicorn", "one_time_dino" };
	/// <summary>
	/// m_oneTimeSuit[i] is the Gadget unlocked by m_oneTimeIAP[i], e.g. "one_time_unicorn" goes
	/// with Gadget.Unicorn, so the two arrays must keep the same order and length.
	/// </summary>
	public static Gadget[] m_oneTimeSuit = { Gadget.Dragon, Gadget.Unicorn, Gadget.Dino };
	
	public static string[] m_promoIAP = { "promo_special", "promo_special_xperia" };

	// All IAP data so the game can know if its legit
	public static string[] m_allIAP = {	
		g_Globals.m_gameBundleId+".v1.promo1_mega",
		g_Globals.m_gameBundleId+".v1.suit1_flying",
		g_Globals.m_gameBundleId+".v1.suit2_snow",
		g_Globals.m_gameBundleId+".v1.suit3_dive",
		g_Globals.m_gameBundleId+".v1.suit4_ninja",
		g_Globals.m_gameBundleId+".v1.suit5_electric",
		g_Globals.m_gameBundleId+".v1.suit6_fire",
		g_Globals.m_gameBundleId+".v1.suit7_all",
		g_Globals.m_gameBundleId+".v2.extra_energy",
		g_Globals.m_gameBundleId+".v2.extra_lives",
		g_Globals.m_gameBundleId+".v2.faster_refill",
		g_Globals.m_gameBundleId+".v2.health_bundle",
		g_Globals.m_gameBundleId+".v2.promo1_mega",
		g_Globals.m_gameBundleId+".v2.promo2_happy",
		g_Globals.m_gameBundleId+".v2.suit7_all",
		g_Globals.m_gameBundleId+".v2.token1_30",
		g_Globals.m_gameBundleId+".v2.token2_90",
		g_Globals.m_gameBundleId+".v2.token3_300",
		g_Globals.m_gameBundleId+".v2.token4_750",
		g_Globals.m_gameBundleId+".v2.token5_1500",
		g_Globals.m_gameBundleId+".v2.tokens1",
		g_Globals.m_gameBundleId+".v2.tokens2",
		g_Globals.m_gameBundleId+".v2.tokens3",
		g_Globals.m_gameBundleId+".v2.tokens4",
		g_Globals.m_gameBundleId+".v3.infinite_lives",
		g_Globals.m_gameBundleId+".v3.one_time_dino",
		g_Globals.m_gameBundleId+".v3.one_time_dragon",
		g_Globals.m_gameBundleId+".v3.one_time_unicorn",
		g_Globals.m_gameBundleId+".v3.promo_special",
		g_Globals.m_gameBundleId+".v3.suit_archer",
		g_Globals.m_gameBundleId+".v3.suit_bomber",
		g_Globals.m_gameBundleId+".v3.suit_dino",
		g_Globals.m_gameBundleId+".v3.suit_diving",
		g_Globals.m_gameBundleId+".v3.suit_dragon",
		g_Globals.m_gameBundleId+".v3.suit_electric",
		g_Globals.m_gameBundleId+".v3.suit_fire",
		g_Globals.m_gameBundleId+".v3.suit_flying",
		g_Globals.m_gameBundleId+".v3.suit_ninja",
		g_Globals.m_gameBundleId+".v3.suit_snow",
		g_Globals.m_gameBundleId+".v3.suit_unicorn",
		g_Globals.m_gameBundleId+".v3.tokens1",
		g_Globals.m_gameBundleId+".v3.tokens2",
		g_Globals.m_gameBundleId+".v3.tokens3",
		g_Globals.m_gameBundleId+".v3.tokens4"
	};

	// Special promo dates
	// bonus tokens percentage for PlayerStation Xperia launch
	public const float m_promoXperiaTokens = 1.25f;
	public const Gadget m_promoXperiaFreeSuit = Gadget.Electric;
	// special packs of special suits one time promo
	public const int m_promoSpecialTokens = 120;
	public const int m_promoSpecialStickerPacks = 10;
	public const int m_oneTimeTokens = 400;

	/// <summary>
	/// Builds a full store ID from a short product name, e.g. "tokens1" gives
	/// "com.dratalor.starlit.v3.tokens1".
	/// </summary>
	public static string GetProductId(string pn)
	{
		return m_billingBaseURL+"."+pn;
	}

	/// <summary>
	/// Uses the Gadget's numeric value as an index into m_oldCharSuit. Values of 9 or more fall
	/// back to 'C', which is also the code stored for value 0.
	/// </summary>
	public static char GadgetToOldCharSuit(Gadget gadget)
	{
		return (int)gadget < m_oldCharSuit.Length ? m_oldCharSuit[(int)gadget] : 'C';
	}
	/// <summary>
	/// Linear search of the nine-letter table, case-sensitive. The position of the first matching
	/// letter becomes the Gadget value, so 'B' gives (Gadget)2. Any letter not in the table gives
	/// Gadget.None.
	/// </summary>
	public static Gadget OldCharSuitToGadget(char oldCharSuit)
	{
		for (int i = 0 ; i < m_oldCharSuit.Length ; i++) {
			if (oldCharSuit == m_oldCharSuit[i])
				return (Gadget)i;
		}
		return Gadget.None;
	}

	public const int m_initialHearts = 2;
	public const int m_initialHeartsExtra = 3;
	public const int m_maxLives = 5;
	public const int m_maxLivesExtra = 10;
	public const int m_lifeRegenSeconds = 900;	// 15 min default
	public const int m_lifeRegenSecondsFast = 420;	// 7 min faster
	/// <summary>
	/// 48 × 60 × 60 = 172800 seconds.
	/// </summary>
	public const int m_nextOfferSeconds = 48*60*60;	// 48 h

	public const int m_maxWorlds = 8;
	public const int m_maxLevelsPerWorld = 8;
	/// <summary>
	/// 8 worlds × 8 levels = 64 level slots.
	/// </summary>
	public const int m_maxLevels = m_maxWorlds*m_maxLevelsPerWorld;
	
	public const int m_maxChallenges = 99;
	public const int m_maxLevelsPerChallenge = 8;
	/// <summary>
	/// 99 challenges × 8 levels = 792 challenge level slots.
	/// </summary>
	public const int m_maxChallengeLevels = m_maxChallenges*m_maxLevelsPerChallenge;

	public const int m_initialTokens = 20;
	
	public const int m_friendsPacksMax = 10;
	
	public const int m_albumPages = 14;
	public const int m_albumStickersPerPage = 9;
	public const int m_albumCompletedPageTokens = 10;
	public const int m_repeatedStickersPerPack = 10;

	/// <summary>
	/// 126 = 14 pages × 9 stickers. It is written as a literal, so it must be updated by hand if
	/// m_albumPages or m_albumStickersPerPage change.
	/// </summary>
	public const int m_stickerMax = 126;	// m_albumPages*m_albumStickersPerPage;
	public const int m_stickerMaxRepeated = 4;
	public const int m_stickersPerPack = 2;
	
	public const int m_stickerSwapsMaxSaved = 20;

	public const int m_stickerPackChallengeBaseId = 1000;
	public const int m_stickerPackBuyBaseId = 2000;

	public const int m_endlessModeUnlockLevel = 7;
	public const int m_showComicBooksLevel = 9;
	public const int m_showTutorialSuperMinLevel = 3;
	
	public const int m_maxFacebookFriendsList = 50;
	
	public const int m_xpAchievement = 1000;
	public const int m_xpSticker = 1000;
	public const int m_xpPageAlbum = 10000;
	
	/// <summary>
	/// Returns the count unchanged, e.g. 50 gives 50.
	/// </summary>
	public static int GetTokensPromoBoost(int tokens)
	{
		return tokens;
	}
	
	/// <summary>
	/// Always 0.
	/// </summary>
	public static int GetMainPromoIndex()
	{
		return 0;
	}

	/// <summary>
	/// Enum.Parse matches the exact, case-sensitive enum name, so "Electric" gives Gadget.Electric.
	/// An unknown name throws ArgumentException and null throws ArgumentNullException.
	/// </summary>
	public static Gadget GetSuitIndex(string gadget)
	{
		return (Gadget)Enum.Parse(typeof(Gadget), gadget);
	}
}
