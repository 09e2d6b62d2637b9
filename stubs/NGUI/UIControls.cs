// Stands in for NGUI's controls (UIButtonColor, UIButton, UIToggle, UISlider, UIScrollBar, UIPopupList, UIScrollView, UIDragScrollView, UIKeyNavigation).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	UIWidget mWidget;
	Color mDefaultColor;
	State mState;
	bool mInitDone;

	// The colour of the target widget in the normal state.
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) Init();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) Init();
			mDefaultColor = value;
			if (mState == State.Normal && mWidget != null) mWidget.color = value;
		}
	}

	void Init ()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	public void SetState (State state, bool instant)
	{
		if (!mInitDone) Init();
		if (mState == state) return;
		mState = state;
		if (mWidget != null) mWidget.color = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	// Whether the button takes clicks: enabled, with its collider (if it has one) on.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void OnClick ()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIToggle : MonoBehaviour
{
	static List<UIToggle> list = new List<UIToggle>();

	public int group;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value) Set(value);
		}
	}

	void OnEnable () { list.Add(this); }

	void OnDisable () { list.Remove(this); }

	void Start ()
	{
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick ()
	{
		if (enabled && UICamera.currentTouchID != -2) value = !value;
	}

	// Turning one toggle of a group on turns the others of that group off.
	public void Set (bool state, bool notify = true)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
		}
		else if (mIsActive != state)
		{
			if (group != 0 && state)
				foreach (UIToggle other in list.ToArray())
					if (other != this && other.group == group) other.Set(false);
			mIsActive = state;
			if (notify) EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mValue = 1f;
	bool mStarted;

	public float value { get { return mValue; } set { Set(value); } }

	void Start ()
	{
		mStarted = true;
		EventDelegate.Execute(onChange);
	}

	// A click sets the value at the pointer; the host clicks an object in its middle.
	void OnClick () { value = 0.5f; }

	public void Set (float val, bool notify = true)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val) return;
		mValue = val;
		if (mStarted && notify && isActiveAndEnabled) EventDelegate.Execute(onChange);
	}
}

public class UIScrollBar : UISlider
{
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public bool isLocalized;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;

	// Selecting another item runs onChange, with `current` set to this list.
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (value == null) return;
			UIPopupList old = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = old;
		}
	}

	public void Clear () { items.Clear(); }

	public void AddItem (string text) { items.Add(text); }

	GameObject mChild;

	// A click opens the drop-down list, a label for each item named after it (a second click closes it).
	void OnClick ()
	{
		if (mChild != null) { Close(); return; }
		mChild = new GameObject("Drop-down List");
		mChild.transform.SetParent(transform, false);
		foreach (string item in items)
		{
			GameObject g = new GameObject(item);
			g.transform.SetParent(mChild.transform, false);
			g.AddComponent<UILabel>().text = isLocalized ? Localization.Get(item) : item;
			g.AddComponent<Item>().list = this;
		}
	}

	void Close () { Destroy(mChild); mChild = null; }

	// An item of the open list: a click selects it and closes the list.
	class Item : MonoBehaviour
	{
		public UIPopupList list;

		void OnClick () { list.value = name; list.Close(); }
	}
}

public class UIScrollView : MonoBehaviour
{
	UIPanel mPanel;
	Vector3 mStartPosition;
	Vector2 mStartOffset;

	void Awake ()
	{
		mPanel = GetComponent<UIPanel>();
		if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
		mStartPosition = transform.localPosition;
		mStartOffset = mPanel.clipOffset;
	}

	// Scrolls back to the start: the panel to where it began, its clipping with it (not yet awake: it is there).
	public void ResetPosition ()
	{
		if (!isActiveAndEnabled || mPanel == null) return;
		transform.localPosition = mStartPosition;
		mPanel.clipOffset = mStartOffset;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UIKeyNavigation : MonoBehaviour
{
	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;
}
