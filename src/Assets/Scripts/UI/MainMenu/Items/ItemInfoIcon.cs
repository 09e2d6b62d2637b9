/*
 * An item icon whose hover and tween do nothing, so it opens no info window.
 */
using UnityEngine;

public class ItemInfoIcon : ItemIcon
{
	public override void OnHover(bool isOver)
	{
		
	}

	public override void RunTween()
	{
		
	}
}
