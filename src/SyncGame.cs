/*
 * Keeps one persistent Unity object that exchanges player save data and other requests with a game
 * server, whose base URL is first fetched in AES-encrypted form from a master server. Update
 * drives everything each frame: it starts the master-server lookup once, ages every tracked web
 * request toward a timeout, releases queued one-way calls, retries IAP setup and starts a sync
 * when Facebook and the player allow it. Each tracked exchange is a static coroutine that
 * registers its WWW in a shared timeout pool, waits, then checks whether the timeout sweep already
 * removed it before parsing reply lines of the form "=id|data". Static flags such as
 * g_awaitingSync, g_stickerSwapStatus and g_migrationAwaiting report progress to other code and
 * block overlapping requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.MiniJSON;
using UnityEngine.Events;
using Common.Cryptography;

public class SyncGame : MonoBehaviour
{
		/// <summary>
		/// Progress of a sticker swap: Null until the first request, Working while a swap coroutine
		/// runs (RequestFriendSwapStricker refuses new swaps then), and Ok or Error once the reply
		/// is parsed or the request times out.
		/// </summary>
		public enum StickerSwapStatus
		{
				Null,
				Working,
				Ok,
				Error
		}

		public AudioClip m_syncDebugSound;
		public AudioClip m_masterServerDebugSound;

		/// <summary>
		/// Raised by coroutines and consumed by Update, which plays the matching clip only in debug
		/// builds; Update clears a flag even when its clip is null.
		/// </summary>
		private static bool m_playSyncDebugSound = false;
		private static bool m_playMasterServerSound = false;

		/// <summary>
		/// Gates only the timed and immediate syncs in Update; a sync requested through
		/// m_wantsReset still runs while this is false.
		/// </summary>
		public static bool g_syncEnabled = true;
		/// <summary>
		/// True from the moment SyncPlayerData starts a request until CoSyncPlayerData finishes or
		/// times out; while set, no new sync or migration can start.
		/// </summary>
		public static bool g_awaitingSync = false;
		public static bool g_syncError = false;

		/// <summary>
		/// Host for the static coroutines; it stays null until the first instance runs Awake, so
		/// static entry points called earlier would fail on StartCoroutine.
		/// </summary>
		public static MonoBehaviour m_monoBehaviour = null;
		public static SyncGame m_instance = null;

		private static bool m_firstUpdate = true;

		/// <summary>
		/// Shared limit in seconds: the lifetime of each pooled web request, the IAP retry interval
		/// and the minimum gap between connectivity tests.
		/// </summary>
		private const float m_webRequestTimeOutSeconds = 10.0f;
		/// <summary>
		/// Invoked by UpdateWebReqPool with the id of the request whose time ran out.
		/// </summary>
		public delegate void WebReqErrorCallBack (int id);

		/// <summary>
		/// Once set, UpdateWebCalls stops starting queued call coroutines on this component.
		/// </summary>
		[HideInInspector]
		public bool m_onDestroyCalled = false;

		/// <summary>
		/// One in-flight WWW with its remaining seconds; ids come from a static counter that
		/// increases on every construction, so each request gets a distinct key.
		/// </summary>
		private class WebReq
		{
				private static int g_webReqPoolIdCounter = 0;
				public int m_id;
				public WWW m_req;
				public float m_timeOut;
				public WebReqErrorCallBack m_errorCallback;

				public WebReq (WWW req, float seconds, WebReqErrorCallBack errorCallback)
				{
						m_id = g_webReqPoolIdCounter;
						m_req = req;
						m_timeOut = seconds;
						m_errorCallback = errorCallback;
						g_webReqPoolIdCounter++;
				}
		}

		/// <summary>
		/// An entry exists only while its request is pending and not yet timed out; a coroutine
		/// that finds its id gone after the WWW completes treats the request as timed out.
		/// </summary>
		private static Dictionary<int, WebReq> m_webReqPool = new Dictionary<int, WebReq> ();

		/// <summary>
		/// Sync debounce timer, negative when idle. It starts at 0, so on the first eligible frame
		/// it drops below zero and a sync fires at once: 0 - 0.016 = -0.016.
		/// </summary>
		private static float m_updateTimer = 0.0f;

		/// <summary>
		/// Queue of one-way URLs filled by AddWebCall and drained by UpdateWebCalls; it is locked
		/// on every access.
		/// </summary>
		private static List<string> m_webCallURLs = new List<string> ();
		private static float m_webCallTimer = 0.0f;

		public static StickerSwapStatus g_stickerSwapStatus = StickerSwapStatus.Null;

		public static bool g_migrationError = false;
		public static bool g_migrationAwaiting = false;

		/// <summary>
		/// Kept static so the static migration coroutine can report its result; MigPlayerData
		/// replaces it on each call.
		/// </summary>
		private static MigrationCallback m_migPlayerDataCallback = null;

		/// <summary>
		/// Parsed announcement JSON; while it is non-null, GetNewsFromServer starts no new request.
		/// </summary>
		public static System.Collections.IDictionary m_dataDialog = null;
		/// <summary>
		/// Parsed daily reward; once set, RequestDailyRewards starts no new request.
		/// </summary>
		public static DailyRewardsInfo m_dailyReward = null;

		/// <summary>
		/// Starting at -100 makes the first TestConnectivity call always launch a test; the status
		/// starts true, so callers see "connected" until a test has completed.
		/// </summary>
		private static float m_testConnectivityLastTime = -100.0f;
		private static bool m_lastConnectivityStatus = true;

		/* Master Server encryption information */
		public const string m_masterServerAddressInfo = "KERNEL32.dll";
		public const string m_masterServerAddressIV = "YOUR_AES_IV_16CH";

		/* Encryption information for save data */
		public const string m_syncGameInfo = "mscorlib.dll";
		/// <summary>
		/// The IV handed to DataToString and LoadFromData for every save-data string, and also to
		/// AES.Decrypt when reading server addresses.
		/// </summary>
		public const string m_syncGameIV = "YOUR_AES_IV_16CH";

		/// <summary>
		/// Countdown for retrying IAP initialization while the store is not initialized; it
		/// restarts at the request timeout each time it fires.
		/// </summary>
		private float m_timerRestartIAP = m_webRequestTimeOutSeconds;

		/// <summary>
		/// Singleton setup: a second copy is destroyed at once, so only the first instance survives
		/// scene loads and hosts the static coroutines and the Facebook logic.
		/// </summary>
		public void Awake ()
		{
				if (m_instance != null) {
						DestroyImmediate (gameObject);
				}
		        else {
						DontDestroyOnLoad (gameObject);
				
						m_instance = this;
						m_monoBehaviour = this;

						/* facebook operations must be executed in a monobehaviour */
						g_FacebookSync.Awake ();
				}
		}

		/// <summary>
		/// Only the registered instance clears m_instance, so destroying a duplicate in Awake
		/// leaves the live one registered.
		/// </summary>
		private void OnDestroy ()
		{
				if (m_instance == this) {
						m_instance = null;
				}
				m_onDestroyCalled = true;
		}

		private void Update ()
		{
				float deltaTime = Time.deltaTime;
		
				// Runs once per application run because the flag is static; the language comes
				// from saved game settings.
				if (m_firstUpdate) {
						m_firstUpdate = false;
						
						/* NOTE: writing this statement inside Awake and OnEnable exceptions happen! */
						GetAddressFromMasterServer (g_SaveData.m_game.GetLanguageName ());
				}

				if (Debug.isDebugBuild) {
						if (m_playSyncDebugSound) {
								m_playSyncDebugSound = false;
						
								if (m_syncDebugSound != null)
										SoundMan.PlayClipAtPoint (m_syncDebugSound, Vector3.zero, 1.0f, 0.0f);
						}

						if (m_playMasterServerSound) {
								m_playMasterServerSound = false;
						
								if (m_masterServerDebugSound != null)
										SoundMan.PlayClipAtPoint (m_masterServerDebugSound, Vector3.zero, 1.0f, 0.0f);
						}
				}

				// These two run before the early return below, so the master-server request can
				// time out and queued calls can proceed even while no server URL is known yet.
				UpdateWebReqPool (deltaTime);
				UpdateWebCalls (deltaTime);

				// Nothing past here runs until a player exists and the base URL has been resolved
				// by SetAddressFromMasterServer, including g_FacebookSync.Update at the end.
				if (g_SaveData.m_curPlayer == null ||
						g_Globals.m_serverBaseURL == string.Empty) {
						return;
				}

				// Retries IAP setup every m_webRequestTimeOutSeconds (10 s) for as long as the
				// store reports it is not initialized.
				if (!ManagerIAP.instance.IsInitialized ()) {
						m_timerRestartIAP -= deltaTime;
						if (m_timerRestartIAP <= 0.0f) {
								m_timerRestartIAP = m_webRequestTimeOutSeconds;
								g_BillingData.InitializeIAP ();
						}
				}

				/* Automatically sync if connected & player facebook is loaded (retrieved or already connected) */
				bool necessaryData = (g_FacebookSync.GetState () == FacebookState.RetrieveInfoServer || g_FacebookSync.GetState () == FacebookState.Ready) && g_SaveData.m_curPlayer.GetFacebook ().IsConnected ();

				// Every path below needs Facebook info and a connected player, and no sync may
				// already be pending.
				if (necessaryData) {
						if (!g_awaitingSync) {
								if (!g_SaveData.m_curPlayer.m_wantsReset) {
										if (g_syncEnabled) {
												// An immediate sync skips the debounce timer; the
												// flag is cleared when CoSyncPlayerData finishes or
												// fails.
												if (g_SaveData.m_curPlayer.m_immediateSync) {
														SyncPlayerData (false);
												}
												else {
														// Debounce: the first dirty frame arms a 4 s timer,
														// and changes made while it runs do not extend it.
														// Example: dirty at t=10 s gives a sync at about
														// t=14 s, and changes made at t=12 s go out in that
														// same sync.
														if (m_updateTimer >= 0.0f) {
																m_updateTimer -= deltaTime;
																if (m_updateTimer < 0.0f) {
																		SyncPlayerData (false);
																}
														}
													    else {
																if (g_SaveData.m_curPlayer.IsDirty ()) { // WARNING: server DROPS the connection if called too many times!
																		m_updateTimer = 4.0f;
																}
														}
												}
										}
								}
						    	else {
										// The flag is cleared before the request so that the reset
										// is sent only once; it runs even if g_syncEnabled is
										// false.
										g_SaveData.m_curPlayer.m_wantsReset = false;
										SyncPlayerData (true);
								}
						}
				}

				g_FacebookSync.Update ();
		}

		private void OnApplicationQuit ()
		{
		}

		private void OnApplicationPause (bool pauseStatus)
		{
		}

		/// <summary>
		/// Registers a request with the standard timeout and returns its id. After the WWW
		/// completes, the caller must check GetWebReq and then call DelWebReq so that the sweep
		/// does not fire the error callback later.
		/// </summary>
		private static int NewWebReq (WWW req, WebReqErrorCallBack errorCallback)
		{
				lock (m_webReqPool) {
						WebReq newWebReq = new WebReq (req, m_webRequestTimeOutSeconds, errorCallback);
						m_webReqPool [newWebReq.m_id] = newWebReq;
						return newWebReq.m_id;
				}
		}

		/// <summary>
		/// Returns null once the sweep has removed the id, meaning the request timed out.
		/// </summary>
		private static WebReq GetWebReq (int id)
		{
				lock (m_webReqPool) {
						WebReq webReq;
						if (m_webReqPool.TryGetValue (id, out webReq)) {
								return webReq;
						}
				}
				return null;
		}

		private static void DelWebReq (int id)
		{
				lock (m_webReqPool) {
						m_webReqPool.Remove (id);
				}
		}

		/// <summary>
		/// Ages every pending request by dt and runs the error callback for each expired one while
		/// holding the lock. Keys go into a separate list because removing entries while
		/// enumerating a Dictionary throws. After a timeout the owning coroutine still resumes when
		/// its WWW ends and runs its own timeout branch, so timeout handling can happen twice.
		/// </summary>
		private static void UpdateWebReqPool (float dt)
		{
				List<int> remove = new List<int> ();

				lock (m_webReqPool) {
						foreach (KeyValuePair<int, WebReq> kvp in m_webReqPool) {
								kvp.Value.m_timeOut -= dt;
								if (kvp.Value.m_timeOut <= 0.0f) {
										if (kvp.Value.m_errorCallback != null) {
												kvp.Value.m_errorCallback (kvp.Value.m_id);
										}
										remove.Add (kvp.Key);
								}
						}

						foreach (int r in remove) {
								m_webReqPool.Remove (r);
						}
				}
		}
		/// <summary>
		/// Each call pushes the next start back to 0.1 s, so a burst of calls starts only after the
		/// burst ends.
		/// </summary>
		private static void AddWebCall (string url)
		{
				lock (m_webCallURLs) {
						m_webCallURLs.Add (url);
						m_webCallTimer = 0.1f;  // (0.1s) delay before the next web call is started
				}
		}

		/// <summary>
		/// The timer is not reset after a start, so once it has expired the queue drains one URL
		/// per frame until AddWebCall rearms it.
		/// </summary>
		private void UpdateWebCalls (float deltaTime)
		{
				if (!m_onDestroyCalled) {
						m_webCallTimer -= deltaTime;
			
						if (m_webCallTimer <= 0.0f) {
								lock (m_webCallURLs) {
										if (m_webCallURLs.Count > 0) {
												StartCoroutine (CoWebCalls (m_webCallURLs [0])); // (one by one, otherwise the CPU can be overloaded!)
												m_webCallURLs.RemoveAt (0);
										}
								}
						}
				}
		}

		/// <summary>
		/// One-way call: it is not in the timeout pool, the reply body is ignored and errors are
		/// only logged.
		/// </summary>
		private static IEnumerator CoWebCalls (string url)
		{
				yield return null;
		
				WWWForm form = new WWWForm ();
		
				WWW www = new WWW (url);
				yield return www;
		
				// Both null and empty count as success; every coroutine below tests errors the
				// same way.
				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("WebCall E00: " + www.error);
						yield break;
				}
		}

		/// <summary>
		/// Returns false without side effects when a sync is pending, no URL is known or Facebook
		/// is not connected. The dirty mark is cleared before sending, so edits made during the
		/// request mark the player dirty again; the dirty check in CoSyncPlayerData then keeps the
		/// server copy from overwriting them.
		/// </summary>
		private bool SyncPlayerData (bool isReset)
		{
				if (!g_awaitingSync && g_Globals.m_serverBaseURL != string.Empty) {

						PlayerSaveData player = g_SaveData.m_curPlayer;

						if (player.GetFacebook ().IsConnected ()) {
								string jsonstring = Json.Serialize (player.Serialize ());
								string v, m;
								player.DataToString (out v, out m, "<mscorlib.dll>", m_syncGameIV);
								player.ResetDirty ();
								g_awaitingSync = true;
								g_syncError = false;
								StartCoroutine (CoSyncPlayerData (v, m, isReset));
								return true;
						}
				}
				return false;
		}

		/// <summary>
		/// The timeout path clears the pending flag so Update can retry; it also runs when a
		/// migration request times out.
		/// </summary>
		public static void CallbackSyncPlayerDataError (int id)
		{
				Console.LogError ("SyncPlayerData Time-out");
				g_SaveData.m_curPlayer.m_immediateSync = false;
				g_awaitingSync = false;
				g_syncError = true;
		}

		/// <summary>
		/// Posts the encrypted player data (V, M) and R=1 for a reset. Each reply line "=fbId|data"
		/// holds a player's data, either the current player or another one. The pool entry is
		/// checked before parsing so that a timed-out reply is dropped.
		/// </summary>
		private static IEnumerator CoSyncPlayerData (string v, string m, bool isReset)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				string url = g_Globals.m_serverBaseURL + "spd.php";
		
				form.AddField ("V", v);
				form.AddField ("M", m);

				if (isReset)
						form.AddField ("R", 1);

				WWW www = new WWW (url, form);

				int webReqId = NewWebReq (www, CallbackSyncPlayerDataError);
				yield return www;

				if (GetWebReq (webReqId) == null) {
						Console.LogError ("SyncPlayerData E00: Time-out");
						g_SaveData.m_curPlayer.m_immediateSync = false;
						g_awaitingSync = false;
						g_syncError = true;
						yield break;
				}

				DelWebReq (webReqId);

				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("SyncPlayerData E01: " + www.error);
						g_SaveData.m_curPlayer.m_immediateSync = false;
						g_awaitingSync = false;
						g_syncError = true;
						yield break;
				}
		    	else {
						// Splitting on "<br />" and line breaks with empty entries removed means
						// blank lines never reach the line[0] check.
						string[] lines = www.text.Split (new string[]{ "<br />", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
			
						foreach (string line in lines) {
								// A line without the '=' prefix logs the whole reply and marks an
								// error, but the loop goes on with the remaining lines.
								if (line [0] == '=') {
										string[] fields = line.Substring (1).Split (new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);

										// Exactly two non-empty fields are required; for example
										// "=123|" yields one field and is rejected as E03.
										if (fields.Length == 2) {
												PlayerSaveData readData = new PlayerSaveData ();

												if (readData.LoadFromData (fields [1], "<mscorlib.dll>", m_syncGameIV)) {
														readData.ResetDirty ();

														// Holds whether the line's id is the current player.
														// Data for other ids is always stored. Data for the
														// current player is stored only on a reset or when
														// the player has no unsaved changes. Example: the
														// player is dirty and it is not a reset, so the
														// server copy is skipped and local edits win.
														bool newData = g_SaveData.IsCurrentPlayer (fields [0]);
														/* replace data if data is new OR
				(WARNING: in order to not replace local changes, must check that player is not dirty!) */
														if (!newData || (newData && (isReset || !g_SaveData.m_curPlayer.IsDirty ()))) {
																// The variable is reused for the result of
																// SetPlayerDataByFbId, which decides the merge and
																// the debug sound.
																newData = g_SaveData.SetPlayerDataByFbId (fields [0], readData);
																if (newData) {
																		// A server sync counter of 0 marks a first upload.
																		// The local player's progress is merged into it, the
																		// local player is reset and marked dirty, and a
																		// request then raises the counter so later syncs do
																		// not merge again.
																		if (readData.GetServerSyncCounter () == 0) {
																				PlayerSaveData localPlayer = g_SaveData.GetLocalPlayer ();
																				readData.Merge (localPlayer);
																				localPlayer.Reset ();
																				localPlayer.SetDirty ();
																				/* it's a new player, so force update fbid */
																				Console.Log ("SyncPlayerData MERGED with local player!");
																				m_monoBehaviour.StartCoroutine (CoIncreaseServerSyncCounter (fields [0]));
																		}

																		m_playSyncDebugSound = true;
																}
														}
												}
										    	else {
														Console.LogError ("SyncPlayerData E02: " + line);
														g_syncError = true;
												}
										}
								    	else {
												Console.LogError ("SyncPlayerData E03: " + line);
												g_syncError = true;
										}
								}
						    	else {
										Console.LogError ("SyncPlayerData E04: " + www.text);
										g_syncError = true;
								}
						}
				}

				// Reached only after the reply was parsed, even if some lines failed, so
				// g_syncError may be set while the pending flag is cleared; the early exits above
				// clear the flags themselves.
				g_SaveData.m_curPlayer.m_immediateSync = false;
				g_awaitingSync = false;
				g_SaveData.Save ();
		}

		/// <summary>
		/// Posts the id with H set to MD5 of "id/id". Its pool entry has no callback, so a timeout
		/// ends the coroutine silently; only success triggers a save.
		/// </summary>
		private static IEnumerator CoIncreaseServerSyncCounter (string fbId)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				string url = g_Globals.m_serverBaseURL + "isc.php";
		
				string hash = MD5Wrapper.Md5Sum (fbId + "/" + fbId);
		
				form.AddField ("I", fbId);
				form.AddField ("H", hash);
		
				WWW www = new WWW (url, form);

				int webReqId = NewWebReq (www, null);
				yield return www;

				if (GetWebReq (webReqId) == null) {
						yield break;
				}

				DelWebReq (webReqId);

				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("IncreaseServerSyncCounter E01: " + www.error);
						yield break;
				} else {
						Console.Log ("IncreaseServerSyncCounter OK");
						g_SaveData.Save ();
				}
		}

		/* Request a swap of the stickers on the catalogue */
		public static bool RequestFriendSwapStricker (string friendFbId, int myStickerNum, int friendStickerNum)
		{
				// R01 means a swap is already Working or no server URL is known, R02 that Facebook
				// is not connected, and R03 that the friend's data is not held locally. Only the
				// success path changes the status, to Working.
				if (g_stickerSwapStatus != StickerSwapStatus.Working && g_Globals.m_serverBaseURL != string.Empty) {
						PlayerSaveData player = g_SaveData.m_curPlayer;
						if (player.GetFacebook ().IsConnected ()) {

								PlayerSaveData friendAlbumPlayerData = g_SaveData.GetPlayerDataByFbId (friendFbId);
			
								if (friendAlbumPlayerData != null) {
										g_stickerSwapStatus = StickerSwapStatus.Working;
				
										string jsonstring = Json.Serialize (player.Serialize ());
										string v, m;
										player.DataToString (out v, out m, "<mscorlib.dll>", m_syncGameIV);
				
										m_monoBehaviour.StartCoroutine (CoRequestFriendSwapStricker (v, m, friendFbId, myStickerNum, friendStickerNum));
										return true;
								} else {
										Console.LogError ("SwapStrickerPack R03");
								}
						} else {
								Console.LogError ("SwapStrickerPack R02");
						}
				} else {
						Console.LogError ("SwapStrickerPack R01");
				}
				return false;
		}

		/// <summary>
		/// Sets Error so UI waiting on Working can move on; a later swap request is then allowed.
		/// </summary>
		public static void CallbackRequestFriendSwapStrickerError (int id)
		{
				Console.LogError ("SwapStrickerPack Time-out");
				g_stickerSwapStatus = StickerSwapStatus.Error;
		}

		/// <summary>
		/// H is MD5 of friend sticker, "$", friend id and own sticker run together: sticker numbers
		/// 3 and 7 with friend id "abc" hash "3$abc7". Reply lines use the same "=id|data" format
		/// as sync, and each line overwrites the status, so the last line decides it.
		/// </summary>
		private static IEnumerator CoRequestFriendSwapStricker (string v, string m, string friendId, int myStickerNum, int friendStickerNum)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				string url = g_Globals.m_serverBaseURL + "ssp.php";
		
				string hash = MD5Wrapper.Md5Sum ((friendStickerNum.ToString ()) + "$" + friendId + myStickerNum.ToString ());
		
				form.AddField ("V", v);
				form.AddField ("M", m);
				form.AddField ("FI", friendId);
				form.AddField ("MS", myStickerNum);
				form.AddField ("FS", friendStickerNum);
				form.AddField ("H", hash);
		
				WWW www = new WWW (url, form);

				int webReqId = NewWebReq (www, CallbackRequestFriendSwapStrickerError);
				yield return www;

				if (GetWebReq (webReqId) == null) {
						Console.LogError ("SwapStrickerPack E00: Time-out");
						g_stickerSwapStatus = StickerSwapStatus.Error;
						yield break;
				}

				DelWebReq (webReqId);

				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("SwapStrickerPack E01: " + www.error);
						g_stickerSwapStatus = StickerSwapStatus.Error;
				} else {
						string[] lines = www.text.Split (new string[]{ "<br />", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
			
						foreach (string line in lines) {
								if (line [0] == '=') {
										string[] fields = line.Substring (1).Split (new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);
				
										if (fields.Length == 2) {
												PlayerSaveData readData = new PlayerSaveData ();

												if (readData.LoadFromData (fields [1], "<mscorlib.dll>", m_syncGameIV)) {

														readData.ResetDirty ();
														g_SaveData.SetPlayerDataByFbId (fields [0], readData);
														Console.Log ("SwapStrickerPack OK: " + line);
														g_stickerSwapStatus = StickerSwapStatus.Ok;
												} else {
														Console.LogError ("SwapStrickerPack E02: " + line);
														g_stickerSwapStatus = StickerSwapStatus.Error;
												}
										} else {
												Console.LogError ("SwapStrickerPack E03: " + line);
												g_stickerSwapStatus = StickerSwapStatus.Error;
										}
								} else {
										Console.LogError ("SwapStrickerPack E04: " + www.text);
										g_stickerSwapStatus = StickerSwapStatus.Error;
								}
						}

						// Saves after parsing even when a line failed, keeping any player data
						// already stored.
						g_SaveData.Save ();
				}
		}

		/// <summary>
		/// Returns false, with no callback, when no server URL is known; otherwise the callback
		/// later receives exactly one result.
		/// </summary>
		public static bool PromoCodeValidation (string promoCode, PromoCodeValidationCallback cb = null)
		{
				if (g_Globals.m_serverBaseURL != string.Empty) {
						m_monoBehaviour.StartCoroutine (CoPromoCodeValidation (promoCode, cb));
						return true;
				}
				return false;
		}

		private static IEnumerator CoPromoCodeValidation (string promoCode, PromoCodeValidationCallback cb)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				// The promo code goes into the query as given, while the three game fields are
				// URL-escaped. H is MD5 of the code, "&" and the three escaped fields run
				// together.
				string url = g_Globals.m_serverBaseURL + "pcv.php?P=" + promoCode +
						"&GV=" + WWW.EscapeURL (g_Globals.m_gameVersion) + "&GP=" + WWW.EscapeURL (g_Globals.m_gamePlatform) +
						"&PB=" + WWW.EscapeURL (g_Globals.m_gameLocation) +
						"&H=" + MD5Wrapper.Md5Sum (promoCode + "&" + WWW.EscapeURL (g_Globals.m_gameVersion) +
						WWW.EscapeURL (g_Globals.m_gamePlatform) + WWW.EscapeURL (g_Globals.m_gameLocation));
		
				WWW www = new WWW (url);
				yield return www;
		
				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("PromoCode E00: " + www.error);
						if (cb != null) {
								cb (PromoCodeResult.Error);
						}
						yield break;
				}

				if (cb != null) {
						bool found = false;
						// The reply must equal an enum name exactly; any other text, including
						// trailing whitespace, becomes Error. Without a callback the reply is not
						// examined.
						foreach (PromoCodeResult result in Enum.GetValues(typeof(PromoCodeResult))) {
								if (www.text == result.ToString ()) {
										found = true;
										cb (result);
										break;
								}
						}

						if (!found) {
								cb (PromoCodeResult.Error);
						}
				}
		}

		/// <summary>
		/// Instance method because it starts the coroutine on this component. It refuses while a
		/// sync or migration is pending or no URL is known, then sends the current player's data
		/// together with the migration code.
		/// </summary>
		public bool MigPlayerData (string migrationPlayerCode, MigrationCallback cb)
		{
				if (!g_awaitingSync && !g_migrationAwaiting && g_Globals.m_serverBaseURL != string.Empty) {

						/* this flag is checked externally */
						m_migPlayerDataCallback = cb;
						g_migrationError = false;
						g_migrationAwaiting = true;
						/* send local player data */
						PlayerSaveData player = g_SaveData.m_curPlayer;
				
						string jsonstring = Json.Serialize (player.Serialize ());
						string v, m;
						player.DataToString (out v, out m, "<mscorlib.dll>", m_syncGameIV);
						player.ResetDirty ();
						StartCoroutine (CoMigPlayerData (v, m, migrationPlayerCode));
						return true;
				}
				return false;
		}

		/// <summary>
		/// Posts V, M and the code P. Its timeout callback is the sync one, which clears sync
		/// flags. The migration flags and callback are handled here when the WWW finally completes
		/// and the missing pool entry is seen.
		/// </summary>
		private static IEnumerator CoMigPlayerData (string v, string m, string p)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				string url = g_Globals.m_serverBaseURL + "rpd.php";

				form.AddField ("V", v);
				form.AddField ("M", m);
				form.AddField ("P", p);

				WWW www = new WWW (url, form);

				int webReqId = NewWebReq (www, CallbackSyncPlayerDataError);
				yield return www;
		
				if (GetWebReq (webReqId) == null) {
						Console.LogError ("MigPlayerData E00: Time-out");
						g_migrationError = true;
						g_migrationAwaiting = false;
						if (m_migPlayerDataCallback != null) {
								m_migPlayerDataCallback (false);
						}
						yield break;
				}

				DelWebReq (webReqId);
		
				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("MigPlayerData E01: " + www.error);
						g_migrationError = true;
						g_migrationAwaiting = false;
						if (m_migPlayerDataCallback != null) {
								m_migPlayerDataCallback (false);
						}
						yield break;
				}

				string[] lines = www.text.Split (new string[]{ "<br />", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
			
				foreach (string line in lines) {
						// A valid line replaces the current player with the server data and runs
						// DoMigration before saving. The callback can fire once per reply line.
						if (line [0] == '=') {
								string[] fields = line.Substring (1).Split (new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);
								if (fields.Length == 2) {
										PlayerSaveData readData = new PlayerSaveData ();
				
										if (readData.LoadFromData (fields [1], "<mscorlib.dll>", m_syncGameIV)) {
												readData.ResetDirty ();

												g_SaveData.SetCurPlayerData (readData);
												g_SaveData.m_curPlayer.DoMigration ();
												g_SaveData.Save ();
												m_playSyncDebugSound = true;
												g_migrationError = false;
												if (m_migPlayerDataCallback != null) {
														m_migPlayerDataCallback (true);
												}
										} else {
												Console.LogError ("MigPlayerData E02: " + line);
												g_migrationError = true;
												if (m_migPlayerDataCallback != null) {
														m_migPlayerDataCallback (false);
												}
										}
								}
								// Cleared for every '=' line; a line without two fields clears it
								// without setting an error or calling back.
								g_migrationAwaiting = false;
						} else {
								Console.LogError ("MigPlayerData E03: " + www.text);
								g_migrationError = true;
								g_migrationAwaiting = false;
								if (m_migPlayerDataCallback != null) {
										m_migPlayerDataCallback (false);
								}
						}
				}
		}

		/// <summary>
		/// Starts a request only while no announcement is held and a server URL is known.
		/// </summary>
		public static bool GetNewsFromServer (string lang)
		{
				if (m_dataDialog == null
						&& g_Globals.m_serverBaseURL != string.Empty) {
						m_monoBehaviour.StartCoroutine (RequestNewsFromServer (lang));
						return true;
				}
				return false;
		}

		private static IEnumerator RequestNewsFromServer (string lang)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				// Besides language and build, the query reports player progress counters, the
				// count of special plus golden suits unlocked and whether Facebook is connected.
				string url = g_Globals.m_serverBaseURL + "ann.php?L=" + lang
						+ "&GV=" + WWW.EscapeURL (g_Globals.m_gameVersion)
						+ "&GP=" + WWW.EscapeURL (g_Globals.m_gamePlatform)
						+ "&RC=" + g_SaveData.m_curPlayer.GetTotalRunsCount ()
						+ "&PC=" + g_SaveData.m_curPlayer.GetTotalPlaysCount ()
						+ "&AC=" + (int)g_SaveData.m_curPlayer.GetStickerAlbumCompletedPercent ()
						+ "&UL=" + g_SaveData.m_curPlayer.GetLevelsUnlockedCount ()
						+ "&UW=" + g_SaveData.m_curPlayer.GetWorldsUnlockedCount ()
						+ "&US=" + (g_SaveData.m_game.CountUnlockedSuits (SuitTag.Special) + g_SaveData.m_game.CountUnlockedSuits (SuitTag.Golden))
						+ "&FB=" + (g_SaveData.m_curPlayer.GetFacebook ().IsConnected () ? 1 : 0)
						+ "&PB=" + WWW.EscapeURL (g_Globals.m_gameLocation);
		
				WWW www = new WWW (url);
				yield return www;
		
				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("NewsFromServer E00: " + www.error);
						yield break;
				} else {
						// "{}" means no announcement. Otherwise the body's MD5 is compared with
						// the last one stored, so an announcement is parsed only once; the hash is
						// recorded before the JSON is parsed.
						string md5 = MD5Wrapper.Md5Sum (www.text);
						if (www.text != "{}" && g_SaveData.m_game.GetLastAnnouncementMd5 () != md5) {
								g_SaveData.m_game.SetLastAnnouncementMd5 (md5);
								m_dataDialog = (IDictionary)Json.Deserialize (www.text);
						}
				}
		}

		/// <summary>
		/// Called once from the first Update; the result arrives through SetAddressFromMasterServer
		/// or its fallback.
		/// </summary>
		public static void GetAddressFromMasterServer (string lang)
		{
				m_monoBehaviour.StartCoroutine (RequestAddressFromMasterServer (lang));
		}

		/// <summary>
		/// Reuses the last encrypted address that decrypted successfully, stored in PlayerPrefs, or
		/// the built-in default when none was saved.
		/// </summary>
		public static void FallbackGetAddressFromMasterServer ()
		{
				SetAddressFromMasterServer (PlayerPrefs.GetString ("sba", g_Globals.m_defaultBaseURL));
		}

		/// <summary>
		/// Any decryption failure leaves the base URL empty, which halts syncing in Update. On
		/// success the encrypted form, not the plain URL, is saved for the fallback, and IAP setup
		/// starts.
		/// </summary>
		public static bool SetAddressFromMasterServer (string data)
		{
				try {
						g_Globals.m_serverBaseURL = AES.Decrypt (data, m_masterServerAddressInfo, m_syncGameIV);
						PlayerPrefs.SetString ("sba", data);

						g_BillingData.InitializeIAP ();

						return true;
				} catch (Exception) {
						g_Globals.m_serverBaseURL = String.Empty;
				}
				return false;
		}

		/// <summary>
		/// Can run along with the coroutine's own timeout branch, so the fallback may be applied
		/// twice; applying it twice gives the same result.
		/// </summary>
		public static void CallbackRequestAddressFromMasterServerError (int id)
		{
				Console.LogError ("AddressFromMasterServer Time-out");
				FallbackGetAddressFromMasterServer ();
		}

		/// <summary>
		/// The master server URL is itself stored encrypted and is decrypted with the same key and
		/// IV before "ms.php" is appended. A timeout, a transport error and a reply that fails to
		/// decrypt all fall back to the saved address.
		/// </summary>
		private static IEnumerator RequestAddressFromMasterServer (string lang)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				string url = AES.Decrypt (g_Globals.m_masterServerURL, m_masterServerAddressInfo, m_syncGameIV) + "ms.php?L=" + lang
						+ "&GV=" + WWW.EscapeURL (g_Globals.m_gameVersion) + "&GP=" + WWW.EscapeURL (g_Globals.m_gamePlatform);
		
				WWW www = new WWW (url);

				int webReqId = NewWebReq (www, CallbackRequestAddressFromMasterServerError);
				yield return www;

				if (GetWebReq (webReqId) == null) {
						Console.LogError ("AddressFromMasterServer E00: Time-out");
						FallbackGetAddressFromMasterServer ();
						yield break;
				}

				DelWebReq (webReqId);

				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("AddressFromMasterServer E01: " + www.error);
						FallbackGetAddressFromMasterServer ();
						yield break;
				} else {
						if (SetAddressFromMasterServer (www.text)) {
								m_playMasterServerSound = true;
						} else {
								Console.LogError ("AddressFromMasterServer E02: " + www.error);
								FallbackGetAddressFromMasterServer ();
						}
				}
		}

		/// <summary>
		/// Starts a request only while no reward is held and a server URL is known.
		/// </summary>
		public static bool RequestDailyRewards (string lang)
		{
				if (g_Globals.m_serverBaseURL != string.Empty && m_dailyReward == null) {
						m_monoBehaviour.StartCoroutine (CoRequestDailyRewards (lang));
						return true;
				}
				return false;
		}

		private static IEnumerator CoRequestDailyRewards (string lang)
		{
				yield return null;
				WWWForm form = new WWWForm ();
				string url = g_Globals.m_serverBaseURL + "rod.php?L=" + lang
						+ "&GV=" + WWW.EscapeURL (g_Globals.m_gameVersion)
						+ "&GP=" + WWW.EscapeURL (g_Globals.m_gamePlatform)
						+ "&RC=" + g_SaveData.m_curPlayer.GetTotalRunsCount ()
						+ "&PC=" + g_SaveData.m_curPlayer.GetTotalPlaysCount ()
						+ "&AC=" + (int)g_SaveData.m_curPlayer.GetStickerAlbumCompletedPercent ()
						+ "&UL=" + g_SaveData.m_curPlayer.GetLevelsUnlockedCount ()
						+ "&UW=" + g_SaveData.m_curPlayer.GetWorldsUnlockedCount ()
						+ "&US=" + (g_SaveData.m_game.CountUnlockedSuits (SuitTag.Special) + g_SaveData.m_game.CountUnlockedSuits (SuitTag.Golden))
						+ "&FB=" + (g_SaveData.m_curPlayer.GetFacebook ().IsConnected () ? 1 : 0);
		
				WWW www = new WWW (url);
				yield return www;
		
				if ((www.error != string.Empty) && (www.error != null)) {
						Console.LogError ("RequestDailyRewards E00: " + www.error);
						yield break;
				} else {
						DailyRewardsInfo dailyReward = new DailyRewardsInfo ();
						// A reply that ParseStr rejects leaves m_dailyReward null, so a later call
						// can request again.
						if (dailyReward.ParseStr (www.text))
								m_dailyReward = dailyReward;
				}
		}

		/// <summary>
		/// Starts at most one test per 10 s of real time and returns the last completed result, so
		/// the test started by this call is seen only on a later call.
		/// </summary>
		public static bool TestConnectivity (string testUrl = "http://m.facebook.com/login.php")
		{
				if ((Time.realtimeSinceStartup - m_testConnectivityLastTime) > m_webRequestTimeOutSeconds) {
						m_testConnectivityLastTime = Time.realtimeSinceStartup;
						TestConnectivityAsync (testUrl, status => m_lastConnectivityStatus = status);
				}

				return m_lastConnectivityStatus;
		}

		public static void TestConnectivityAsync (string testUrl, TestConnectivityAsyncCallback cb)
		{
				m_monoBehaviour.StartCoroutine (CoTestConnectivityAsync (testUrl, cb));
		}

		private static IEnumerator CoTestConnectivityAsync (string testUrl, TestConnectivityAsyncCallback cb)
		{
				yield return null;
				WWW testReq = new WWW (testUrl);
				yield return testReq;

				// Reachability means only that the request ended without an error string; the
				// response content is ignored.
				cb (string.IsNullOrEmpty (testReq.error));
		}

		/// <summary>
		/// Builds one analytics URL from the selected level, world or challenge, and from the last
		/// death position and mode in the given world. It then queues the URL through AddWebCall,
		/// with no timeout tracking and no retry. Nothing is sent when world is null or no server
		/// URL is known.
		/// </summary>
		public static void SendAnalyticsEvent (GridWorld world, string evt)
		{
				/* must be called in side-scrolling levels, to know the "ground world" and record an animal death position */
				if (world != null && g_Globals.m_serverBaseURL != string.Empty) {

						LevelSaveData levelData = null;
						if (g_AllLevels.GetGameMode () == GameMode.Story && g_AllLevels.GetSelLevelIndex () >= 0) {
								levelData = g_SaveData.m_curPlayer.GetLevel (g_AllLevels.GetSelLevelIndex ());
						} else if (g_AllLevels.GetGameMode () == GameMode.Challenge && g_AllLevels.GetSelChallengeLevelIndex () >= 0) {
								levelData = g_SaveData.m_curPlayer.GetChallengeLevel (g_AllLevels.GetSelChallengeLevelIndex ());
						}
						
						// Level and world default to -1 when no valid selection exists for the
						// current game mode, and then go out as empty query values.
						int level = -1;
						if (g_AllLevels.GetGameMode () == GameMode.Story && g_AllLevels.GetSelLevelIndex () >= 0) {
								level = g_AllLevels.GetSelLevelIndex ();
						} else if (g_AllLevels.GetGameMode () == GameMode.Challenge && g_AllLevels.GetSelChallengeLevelIndex () >= 0) {
								level = g_AllLevels.GetSelChallengeLevelIndex ();
						}
						
						int mapWorldNum = -1;
						if (g_AllLevels.GetGameMode () == GameMode.Story && g_AllWorlds.GetSelWorldNum () >= 1) {
								mapWorldNum = g_AllWorlds.GetSelWorldNum ();
						} else if (g_AllLevels.GetGameMode () == GameMode.Challenge && g_AllChallenges.GetSelChallengeNum () >= 1) {
								mapWorldNum = g_AllChallenges.GetSelChallengeNum ();
						}


						WWWForm form = new WWWForm ();

						// L is one-based (index 0 is sent as 1) and Z is the player level plus
						// one. X and Y are the death position truncated to ints, and H is -1 for
						// infinite lives or the current life count otherwise.
						string url = g_Globals.m_serverBaseURL + "sae.php?I=" + g_Misc.MyGetDeviceUniqueIdentifier ()
								+ "&Z=" + (g_SaveData.m_curPlayer.GetPlayerLevel () + 1)
								+ "&V=" + WWW.EscapeURL (g_Globals.m_gameVersion) + "&F=" + WWW.EscapeURL (g_Globals.m_gamePlatform)
								+ "&A=" + g_SaveData.m_game.GetLanguageName () + "&E=" + evt
								+ "&M=" + g_AllLevels.GetGameMode ().ToString ()
								+ "&S=" + g_Globals.m_gadget.ToString ()
								+ "&L=" + ((level < 0) ? string.Empty : ((level + 1).ToString ()))
								+ "&W=" + ((mapWorldNum < 0) ? string.Empty : (mapWorldNum.ToString ()))
								+ "&X=" + ((int)world.m_lastPlayerDeathPos.x)
								+ "&Y=" + ((int)world.m_lastPlayerDeathPos.y)
								+ "&D=" + world.m_lastPlayerDeathMode
								+ "&P=" + g_SaveData.m_game.CountPurchasedSuits ()
								+ "&T=" + g_SaveData.m_curPlayer.GetPurchasedTokens ()
								+ "&C=" + g_SaveData.m_curPlayer.GetTokens ()
								+ "&H=" + (g_SaveData.m_game.HasInfiniteLives () ? "-1" : g_SaveData.m_game.GetLives ().ToString ())
						;

						AddWebCall (url);
				}
		}
}
