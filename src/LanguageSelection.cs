using UnityEngine;

/// <summary>
/// Sample script showing how easy it is to implement a drop-down list selection of language.
/// Just attach this script to your UIPopupList and see for yourself.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		// UIPopupList is guaranteed by RequireComponent, so this lookup is not null-checked.
		mList = GetComponent<UIPopupList>();
		UpdateList();

		mList.eventReceiver = gameObject;
		// This must match the method name below, because it is invoked by name.
		mList.functionName = "OnLanguageSelection";
	}

	void UpdateList ()
	{
		if (Localization.instance != null && Localization.instance.languages != null)
		{
			// Null language assets are skipped, so list positions may not match indices in the
			// languages array.
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset asset = Localization.instance.languages[i];
				if (asset != null) mList.items.Add(asset.name);
			}
			mList.selection = Localization.instance.currentLanguage;
		}
	}

	void OnLanguageSelection (string language) { if (Localization.instance != null) Localization.instance.currentLanguage = language; }
}
