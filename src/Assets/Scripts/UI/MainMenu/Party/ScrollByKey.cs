using UnityEngine;

// While enabled, scrolls the list that holds this slot so that the slot comes into view when key navigation selects it.
public class ScrollByKey : MonoBehaviour
{
	void OnSelect(bool isSelected)
	{
		if (isSelected && enabled)
		{
			UIPanel panel = GetComponentInParent<UIScrollView>().GetComponent<UIPanel>();
			// Moving the panel by move and its clip offset by -move scrolls the content the way
			// the scroll view does. The slot's local y then sits at the old clip offset.
			float move = panel.clipOffset.y - panel.transform.InverseTransformPoint(transform.position).y;
			panel.transform.localPosition += new Vector3(0f, move, 0f);
			panel.clipOffset -= new Vector2(0f, move);
		}
	}
}
