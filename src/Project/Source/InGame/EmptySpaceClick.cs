/*
 * Cancels the battle menu when empty space is clicked on the player turn, except while targeting.
 */
using UnityEngine;

public class EmptySpaceClick : MonoBehaviour
{
	public BattleUI BUI;
	public BattleManager BM;
	public void OnMouseDown()
	{
		if (!UICamera.Raycast(Input.mousePosition) && BM.playerPhase != PLAYERPHASE.TARGET && this.BM.battlePhase == BATTLEPHASE.PLAYERTURN)
		{
			this.BUI.NGUI_Cancel();
		}
	}
}
