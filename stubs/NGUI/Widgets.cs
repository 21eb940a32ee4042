// Stand-in for NGUI 2.x widgets: UIWidget, UILabel, UISprite, UITexture. They keep their values for the host to read.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = new Color(1f, 1f, 1f, 1f);
	Texture mTexture;

	public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	public float alpha { get { return color.a; } set { color.a = value; } }

	/// <summary>The widget's alpha times the alpha of the panel it belongs to.</summary>
	public float finalAlpha
	{
		get
		{
			UIPanel p = NGUITools.FindInParents<UIPanel>(gameObject);
			return p != null ? color.a * p.alpha : color.a;
		}
	}
}

public class UILabel : UIWidget
{
	string mText = "";
	public Color effectColor = new Color(0f, 0f, 0f, 1f);

	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UISprite : UIWidget
{
	public string spriteName;
	float mFill = 1f;

	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}
