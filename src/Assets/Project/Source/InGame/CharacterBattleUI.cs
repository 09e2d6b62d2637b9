using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterBattleUI : MonoBehaviour
{
	[Header("BAR")]
	public HP_Bar HPbar;
	[Header("UI")]
	public GameObject selectBracket;
	public GameObject targetBracket;
	public Transform barPosition;
	public Collider2D chaCollider;
	public float toHit;
	private BattleUI BUI;
	private BattleManager BM;
	private CharacterStats stats;
	private void Awake()
	{
		bool flag = GameManager.Instance != null && GameManager.Instance.gameFlow == GameFlow.Battle;
		if (flag)
		{
			this.BUI = GameObject.Find("BattleManager").GetComponent<BattleUI>();
			this.BM = GameObject.Find("BattleManager").GetComponent<BattleManager>();
		}
		else
		{
			this.chaCollider.enabled = false;
		}
		this.stats = base.GetComponent<CharacterStats>();
	}
	public void OnMouseDown()
	{
		bool flag = !UICamera.Raycast(Input.mousePosition);
		if (flag)
		{
			this.ClickExecute();
		}
	}
	public void ClickExecute()
	{
		if (BM.playerPhase == PLAYERPHASE.WAIT)
		{
			UIManager.Instance.CloseCommandBG(false);
			BUI.GetCharacterData(stats);
			BUI.commandWindow.gameObject.SetActive(false);
			if (BM.playableStats == stats && BM.battlePhase == BATTLEPHASE.PLAYERTURN && !BM.playableStats.freezed && !stats.CheckComa() && stats.cha_State != CHA_STATE.DEAD && !BM.playableStats.confused)
			{
				BUI.CommandButtonsPopup();
			}
			else
			{
				BUI.commandButtons.SetActive(false);
			}
		}
		if (BM.playerPhase == PLAYERPHASE.TARGET && BM.CmC.CheckClickable(stats, BM.playableStats))
		{
			if (BM.CmC.targetRange == TARGETRANGE.MELEE || BM.CmC.targetRange == TARGETRANGE.RANGED)
			{
				if (stats.race != RACE.HUMAN)
				{
					BM.ExecuteCommand(stats);
				}
			}
			if (BM.CmC.targetRange == TARGETRANGE.FRIENDLY)
			{
				if (BM.CmC.targetNumber == TARGETNUMBER.SELF)
				{
					if (BM.playableStats == stats)
					{
						BM.ExecuteCommand(stats);
					}
				}
				else if (stats.race == RACE.HUMAN)
				{
					BM.ExecuteCommand(stats);
				}
			}
			if (BM.CmC.targetRange == TARGETRANGE.ALL)
			{
				BM.ExecuteCommand(stats);
			}
		}
	}
	public void OnMouseEnter()
	{
		bool flag = BM.playerPhase == PLAYERPHASE.TARGET && BM.CmC.CheckClickable(stats, BM.playableStats);
		if (flag)
		{
			BUI.GetCharacterData(stats);
		}
		else
		{
			bool flag2 = BM.playerPhase == PLAYERPHASE.TARGET || BM.playerPhase == PLAYERPHASE.WAIT;
			bool flag3 = flag2;
			if (flag3)
			{
				bool flag4 = UIManager.Instance.controllerID != 0;
				if (flag4)
				{
					BUI.GetCharacterData(stats);
				}
			}
		}
	}
	public void OnMouseExit()
	{
		bool flag = BM != null && GameManager.Instance.gameFlow == GameFlow.Battle;
		if (flag)
		{
			bool flag2 = BM.playerPhase == PLAYERPHASE.TARGET || UIManager.Instance.controllerID != 0;
			bool flag3 = flag2;
			if (flag3)
			{
				List<CharacterStats> chaList = BM.chaList;
				for (int i = 0; i < chaList.Count; i++)
				{
					bool flag4 = chaList[i].ChaBUI.targetBracket != null;
					if (flag4)
					{
						chaList[i].ChaBUI.targetBracket.SetActive(false);
					}
				}
			}
		}
	}
}
