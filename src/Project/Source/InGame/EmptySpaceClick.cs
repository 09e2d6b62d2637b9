using UnityEngine;

public class EmptySpaceClick : MonoBehaviour
{
	public BattleUI BUI;
	public BattleManager BM;
	public void OnMouseDown()
	{
		bool flag = !UICamera.Raycast(Input.mousePosition) && BM.playerPhase != PLAYERPHASE.TARGET && this.BM.battlePhase == BATTLEPHASE.PLAYERTURN;
		if (flag)
		{
			this.BUI.NGUI_Cancel();
		}
	}
}
