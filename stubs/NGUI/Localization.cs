// Stand-in for NGUI 2.x Localization ("key = value" text assets, one per language, under Resources/Localization), UILocalize
// (a label's fixed text by key) and UIRoot (the UI roots the language change is told to).
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	const string Folder = "Localization/";
	const string Fallback = "English";
	static Localization mInstance;

	/// <summary>Language assets wired in a scene, looked up by name before Resources.</summary>
	public TextAsset[] languages;
	readonly Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	string mLanguage;

	/// <summary>Never null: made on an object of its own (kept across scenes) when none exists.</summary>
	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("_Localization");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<Localization>();
			}
			return mInstance;
		}
	}

	void Awake()
	{
		if (mInstance == null) { mInstance = this; DontDestroyOnLoad(gameObject); }
	}

	/// <summary>Setting a language without its own file loads English.</summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			mLanguage = value;
			TextAsset asset = Find(value) ?? Find(Fallback);
			mDictionary.Clear();
			if (asset != null) Read(asset.text);
			UIRoot.Broadcast("OnLocalize", this);
		}
	}

	TextAsset Find(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		if (languages != null)
			foreach (TextAsset a in languages)
				if (a != null && a.name == name) return a;
		TextAsset asset = Resources.Load(Folder + name, typeof(TextAsset)) as TextAsset;
		return asset != null && !string.IsNullOrEmpty(asset.text) ? asset : null;
	}

	void Read(string text)
	{
		foreach (string line in text.Split('\n'))
		{
			if (line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq <= 0) continue;
			mDictionary[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
	}

	/// <summary>The text of the key in the current language (English until one is set); a missing key returns the key.</summary>
	public static string Localize(string key)
	{
		Localization loc = instance;
		if (loc.mLanguage == null) loc.currentLanguage = Fallback;
		string val;
		return key != null && loc.mDictionary.TryGetValue(key, out val) ? val : key;
	}
}

/// <summary>Sets the text of its object's label from the key, when started, when enabled again and when the language changes.</summary>
public class UILocalize : MonoBehaviour
{
	public string key;
	string mLanguage;
	bool mStarted;

	void OnLocalize(Localization loc) { if (mLanguage != loc.currentLanguage) Localize(); }

	void OnEnable() { if (mStarted) Localize(); }

	void Start()
	{
		mStarted = true;
		Localize();
	}

	public void Localize()
	{
		UILabel lbl = GetComponent<UILabel>();
		if (lbl != null) lbl.text = string.IsNullOrEmpty(key) ? "" : Localization.Localize(key);
		mLanguage = Localization.instance.currentLanguage;
	}
}

/// <summary>The root of a UI tree; the roots of the loaded scenes hear what is broadcast to all UI.</summary>
public class UIRoot : MonoBehaviour
{
	static readonly List<UIRoot> mRoots = new List<UIRoot>();

	void Awake() { mRoots.Add(this); }

	void OnDestroy() { mRoots.Remove(this); }

	public static void Broadcast(string funcName, object param)
	{
		foreach (UIRoot root in mRoots.ToArray())
			if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}
