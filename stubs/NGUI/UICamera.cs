// Stands in for NGUI's UICamera: the object under the pointer, the selected object, the current input, and event notification.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static KeyCode currentKey;
	public static int currentTouchID = -100;

	static GameObject mHover;
	static GameObject mSelected;

	public string verticalPanAxisName = "Vertical";

	// The object under the pointer; changing it sends OnHover(false) to the old one and OnHover(true) to the new one.
	public static GameObject hoveredObject
	{
		get { return mHover != null && mHover.activeInHierarchy ? mHover : null; }
		set
		{
			if (mHover == value) return;
			if (mHover != null) Notify(mHover, "OnHover", false);
			mHover = value;
			if (mHover != null) Notify(mHover, "OnHover", true);
		}
	}

	// The object that has the focus; changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			if (mSelected != null) Notify(mSelected, "OnSelect", false);
			mSelected = value;
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	// Whether the pointer is over an interface object.
	public static bool Raycast (Vector3 inPos) { return hoveredObject != null; }

	public static void Notify (GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
