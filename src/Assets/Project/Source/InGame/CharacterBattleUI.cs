/*
 * Turns mouse input on a battle character into battle UI actions. A click either shows that
 * character's data and command buttons, or, while a target is being chosen, runs the current
 * command on it. Awake takes BattleUI and BattleManager from the scene object named BattleManager
 * only when the game flow is Battle; otherwise it disables the collider so the character cannot be
 * clicked. Hovering updates the shown character data, and leaving clears target brackets.
 */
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
		if (GameManager.Instance != null && GameManager.Instance.gameFlow == GameFlow.Battle)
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
		// UICamera.Raycast is true when the pointer is over an NGUI widget, so a click on the UI
		// overlay does not also select the character behind it.
		if (!UICamera.Raycast(Input.mousePosition))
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
			// Command buttons open only for the active playable character on the player turn, and
			// only while it is not frozen, in a coma, dead or confused.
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
			// MELEE and RANGED commands accept only non-human characters. FRIENDLY accepts humans,
			// or only the acting character for SELF skills. ALL accepts anyone clickable.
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
		if (BM.playerPhase == PLAYERPHASE.TARGET && BM.CmC.CheckClickable(stats, BM.playableStats))
		{
			BUI.GetCharacterData(stats);
		}
		else
		{
			if (BM.playerPhase == PLAYERPHASE.TARGET || BM.playerPhase == PLAYERPHASE.WAIT)
			{
				// When the target is not clickable, hover updates the data panel only if
				// controllerID is nonzero.
				if (UIManager.Instance.controllerID != 0)
				{
					BUI.GetCharacterData(stats);
				}
			}
		}
	}
	public void OnMouseExit()
	{
		if (BM != null && GameManager.Instance.gameFlow == GameFlow.Battle)
		{
			// Leaving one character hides the target bracket on every character in BM.chaList, not
			// just this one.
			if (BM.playerPhase == PLAYERPHASE.TARGET || UIManager.Instance.controllerID != 0)
			{
				List<CharacterStats> chaList = BM.chaList;
				for (int i = 0; i < chaList.Count; i++)
				{
					if (chaList[i].ChaBUI.targetBracket != null)
					{
						chaList[i].ChaBUI.targetBracket.SetActive(false);
					}
				}
			}
		}
	}
}
