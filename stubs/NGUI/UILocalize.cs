// Stands in for NGUI's UILocalize: sets the UILabel beside it to the text of its key in the selected language.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	[SerializeField] string mKey;
	bool mStarted;

	public string key
	{
		get { return mKey; }
		set { mKey = value; if (mStarted) OnLocalize(); }
	}

	void OnEnable () { if (mStarted) OnLocalize(); }

	void Start () { mStarted = true; OnLocalize(); }

	internal void OnLocalize ()
	{
		UILabel label = GetComponent<UILabel>();
		if (string.IsNullOrEmpty(mKey)) mKey = label.text;
		if (!string.IsNullOrEmpty(mKey)) label.text = Localization.Get(mKey);
	}
}
