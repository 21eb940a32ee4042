// Stand-in for NGUI 2.x interaction components: UIButton, UIButtonMessage, UICheckbox, UIPopupList, UICamera.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color defaultColor = new Color(1f, 1f, 1f, 1f);
	public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	bool mEnabled = true;

	/// <summary>A disabled button takes no clicks (NGUI turns its collider off).</summary>
	public bool isEnabled { get { return mEnabled; } set { mEnabled = value; UpdateColor(value, false); } }

	public void UpdateColor(bool shouldBeEnabled, bool immediate) { SetColor(shouldBeEnabled ? defaultColor : disabledColor); }

	public void OnPress(bool isPressed) { if (enabled && mEnabled) SetColor(isPressed ? pressed : defaultColor); }

	void SetColor(Color c)
	{
		UIWidget w = (tweenTarget != null ? tweenTarget : gameObject).GetComponentInChildren<UIWidget>();
		if (w != null) w.color = c;
	}
}

/// <summary>Sends functionName to target (or to its own object when target is null), with its own GameObject as the argument.</summary>
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnPress, OnRelease }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnClick() { if (trigger == Trigger.OnClick) Send(); }

	void OnPress(bool isPressed) { if (isPressed ? trigger == Trigger.OnPress : trigger == Trigger.OnRelease) Send(); }

	void Send()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		UIButton button = GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>Toggles on click; a change of state sends functionName(bool) to eventReceiver (or its own object).</summary>
public class UICheckbox : MonoBehaviour
{
	public bool startsChecked = true;
	public GameObject eventReceiver;
	public string functionName;
	bool mChecked = true;
	bool mStarted;

	public bool isChecked { get { return mChecked; } set { Set(value); } }

	void Start()
	{
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	void OnClick() { if (enabled) isChecked = !isChecked; }

	void Set(bool state)
	{
		if (!mStarted) { mChecked = startsChecked = state; return; }
		if (mChecked == state) return;
		mChecked = state;
		if (!string.IsNullOrEmpty(functionName))
			(eventReceiver != null ? eventReceiver : gameObject).SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>Setting a new selection sends functionName(selection) to eventReceiver.</summary>
public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	string mSelection;

	public string selection
	{
		get { return mSelection; }
		set
		{
			if (mSelection == value) return;
			mSelection = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UICamera : MonoBehaviour
{
	/// <summary>The camera of the last UICamera that woke up (NGUI: the one handling the current event).</summary>
	public static Camera currentCamera;
	/// <summary>Touch frames to ignore (a local edit of NGUI); kept as a value.</summary>
	public int ignoreTouchFrames;

	void Awake() { currentCamera = GetComponent<Camera>(); }
}
