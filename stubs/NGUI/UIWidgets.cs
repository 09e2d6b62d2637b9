// Stands in for NGUI's drawn elements (UIRect, UIWidget, UIBasicSprite, UISprite, UITexture, UILabel, UIPanel, UIFont): they keep their values.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	[SerializeField] Color mColor = Color.white;
	/// <summary>
	/// Plain fields that take any int. NGUI's width and height setters raise values below the
	/// widget's minimum size.
	/// </summary>
	public int width = 100;
	public int height = 100;
	public int depth;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

	// Rounds the position to whole pixels and the scale to one, as NGUI does.
	public virtual void MakePixelPerfect ()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		Vector3 scale = transform.localScale;
		transform.localScale = new Vector3(Mathf.Sign(scale.x), Mathf.Sign(scale.y), 1f);
	}
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	public Flip flip;
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
	public bool isGrayScale;

	// Draws the sprite in grey (true) or in its colours (false).
	public void GrayScale (bool on = true) { isGrayScale = on; }
}

public class UITexture : UIBasicSprite
{
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	public int fontSize = 16;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	// Shows the item that the popup list being changed has selected (an onChange delegate of the list).
	public void SetCurrentSelection ()
	{
		if (UIPopupList.current != null) text = UIPopupList.current.isLocalized ? Localization.Get(UIPopupList.current.value) : UIPopupList.current.value;
	}
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	public Vector2 clipOffset;
	public UIPanel parentPanel;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// Finds the panel above this one again after the transform was moved to another parent.
	public void ParentHasChanged ()
	{
		parentPanel = transform.parent != null ? transform.parent.GetComponentInParent<UIPanel>() : null;
	}
}

public class UIFont : MonoBehaviour
{
	public Font dynamicFont;
}
