/*
 * A top-level battle menu entry built on CommandButton. OnEnable picks the skill it stands for
 * from the acting character: ATTACK takes skill 0, and DEFENSE takes defenses[1] if a passive
 * upgrades to it, otherwise defenses[0]. ULTIMATE shows itself only when CheckHeroLevel(4) passes.
 * An entry with an ultimate gauge shows GameManager.ultimate out of 100 and lights up only when
 * the gauge is full.
 */
using UnityEngine;
using Rewired;

public class CommandMenu : CommandButton
{
	public UILabel text;
	public COMMAND command;
	public UIGrid grid;
	public UISlider ultGauge;
	public TweenScale ultIconTween;
	public override void OnHover(bool isOver)
	{
		base.OnHover(isOver);
		if (isOver)
		{
			// Records this entry as BattleUI.lastMenu.
			BattleManager.Instance.BUI.lastMenu = this;
			this.text.color = Color.black;
		}
		else
		{
			this.text.color = Color.white;
		}
	}
	/// <summary>
	/// Does not call base.OnEnable, so menu entries skip RenewCostText.
	/// </summary>
	public override void OnEnable()
	{
		switch (this.command)
		{
		case COMMAND.ATTACK:
			if (this.BM.playableStats != null)
			{
				this.skill = this.BM.playableStats.skills[0];
			}
			break;
		case COMMAND.DEFENSE:
			if (this.BM.playableStats != null)
			{
				this.skill = this.commandWindow.defenses[0];
				for (int i = 0; i < BM.playableStats.passives.Count; i++)
				{
					if (this.BM.playableStats.passives[i].upgradeSkill == this.commandWindow.defenses[1])
					{
						this.skill = this.commandWindow.defenses[1];
						break;
					}
				}
				this.icon.spriteName = this.skill.skillName;
				this.skillName.text = Localization.Get(this.skill.skillName, true);
			}
			break;
		case COMMAND.ULTIMATE:
			if (this.BM.playerList.Count > 0)
			{
				if (BM.CheckHeroLevel(4))
				{
					this.gameObject.SetActive(true);
				}
				else
				{
					this.gameObject.SetActive(false);
				}
				this.grid.Reposition();
			}
			break;
		}
		this.owner = this.BM.playableStats;
		if (this.ultGauge != null)
		{
			// For example, ultimate 50 gives 0.5, which is grey with no tween; 100 gives exactly
			// 1, which lights up.
			this.ultGauge.value = GameManager.Instance.ultimate / 100f;
			if (this.ultGauge.value == 1f)
			{
				this.icon.color = Color.white;
				this.skillName.color = Color.white;
				this.ultIconTween.enabled = true;
			}
			else
			{
				this.icon.color = Color.gray;
				this.skillName.color = Color.gray;
				this.ultIconTween.enabled = false;
			}
		}
	}
	public override void OnDisable()
	{
		base.OnDisable();
		this.text.color = Color.white;
	}
	public void NGUI_OpenCommandWindow()
	{
		this.commandWindow.Initialize(this.command, null);
		BattleManager.Instance.BUI.commandButtons.gameObject.SetActive(false);
		SoundManager.Instance.PlaySound("ButtonClick");
	}
	public void NGUI_OpenInventory()
	{
		UIManager.Instance.inventory.openedTab = ITEMTYPE.CONSUMABLE;
		UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[1], true);
	}
}
