/*
 * Static billing layer between the game, the in-app purchase manager (ManagerIAP) and the save
 * data. Purchases and restores go through ManagerIAP, and each transaction it returns is checked
 * by Billing.instance.ValidatePlayerPurchase, then confirmed or cancelled and logged to analytics.
 * m_waitingResponse allows only one purchase or restore request at a time, and m_lastResult keeps
 * the outcome of the latest one. OnPurchased turns a store product id into a short item id with
 * GetMainIdIAP and grants it through GiveItem, while ExchangeItem spends in-game tokens instead of
 * money. The currency helpers parse and format localized price strings.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Purchasing;

public static class g_BillingData
{
	/// <summary>
	/// Makes Start run its installer check only once, however often it is called.
	/// </summary>
	static bool m_started = false;
	/// <summary>
	/// Set when PurchaseItem or RestorePurchases starts a request and cleared in its completion
	/// callbacks; while it is set, new requests are refused.
	/// </summary>
	static bool m_waitingResponse = false;
	/// <summary>
	/// Outcome of the latest purchase or restore; each new request resets it to false before the
	/// store answers.
	/// </summary>
	static bool	m_lastResult = false;
	/// <summary>
	/// True when the installer name does not contain the Google Play store package. While it is
	/// true, IsPayer always returns false. It keeps its default of false until Start has run.
	/// </summary>
	static bool m_Unofficial = false;

	public static void Start()
	{
		if (m_started == true)
		{
			return;
		}

		m_started = true;

		// The installer name is lowercased first, so a difference in letter case still counts as a
		// Play install.
		m_Unofficial = (Application.installerName.ToLower().Contains("com.android.vending") == false);
	}

	public static bool IsAwaitingResponse()
	{
		return m_waitingResponse;
	}

	public static bool GetLastResult()
	{
		return m_lastResult;
	}

	public static string GetPurchaseItemPrice(string id)
	{
		// With no IAP manager instance, the price falls back to a bare "$".
		if (ManagerIAP.instance != null)
		{
			return ManagerIAP.instance.GetProductPriceByName(id);
		}
		return "$";
	}

	public static string GetPurchaseItemDiscount(string id)
	{
		string str;

		// Discount text is stored in Billing.g_IAPP under the item id plus "_off", so "tokens1" is
		// looked up as "tokens1_off". An id without that entry gives an empty string.
		if (Billing.g_IAPP.TryGetValue(id + "_off", out str))
		{
			return str;
		}
		return string.Empty;
	}

	public static bool IsPayer()
	{
		// A player counts as a payer only on an official install, and only with purchased tokens,
		// infinite lives or at least one purchased suit.
		if (m_Unofficial == false)
		{
			// In-app payments
			{
				// Tokens pack
				if (g_SaveData.m_curPlayer.GetPurchasedTokens() > 0)
				{
					return true;
				}

				// Unlimited lives
				if (g_SaveData.m_game.HasInfiniteLives() == true)
				{
					return true;
				}

				// All Suits Pack
				if (g_SaveData.m_game.CountPurchasedSuits() > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	public static bool IsUnofficial()
	{
		return m_Unofficial;
	}

	public static void InitializeIAP()
	{
		// ManagerIAP.instance is used without a null check, so this must run after the manager
		// exists.
		ManagerIAP kassaIAApp = ManagerIAP.instance;

		// Handler for transactions that ManagerIAP.Initialize hands over outside an explicit
		// PurchaseItem call. It validates each one, then confirms or cancels it. It grants nothing
		// itself and never touches m_waitingResponse or m_lastResult.
		kassaIAApp.Initialize((string purchasingProductId, bool isDuplicate, string receipt, string transactionId) => {
			Debug.Log("Restore verify: " + purchasingProductId);

			Billing.instance.ValidatePlayerPurchase(purchasingProductId, receipt, transactionId, isDuplicate, 
			(string validatedProductId) => {
				Debug.Log("Restore verify OK: " + validatedProductId);

				ManagerIAP.instance.ConfirmPurchase();

				if (GoogleAnalyticsV4.instance)
				{
					GoogleAnalyticsV4.instance.LogEvent("IAP", "Restored", validatedProductId, 1);
				}
			}, 
			(string errorCode) => {
				Debug.Log("Restore verify ERROR: " + errorCode);

				ManagerIAP.instance.CancelPurchase();

				if (GoogleAnalyticsV4.instance)
				{
					GoogleAnalyticsV4.instance.LogEvent("IAP", "NotRestored", purchasingProductId, 1);
				}
			}, 3, string.Empty);
			return true;
		});
	}

	public static bool PurchaseItem(string productId, PurchaseResultOk callbackOk, PurchaseResultError callbackError)
	{
		// A request is refused while another is pending or before the manager exists. The error
		// text tells the two cases apart.
		if (m_waitingResponse || ManagerIAP.instance == null)
		{
			if (callbackError != null)
			{
				callbackError(m_waitingResponse ? "WaitingResponse" : "NotInitialized");
			}

			return false;
		}

		// The flag is set before PurchaseProduct is called, so a second call made before any
		// callback fires is rejected with "WaitingResponse".
		m_waitingResponse = true;
		m_lastResult = false;

		if (GoogleAnalyticsV4.instance)
		{
			GoogleAnalyticsV4.instance.LogEvent("IAP", "Start", productId, 1);
		}

		// The store callback does not finish the purchase. It passes the receipt to server
		// validation, and the purchase completes only in one of the two validation callbacks.
		ManagerIAP.instance.PurchaseProduct(productId, (string purchasingProductId, bool isDuplicate, string receipt, string transactionId) => {
			Debug.Log("Transaction processing: " + transactionId + " / IsDuplicate: " + isDuplicate);

			Billing.instance.ValidatePlayerPurchase(purchasingProductId, receipt, transactionId, isDuplicate, 
			(string validatedProductId) => {
				Debug.Log("Transaction ok: " + transactionId);

				ManagerIAP.instance.ConfirmPurchase();

				if (GoogleAnalyticsV4.instance)
				{
					GoogleAnalyticsV4.instance.LogEvent("IAP", "Done", validatedProductId, 1);
				}

				// Both flags are cleared before callbackOk runs, so the callback can start another
				// purchase without being refused.
				m_waitingResponse = false;
				m_lastResult = true;

				// callbackOk and callbackError are called here without a null check, unlike the
				// refusal path above, so both must be non-null whenever a purchase actually
				// starts.
				callbackOk(validatedProductId, isDuplicate, receipt, transactionId);
			}, 
			(string errorCode) => {
				Debug.Log("Transaction error: " + errorCode);

				// When validation fails, the pending transaction is cancelled rather than
				// confirmed, and nothing is granted.
				ManagerIAP.instance.CancelPurchase();

				if (GoogleAnalyticsV4.instance)
				{
					GoogleAnalyticsV4.instance.LogEvent("IAP", "Cancelled", purchasingProductId, 1);
				}

				// Show failure
				m_waitingResponse = false;
				m_lastResult = false;

				callbackError(errorCode);
			}, 3, string.Empty);
			return true;
		}, (string errorCode) => {
			m_waitingResponse = false;
			m_lastResult = false;
			
			callbackError(errorCode);
		});

		// True means only that the request was started. The real result arrives later through the
		// callbacks and m_lastResult.
		return true;
	}

	public static bool RestorePurchases(RestorePurchasesResult callbackResult)
	{
		// Refused the same way as PurchaseItem, but the caller only gets false, with no reason
		// given.
		if (m_waitingResponse || ManagerIAP.instance == null)
		{
			if (callbackResult != null)
			{
				callbackResult(false);
			}

			return false;
		}

		m_waitingResponse = true;
		m_lastResult = false;

		// Completion callback for the restore as a whole. Its status becomes m_lastResult and
		// releases the pending flag.
		ManagerIAP.instance.RestorePurchases((bool status) => {
			Debug.Log("Transactions restored: " + status);

			if (GoogleAnalyticsV4.instance)
			{
				GoogleAnalyticsV4.instance.LogEvent("IAP", "RestorePurchases", status ? "Ok" : "Error", 1);
			}

			m_waitingResponse = false;
			m_lastResult = status;

			if (callbackResult != null)
			{
				callbackResult(status);
			}
		}, (string purchasingProductId, bool isDuplicate, string receipt, string transactionId) => {
			Debug.Log("Restore verify: " + purchasingProductId + " / IsDuplicate: " + isDuplicate);

			Billing.instance.ValidatePlayerPurchase(purchasingProductId, receipt, transactionId, isDuplicate, 
			(string validatedProductId) => {
				Debug.Log("Restore verify OK: " + validatedProductId);

				ManagerIAP.instance.ConfirmPurchase();

				if (GoogleAnalyticsV4.instance)
				{
					GoogleAnalyticsV4.instance.LogEvent("IAP", "Restored", validatedProductId, 1);
				}
			}, 
			(string errorCode) => {
				Debug.Log("Restore verify ERROR: " + errorCode);

				ManagerIAP.instance.CancelPurchase();

				if (GoogleAnalyticsV4.instance)
				{
					GoogleAnalyticsV4.instance.LogEvent("IAP", "NotRestored", purchasingProductId, 1);
				}
			}, 3, string.Empty);
			return true;
		}, (string errorCode) => {
			Debug.Log("Transactions restored: " + errorCode);

			if (GoogleAnalyticsV4.instance)
			{
				GoogleAnalyticsV4.instance.LogEvent("IAP", "RestorePurchases", "Error", 1);
			}
		});

		return true;
	}

	public static string GetMainIdIAP(string fullId)
	{
		// The short item id is the last non-empty dot-separated segment: "com.game.tokens1" gives
		// "tokens1", "a.b." gives "b", and an empty string or "..." gives an empty string.
		string[] parts = fullId.Split(new char[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries);
		return (parts.Length > 0) ? parts[parts.Length - 1] : string.Empty;
	}	

	public static bool ExchangeItem(string id, bool fakeExchange = false)
	{
		int requiredTokens = 0;
		
		// Token prices come from Billing.g_Tokens, and an id without a price is refused before any
		// other check.
		if (Billing.g_Tokens.TryGetValue(id, out requiredTokens) == false)
		{
			return false;
		}
		
		// fakeExchange skips the balance and price checks and is passed on to SuitUnlock. The
		// non-suit cases below still deduct tokens either way.
		if (fakeExchange == false)
		{
			// A price of zero or less is refused, as is a balance below the price. For example, 5
			// tokens against a price of 8 returns false.
			if (g_SaveData.m_curPlayer.GetTokens() < requiredTokens || requiredTokens <= 0)
			{
				return false;
			}
		}
		
		// Suit ids are matched as "unlock_" plus the SuitsAssets.m_suitIAP entry at each Gadget
		// value. If SuitUnlock returns false, the loop continues, and the id usually ends at the
		// final return false.
		foreach (Gadget gadId in System.Enum.GetValues(typeof(Gadget)))
		{
			if (id == "unlock_" + SuitsAssets.m_suitIAP[(int)gadId] && g_SaveData.m_curPlayer.SuitUnlock(gadId, fakeExchange) == true)
			{
				g_SaveData.Save();
				return true;
			}
		}
		
		switch (id)
		{
			case "extra_life":
			case "continue":
				// These two ids only deduct tokens and save. No other game state changes here.
				g_SaveData.m_curPlayer.DecTokens(requiredTokens);
				g_SaveData.Save();
				return true;
			// stickers
			case "stickers_1":
				// The four sticker ids read m_stickerAmount at indices 0 to 3, in the order
				// stickers_1, _5, _10 and _20.
				g_SaveData.m_curPlayer.BuyStickerPack(g_Globals.m_stickerAmount[0]);
				g_SaveData.m_curPlayer.DecTokens(requiredTokens);
				g_SaveData.Save();
				return true;
			case "stickers_5":
				g_SaveData.m_curPlayer.BuyStickerPack(g_Globals.m_stickerAmount[1]);
				g_SaveData.m_curPlayer.DecTokens(requiredTokens);
				g_SaveData.Save();
				return true;
			case "stickers_10":
				g_SaveData.m_curPlayer.BuyStickerPack(g_Globals.m_stickerAmount[2]);
				g_SaveData.m_curPlayer.DecTokens(requiredTokens);
				g_SaveData.Save();
				return true;
			case "stickers_20":
				g_SaveData.m_curPlayer.BuyStickerPack(g_Globals.m_stickerAmount[3]);
				g_SaveData.m_curPlayer.DecTokens(requiredTokens);
				g_SaveData.Save();
				return true;
		}
		
		return false;
	}


	public static float CurrencyToFloat(string c)
	{
		// Keeps only digits and a decimal point. A ',' or '.' survives as '.' only when it sits
		// among the last four characters (i >= Length - 4); earlier separators are dropped as
		// thousands marks. For example, "$1,299.99" has Length 9: the ',' at index 2 is dropped
		// and the '.' at index 6 is kept, giving 1299.99. "€4,99" gives 4.99.
		string cleaned = string.Empty;

		// Remove currency
		for (var i = 0; i < c.Length; i++)
		{
			if (c[i] == ',' || c[i] == '.')
			{
				if (i >= c.Length - 4)
				{
					cleaned += '.';
				}
			}
			else if (c[i] >= '0' && c[i] <= '9')
			{
				cleaned += c[i];
			}
		}

		// A string with no digits and no separators returns 0.
		if (cleaned.Length > 0)
		{
			return float.Parse(cleaned);
		}
		return 0f;
	}

	public static string GetCurrencySymbol(string c)
	{
		string cleaned = string.Empty;
		
		// Copies characters up to the first digit, spaces included: "US$ 4.99" gives "US$ ". A
		// symbol placed after the amount, as in "4,99 €", gives an empty string.
		for (var i = 0; i < c.Length; i++)
		{
			if (c[i] >= '0' && c[i] <= '9')
			{
				break;
			}

			cleaned += c[i];
		}

		return cleaned;
	}

	public static string CurrencyToString(float c)
	{
		// "#,#.00#" adds grouping and two or three decimals, so 1234.5 becomes "1,234.50".
		string val = c.ToString("#,#.00#");

		// The swap runs only when the current language's group separator is not ','. The '@'
		// placeholder keeps the two replacements from overwriting each other, so with '.' for
		// grouping and ',' for decimals, "1,234.50" becomes "1.234,50".
		if (g_Globals.m_languageNumberSep[g_SaveData.m_game.GetLanguageIndex()] != ',')
		{
			// Swap number-decimal separator
			val = val.Replace(',', '@');
			val = val.Replace('.', g_Globals.m_languageDecimalSep[g_SaveData.m_game.GetLanguageIndex()]);
			val = val.Replace('@', g_Globals.m_languageNumberSep[g_SaveData.m_game.GetLanguageIndex()]);
		}

		return val;
	}

	public static bool HasItem(string idMain)
	{
		// Reports whether an item is already owned. Repeatable packs (tokens1 to tokens4,
		// promo2_happy) and unknown ids always return false. The numbered "suitN_" ids and the
		// plain "suit_" ids check the same gadgets.
		switch (idMain)
		{
			case "suit1_flying":
				return (g_SaveData.m_game.GetSuitState(Gadget.Wings) != SuitState.Locked);
			case "suit2_snow":
				return (g_SaveData.m_game.GetSuitState(Gadget.Snowball) != SuitState.Locked);
			case "suit3_dive":
				return (g_SaveData.m_game.GetSuitState(Gadget.Diving) != SuitState.Locked);
			case "suit4_ninja":
				return (g_SaveData.m_game.GetSuitState(Gadget.Hook) != SuitState.Locked);
			case "suit5_electric":
				return (g_SaveData.m_game.GetSuitState(Gadget.Electric) != SuitState.Locked);
			case "suit6_fire":
				return (g_SaveData.m_game.GetSuitState(Gadget.Fire) != SuitState.Locked);
			case "suit7_all":
				return g_SaveData.m_game.isAllSuitsUnlocked(SuitTag.Special);
			case "extra_energy":
				return g_SaveData.m_game.HasExtraEnergy();
			case "extra_lives":
				return g_SaveData.m_game.HasExtraLives();
			case "faster_refill":
				return g_SaveData.m_game.HasFasterRefill();
			case "health_bundle":
				// The bundle counts as owned only when all three of its parts are owned.
				return (g_SaveData.m_game.HasExtraEnergy() && g_SaveData.m_game.HasExtraLives() && g_SaveData.m_game.HasFasterRefill());
			case "promo1_mega":
				return g_SaveData.m_game.isAllSuitsUnlocked(SuitTag.Special);
			case "promo2_happy":
				return false; // repeated purchase
			case "suit_archer":
				return (g_SaveData.m_game.GetSuitState(Gadget.Arrow) != SuitState.Locked);
			case "suit_bomber":
				return (g_SaveData.m_game.GetSuitState(Gadget.Bomb) != SuitState.Locked);
			case "suit_flying":
				return (g_SaveData.m_game.GetSuitState(Gadget.Wings) != SuitState.Locked);
			case "suit_snow":
				return (g_SaveData.m_game.GetSuitState(Gadget.Snowball) != SuitState.Locked);
			case "suit_diving":
				return (g_SaveData.m_game.GetSuitState(Gadget.Diving) != SuitState.Locked);
			case "suit_ninja":
				return (g_SaveData.m_game.GetSuitState(Gadget.Hook) != SuitState.Locked);
			case "suit_electric":
				return (g_SaveData.m_game.GetSuitState(Gadget.Electric) != SuitState.Locked);
			case "suit_fire":
				return (g_SaveData.m_game.GetSuitState(Gadget.Fire) != SuitState.Locked);
			case "suit_dragon":
				return (g_SaveData.m_game.GetSuitState(Gadget.Dragon) != SuitState.Locked);
			case "suit_unicorn":
				return (g_SaveData.m_game.GetSuitState(Gadget.Unicorn) != SuitState.Locked);
			case "suit_dino":
				return (g_SaveData.m_game.GetSuitState(Gadget.Dino) != SuitState.Locked);
			case "infinite_lives":
				return (g_SaveData.m_game.HasInfiniteLives());
			case "tokens1":
				return false; // repeated purchase
			case "tokens2":
				return false; // repeated purchase
			case "tokens3":
				return false; // repeated purchase
			case "tokens4":
				return false; // repeated purchase
			case "promo_special":
			case "promo_special_xperia":
				return (g_SaveData.m_game.HasInfiniteLives() && g_SaveData.m_game.isAllSuitsUnlocked(SuitTag.Special));
			case "one_time_dragon":
				return g_SaveData.m_game.GetSuitState(Gadget.Dragon) != SuitState.Locked;
			case "one_time_unicorn":
				return g_SaveData.m_game.GetSuitState(Gadget.Unicorn) != SuitState.Locked;
			case "one_time_dino":
				return g_SaveData.m_game.GetSuitState(Gadget.Dino) != SuitState.Locked;
		}

		return false;
	}

	public static bool GiveItem(string idMain, bool save = true)
	{
		// Applies a purchased item to the save data and saves unless save is false. It returns
		// true for every recognised id, even a one-time promo that grants nothing because it is
		// already owned, and false only for unknown ids.
		switch (idMain)
		{
			case "suit1_flying":
				g_SaveData.m_game.SuitPurchase(Gadget.Wings, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit2_snow":
				g_SaveData.m_game.SuitPurchase(Gadget.Snowball, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit3_dive":
				g_SaveData.m_game.SuitPurchase(Gadget.Diving, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit4_ninja":
				g_SaveData.m_game.SuitPurchase(Gadget.Hook, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit5_electric":
				g_SaveData.m_game.SuitPurchase(Gadget.Electric, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit6_fire":
				g_SaveData.m_game.SuitPurchase(Gadget.Fire, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit7_all":
				g_SaveData.m_game.SuitPurchaseAll(SuitTag.Special);
				if (save == true) g_SaveData.Save();
				break;
			case "extra_energy":
				g_SaveData.m_game.BuyExtraEnergy();
				if (save == true) g_SaveData.Save();
				break;
			case "extra_lives":
				g_SaveData.m_game.BuyExtraLives();
				if (save == true) g_SaveData.Save();
				break;
			case "faster_refill":
				g_SaveData.m_game.BuyFasterRefill();
				if (save == true) g_SaveData.Save();
				break;
			case "health_bundle":
				g_SaveData.m_game.BuyExtraEnergy();
				g_SaveData.m_game.BuyExtraLives();
				g_SaveData.m_game.BuyFasterRefill();
				if (save == true) g_SaveData.Save();
				break;
			case "promo1_mega":
				// Handle purchase only once
				if (g_SaveData.m_game.isAllSuitsUnlocked(SuitTag.Special) == false)
				{
					// Bonus!
					g_SaveData.m_game.SuitPurchaseAll(SuitTag.Special);
					g_SaveData.m_curPlayer.AddTokensPaid(200);
					if (save == true) g_SaveData.Save();
				}
				break;
			case "promo2_happy":
				// Repeated purchase

				// Bonus!
				g_SaveData.m_curPlayer.AddTokensPaid(750);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_archer":
				g_SaveData.m_game.SuitPurchase(Gadget.Arrow, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_bomber":
				g_SaveData.m_game.SuitPurchase(Gadget.Bomb, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_flying":
				g_SaveData.m_game.SuitPurchase(Gadget.Wings, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_snow":
				g_SaveData.m_game.SuitPurchase(Gadget.Snowball, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_diving":
				g_SaveData.m_game.SuitPurchase(Gadget.Diving, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_ninja":
				g_SaveData.m_game.SuitPurchase(Gadget.Hook, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_electric":
				g_SaveData.m_game.SuitPurchase(Gadget.Electric, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_fire":
				g_SaveData.m_game.SuitPurchase(Gadget.Fire, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_dragon":
				g_SaveData.m_game.SuitPurchase(Gadget.Dragon, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_unicorn":
				g_SaveData.m_game.SuitPurchase(Gadget.Unicorn, true);
				if (save == true) g_SaveData.Save();
				break;
			case "suit_dino":
				g_SaveData.m_game.SuitPurchase(Gadget.Dino, true);
				if (save == true) g_SaveData.Save();
				break;
			case "infinite_lives":
				g_SaveData.m_game.BuyInfiniteLives();
				if (save == true) g_SaveData.Save();
				break;
			case "tokens1":
				// Token packs take their base amount from m_tokenAmount at indices 0 to 3,
				// adjusted by GetTokensPromoBoost before it is added.
				g_SaveData.m_curPlayer.AddTokensPaid(g_Globals.GetTokensPromoBoost(g_Globals.m_tokenAmount[0]));
				if (save == true) g_SaveData.Save();
				break;
			case "tokens2":
				g_SaveData.m_curPlayer.AddTokensPaid(g_Globals.GetTokensPromoBoost(g_Globals.m_tokenAmount[1]));
				if (save == true) g_SaveData.Save();
				break;
			case "tokens3":
				g_SaveData.m_curPlayer.AddTokensPaid(g_Globals.GetTokensPromoBoost(g_Globals.m_tokenAmount[2]));
				if (save == true) g_SaveData.Save();
				break;
			case "tokens4":
				g_SaveData.m_curPlayer.AddTokensPaid(g_Globals.GetTokensPromoBoost(g_Globals.m_tokenAmount[3]));
				if (save == true) g_SaveData.Save();
				break;
			case "promo_special":
			case "promo_special_xperia":
				// Infinite lives are granted on every delivery, but the suits, tokens and stickers
				// only once. When everything is already unlocked, the infinite lives are not saved
				// here even when save is true.
				g_SaveData.m_game.BuyInfiniteLives();

				// Handle purchase only once
				if (g_SaveData.m_game.isAllSuitsUnlocked(SuitTag.Special) == false)
				{
					// Bonus!
					g_SaveData.m_game.SuitPurchaseAll(SuitTag.Special);
					g_SaveData.m_curPlayer.AddTokensPaid(120);
					g_SaveData.m_curPlayer.BuyStickerPack(10);
					if (save == true) g_SaveData.Save();
				}
				break;
			case "one_time_dragon":
				// The suit and its 400 tokens are granted only while the suit is locked. Otherwise
				// nothing changes and true is still returned.
				if (g_SaveData.m_game.GetSuitState(Gadget.Dragon) == SuitState.Locked)
				{
					// Add funds pack
					g_SaveData.m_game.SuitPurchase(Gadget.Dragon, true);
					g_SaveData.m_curPlayer.AddTokensPaid(400);
					if (save == true) g_SaveData.Save();
				}
				break;
			case "one_time_unicorn":
				if (g_SaveData.m_game.GetSuitState(Gadget.Unicorn) == SuitState.Locked)
				{
					// Add funds pack
					g_SaveData.m_game.SuitPurchase(Gadget.Unicorn, true);
					g_SaveData.m_curPlayer.AddTokensPaid(400);
					if (save == true) g_SaveData.Save();
				}
				break;
			case "one_time_dino":
				if (g_SaveData.m_game.GetSuitState(Gadget.Dino) == SuitState.Locked)
				{
					// Add funds pack
					g_SaveData.m_game.SuitPurchase(Gadget.Dino, true);
					g_SaveData.m_curPlayer.AddTokensPaid(400);
					if (save == true) g_SaveData.Save();
				}
				break;
			default:
				return false;
		}

		return true;
	}

	public static bool OnPurchased(Product p)
	{
		Console.Log("Purchase OK: " + p.definition.id + " (" + p.metadata.localizedTitle + ")");
		Console.Log("Receipt: " + p.receipt + " (" + p.metadata.isoCurrencyCode + " / " + p.metadata.localizedPriceString + ")");

		var itemId = GetMainIdIAP(p.definition.id);

		// Libring and Google Analytics get a price parsed from the localized price string by
		// CurrencyToFloat, while the Facebook call below gets metadata.localizedPrice directly.
		Libring.LogIAP(p.definition.id, CurrencyToFloat(p.metadata.localizedPriceString).ToString(), p.metadata.isoCurrencyCode);

		if (GoogleAnalyticsV4.instance)
		{
			GoogleAnalyticsV4.instance.LogItem(p.transactionID, p.metadata.localizedTitle, itemId, "IAP", CurrencyToFloat(p.metadata.localizedPriceString), 1);
			GoogleAnalyticsV4.instance.LogTransaction(p.transactionID, "IAP", CurrencyToFloat(p.metadata.localizedPriceString), 0.0f, 0.0f);
		}

		// Report the purchase with its price in the local currency
		Facebook.Unity.FB.LogPurchase(
			p.metadata.localizedPrice, 
			p.metadata.isoCurrencyCode, 
			new Dictionary<string, object>
		    {
				{"id", p.definition.id}, 
				{"type", itemId}, 
				{"currency", p.metadata.isoCurrencyCode}, 
				{"revenue", CurrencyToFloat(p.metadata.localizedPriceString).ToString()}, 
				{"quantity", "1"}, 
				{"version", "4.0"}
			}
		);

		// The item is granted only after all reporting calls, and GiveItem's result becomes the
		// return value, so an unknown product id returns false after it has already been reported.
		return GiveItem(itemId);
	}	
}
