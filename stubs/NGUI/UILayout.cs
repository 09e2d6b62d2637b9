// Stands in for NGUI's UIGrid and UITable: Reposition() lays the active children out in order.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	void Start ()
	{
		Reposition();
		enabled = false;
	}

	void Update ()
	{
		Reposition();
		enabled = false;
	}

	// Cells of cellWidth x cellHeight, maxPerLine to a line (0: one line).
	public void Reposition ()
	{
		List<Transform> children = UILayout.ActiveChildren(transform, sorting == Sorting.Alphabetic);
		int x = 0, y = 0;
		foreach (Transform child in children)
		{
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : MonoBehaviour
{
	public enum Sorting { None, Alphabetic }

	public int columns;
	public Sorting sorting = Sorting.None;
	public Vector2 padding;

	bool mReposition;

	// Setting it to true lays the children out again at the next Update.
	public bool repositionNow
	{
		set
		{
			if (!value) return;
			mReposition = true;
			enabled = true;
		}
	}

	void Start ()
	{
		Reposition();
		enabled = false;
	}

	void LateUpdate ()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	// Rows of `columns` children (0: one row) going down, each as wide and high as its widget plus the padding.
	public void Reposition ()
	{
		mReposition = false;
		List<Transform> children = UILayout.ActiveChildren(transform, sorting == Sorting.Alphabetic);
		float x = 0f, y = 0f, rowHeight = 0f;
		int column = 0;
		foreach (Transform child in children)
		{
			// Sizes come only from a UIWidget on the child itself, or 0 without one. NGUI measures
			// the bounds of all widgets under the child.
			UIWidget widget = child.GetComponent<UIWidget>();
			float w = (widget != null ? widget.width : 0) + padding.x * 2f;
			float h = (widget != null ? widget.height : 0) + padding.y * 2f;
			child.localPosition = new Vector3(x + padding.x, y - padding.y, child.localPosition.z);
			x += w;
			rowHeight = Mathf.Max(rowHeight, h);
			if (++column >= columns && columns > 0)
			{
				column = 0;
				x = 0f;
				y -= rowHeight;
				rowHeight = 0f;
			}
		}
	}
}

static class UILayout
{
	public static List<Transform> ActiveChildren (Transform parent, bool byName)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.gameObject.activeSelf) list.Add(child);
		}
		if (byName) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}
}
