/*
 * A menu entry that shows its arrow on hover and, when chosen, runs one of its events picked at
 * random.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChoiceSlot : MonoBehaviour
{
	public UISprite arrow;
	public List<EventDelegate> choiceEvent;

	private void OnHover(bool isOver)
	{
		arrow.enabled = isOver;
	}

    private void OnDisable()
    {
		arrow.enabled = false;
    }

    public void NGUI_RunChoice()
    {
		if (choiceEvent.Count > 0)
		{
			choiceEvent[Random.Range(0, choiceEvent.Count)].Execute();
		}
	}
}
