/*
 * Shows a button with a quantity badge, dims and grays it when nothing is available, and shows its
 * arrow only while hovered.
 */
using UnityEngine;

public class BlackButton : MonoBehaviour
{
	public UIWidget widget;
	public UISprite icon;
	public UILabel count;
	public UISprite arrow;

	public void SetEnable(bool forcedEnable, int quantity)
	{
		if (quantity == 0)
		{
			count.text = string.Empty;
		}
		else
		{
			count.text = quantity.ToString();
		}
		// A negative quantity still shows its number but gets the dimmed look. forcedEnable keeps
		// a zero-count button bright, with an empty label.
		if (quantity > 0 || forcedEnable)
		{
			widget.alpha = 1;
			count.color = Color.white;
			icon.GrayScale(false);
		}
		else
		{
			widget.alpha = 0.5f;
			count.color = Color.red;
			icon.GrayScale(true);
		}
	}

	private void OnHover(bool isOver)
	{
		arrow.enabled = isOver;
	}

	private void OnDisable()
	{
		arrow.enabled = false;
	}
}
