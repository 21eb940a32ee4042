using UnityEngine;

/// <summary>
/// Suit art and store data, indexed by (int)Gadget. The data tables are static so the level loader
/// can read them on its worker thread; the art comes from the inspector arrays of the instance in
/// the current scene, and the getters give a neutral value while there is none.
/// </summary>
public class SuitsAssets : MonoBehaviour
{
	/// <summary>
	/// Saves and level data depend on this order and these names: g_Globals' one-letter suit codes
	/// follow it, saves store the number and levels name suits by name.
	/// </summary>
	public enum Gadget
	{
		None,
		Arrow,
		Bomb,
		Snowball,
		Wings,
		Hook,
		Diving,
		Fire,
		Electric,
		Dragon,
		Unicorn,
		Dino
	}

	// Short product names; "unlock_" + name is also the key of the token price in Billing.g_Tokens.
	public static string[] m_suitIAP = { "suit_classic", "suit_archer", "suit_bomber", "suit_snow", "suit_flying", "suit_ninja",
		"suit_diving", "suit_fire", "suit_electric", "suit_dragon", "suit_unicorn", "suit_dino" };

	// None: bought with tokens. Special: the paid pack ("suit7_all"). Golden: the one-time offers.
	public static SuitTag[] m_suitTags = { SuitTag.Basic, SuitTag.None, SuitTag.None, SuitTag.Special, SuitTag.Special, SuitTag.Special,
		SuitTag.Special, SuitTag.Special, SuitTag.Special, SuitTag.Golden, SuitTag.Golden, SuitTag.Golden };

	// The suit whose levels and endless blocks a suit plays; the power-up versions of a suit are the
	// others that point at it.
	public static Gadget[] m_suitFeatures = { Gadget.None, Gadget.Arrow, Gadget.Bomb, Gadget.Snowball, Gadget.Wings, Gadget.Hook,
		Gadget.Diving, Gadget.Fire, Gadget.Electric, Gadget.Fire, Gadget.Hook, Gadget.Arrow };

	// Blocked suits are not offered; "soon" suits are shown as coming soon. Neither is on the splash.
	public static bool[] m_suitBlocked = new bool[m_suitIAP.Length];
	public static bool[] m_suitSoon = new bool[m_suitIAP.Length];

	public Texture2D[] m_suitBanners;
	public Texture2D[] m_suitIcons;
	public Color[] m_suitColorsFG;
	public Color[] m_suitColorsBG;
	public Rect[] m_suitDetailUVs;

	private static SuitsAssets m_instance;

	void Awake()
	{
		m_instance = this;
	}

	static T Get<T>(System.Func<SuitsAssets, T[]> array, Gadget g, T missing)
	{
		T[] a = (m_instance != null) ? array(m_instance) : null;
		return (a != null && (int)g < a.Length) ? a[(int)g] : missing;
	}

	public static Texture2D GetSuitBanner(Gadget g) { return Get(s => s.m_suitBanners, g, null); }
	public static Texture2D GetSuitIcon(Gadget g) { return Get(s => s.m_suitIcons, g, null); }
	public static Color GetSuitColorFG(Gadget g) { return Get(s => s.m_suitColorsFG, g, Color.white); }
	public static Color GetSuitColorBG(Gadget g) { return Get(s => s.m_suitColorsBG, g, Color.white); }
	public static Rect GetSuitDetailUV(Gadget g) { return Get(s => s.m_suitDetailUVs, g, new Rect(0, 0, 1, 1)); }

	public static string GetSuitName(Gadget g)
	{
		return Localization.Localize("Suits_Name_" + g);
	}

	/// <summary>
	/// The suit whose endless blocks g plays, e.g. Dragon plays the Fire blocks.
	/// </summary>
	public static Gadget GetGadgetAlias(Gadget g)
	{
		return m_suitFeatures[(int)g];
	}
}
