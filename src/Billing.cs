using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Token prices, discount labels and remote switches, and the check of store receipts at the
/// game's server. A purchase counts only when the server answers {"Ret":"OK"}; any other answer,
/// a failed request or no server address ends in the error callback.
/// </summary>
public class Billing
{
	public static Billing instance = new Billing();

	// Token prices of what g_BillingData.ExchangeItem sells.
	public static Dictionary<string, int> g_Tokens = new Dictionary<string, int>()
	{
		{ "extra_life", 10 }, { "continue", 10 }, { "continue_inc", 10 },
		{ "stickers_1", 5 }, { "stickers_5", 20 }, { "stickers_10", 35 }, { "stickers_20", 60 },
		{ "unlock_suit_classic", 0 }, { "unlock_suit_archer", 100 }, { "unlock_suit_bomber", 150 }, { "unlock_suit_snow", 250 },
		{ "unlock_suit_flying", 250 }, { "unlock_suit_ninja", 300 }, { "unlock_suit_diving", 300 }, { "unlock_suit_fire", 350 },
		{ "unlock_suit_electric", 350 }, { "unlock_suit_dragon", 500 }, { "unlock_suit_unicorn", 500 }, { "unlock_suit_dino", 500 }
	};

	// Discount labels shown on store items, keyed "<product>_off".
	public static Dictionary<string, string> g_IAPP = new Dictionary<string, string>();

	// Remote switches: stop this version from starting levels, show the more-games button, run the
	// Xperia token promotion. No reply of the server carries them, so they keep this build's values:
	// the more-games button is on.
	public static bool m_blockThisVersion = false;
	public static int m_showNewGames = 1;
	public static bool m_xperiaPromo = false;

	/// <summary>
	/// Asks the server (vpp.php) to validate a store receipt. A request that fails is sent again up
	/// to retries times; onOk gets the product id, onError an error code.
	/// </summary>
	public void ValidatePlayerPurchase(string productId, string receipt, string transactionId, bool isDuplicate,
		Action<string> onOk, Action<string> onError, int retries, string payload)
	{
		if (g_Globals.m_serverBaseURL == string.Empty || SyncGame.m_monoBehaviour == null)
		{
			onError("NoServer");
			return;
		}
		SyncGame.m_monoBehaviour.StartCoroutine(CoValidatePlayerPurchase(productId, receipt, transactionId, isDuplicate, onOk, onError, retries, payload));
	}

	private IEnumerator CoValidatePlayerPurchase(string productId, string receipt, string transactionId, bool isDuplicate,
		Action<string> onOk, Action<string> onError, int retries, string payload)
	{
		for (int attempt = 0; ; attempt++)
		{
			WWWForm form = new WWWForm();
			form.AddField("P", productId);
			form.AddField("R", receipt ?? string.Empty);
			form.AddField("T", transactionId ?? string.Empty);
			form.AddField("D", isDuplicate ? 1 : 0);
			form.AddField("X", payload ?? string.Empty);
			form.AddField("H", MD5Wrapper.Md5Sum(productId + "/" + transactionId));

			WWW www = new WWW(g_Globals.m_serverBaseURL + "vpp.php", form);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				MsgReturnValidatePlayerPurchase msg = null;
				try { msg = JsonUtility.FromJson<MsgReturnValidatePlayerPurchase>(www.text); } catch (Exception) { }

				if (msg != null && msg.Ret == "OK")
					onOk(productId);
				else
					onError((msg != null && !string.IsNullOrEmpty(msg.Ret)) ? msg.Ret : "BadReply");
				yield break;
			}
			if (attempt >= retries)
			{
				onError(www.error);
				yield break;
			}
		}
	}
}
