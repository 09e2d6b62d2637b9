/*
 * One skill button, used in the battle command list or the dungeon menu. Initialize binds an owner
 * and a skill and fills the icon, name and cost label. In battle, OnEnable checks the skill's
 * condition again and greys the button with a reason when the skill cannot be used. MakeCommand
 * handles a click: in battle it opens a sub-list for skills with a skillSet, or builds the command
 * and starts targeting. In the dungeon it builds the command through GameManager. A failed check
 * shows an error keyed by the cost field.
 */
using UnityEngine;
using Rewired;

public class CommandButton : MonoBehaviour
{
	/// <summary>
	/// Looked up only when the flow is Battle and null otherwise, which RenewCostText checks.
	/// </summary>
	protected BattleManager BM;
	public UILabel costText;
	/// <summary>
	/// Read by ShowCostErrorMessage and ShowCostTextOnIcon to pick the message; the condition
	/// checks receive this button as an argument.
	/// </summary>
	public COST cost;
	public UISprite icon;
	public UILabel skillName;
	public SkillParameter skill;
	public CharacterStats owner;
	public UILabel label_resource;
	public UILabel label_freeAction;
	public CommandWindow commandWindow;
	public UISprite arrow;
	public UIKeyNavigation keyNav;
	private void Awake()
	{
		if (GameManager.Instance.gameFlow == GameFlow.Battle)
		{
			this.BM = GameObject.Find("BattleManager").GetComponent<BattleManager>();
		}
	}
	public void Initialize(CharacterStats cha, SkillParameter chaSkill)
	{
		this.owner = cha;
		this.skill = chaSkill;
		this.icon.spriteName = this.skill.skillName;
		this.skillName.text = Localization.Get(this.skill.skillName, true);
		if (this.label_resource != null) {
			// Only the first nonzero cost is shown, in the order HP, MP, armor, ultimate; a skill
			// that costs both HP and MP shows only HP.
			if (this.skill.costHP > 0) {
				this.label_resource.text = "[FF0000]" + this.skill.GetCostHP(cha) + " " + Localization.Get("HP", true);
			} else if (this.skill.costMP > 0) {
				this.label_resource.text = "[0080FF]" + this.skill.GetCostMP(cha) + " " + Localization.Get("MP", true);
			} else if (this.skill.costArmor > 0) {
				this.label_resource.text = "[FFFF00]" + this.skill.GetCostArmor(cha) + " " + Localization.Get("Armor", true);
			} else if (this.skill.costUlt > 0) {
				this.label_resource.text = "[C055FF]" + this.skill.costUlt + " " + Localization.Get("Ultimate", true);
			} else {
				this.label_resource.text = string.Empty;
			}
			this.label_freeAction.enabled = this.skill.freeAction;
		}
		base.gameObject.SetActive(true);
	}
	public virtual void OnEnable()
	{
		if (GameManager.Instance.gameFlow == GameFlow.Battle)
		{
			this.RenewCostText();
		}
	}
	public void MakeCommand()
	{
		if (GameManager.Instance.gameFlow == GameFlow.Battle)
		{
			if (BM.playerPhase == PLAYERPHASE.WAIT)
			{
				// A skill with a non-empty skillSet opens the command window filtered to its
				// children instead of going straight to targeting.
				if (this.skill.skillSet.Count > 0)
				{
					if (this.BM.CalculateSkillCondition(this.skill, this))
					{
						UIManager.Instance.skillInfo.window.SetActive(false);
						this.commandWindow.Initialize(COMMAND.SKILL, this.skill);
						// With controllerID 0, OnHover(true) brings back the skill info and arrow
						// for this button, which were just hidden.
						if (UIManager.Instance.controllerID == 0)
						{
							this.OnHover(true);
						}
					}
					else
					{
						this.ShowCostErrorMessage();
					}
				}
				else
				{
					// CmC is assigned before the check, so it holds this skill's command even when
					// the check fails.
					this.BM.CmC = this.skill.SetCommand(this.BM.playableStats);
					if (this.BM.CalculateSkillCondition(this.skill, this))
					{
						this.BM.SetTargetPhase(this.skill);
					}
					else
					{
						this.ShowCostErrorMessage();
					}
				}
			}
		}
		else
		{
			if (GameManager.Instance.gameFlow == GameFlow.Dungeon)
			{
				GameManager.Instance.CmC = this.skill.SetCommand(this.owner);
				if (this.skill.CalculateCost(this.owner, this))
				{
					GameManager.Instance.SetCommandPhase(this.skill, this.owner);
				}
				else
				{
					this.ShowCostErrorMessage();
				}
				UIManager.Instance.SetNavAfterMakeDungeonCommand();
			}
		}
		SoundManager.Instance.PlaySound("ButtonClick");
	}
	public void ShowCostErrorMessage()
	{
		UIManager.Instance.ShowErrorMessage("Outof_" + this.cost.ToString());
	}
	public virtual void OnHover(bool isOver)
	{
		if (isOver)
		{
			if (this.skill != null)
			{
				UIManager.Instance.OpenSkillInfo(this.skill, false, this.icon.transform, base.gameObject, this.owner, true);
			}
		}
		else
		{
			UIManager.Instance.skillInfo.window.SetActive(false);
		}
		this.arrow.enabled = isOver;
	}
	public virtual void OnDisable()
	{
		this.arrow.enabled = false;
	}
	public void RenewCostText()
	{
		if (this.BM != null && this.BM.playerPhase == PLAYERPHASE.WAIT)
		{
			// Overwrites BM.CmC with this skill's command, and only during the WAIT phase.
			this.BM.CmC = this.skill.SetCommand(this.BM.playableStats);
			if (!this.BM.CalculateSkillCondition(this.skill, this))
			{
				this.ShowCostTextOnIcon();
			}
			else
			{
				// A usable skill clears the cost text and resets the icon and name to white.
				this.costText.text = null;
				this.icon.color = Color.white;
				this.skillName.color = Color.white;
			}
		}
	}
	public void ShowCostTextOnIcon()
	{
		// A cost value not listed here keeps the previous text, but the icon is still greyed and
		// the name turned red.
		switch (this.cost)
		{
		case COST.HP:
			this.costText.text = "HP";
			break;
		case COST.MP:
			this.costText.text = "MP";
			break;
		case COST.ARMOR:
			this.costText.text = Localization.Get("Armor", true);
			break;
		case COST.COOLDOWN:
			this.costText.text = this.skill.cooldownLeft.ToString();
			break;
		case COST.ULTIMATE:
			this.costText.text = Localization.Get("Banned", true);
			break;
		case COST.FRONT:
			this.costText.text = Localization.Get("FRONTLINE", true);
			break;
		case COST.BACK:
			this.costText.text = Localization.Get("BACKLINE", true);
			break;
		case COST.TARGET:
			this.costText.text = Localization.Get("NoTarget", true);
			break;
		case COST.BANNED:
			this.costText.text = Localization.Get("Banned", true);
			break;
		}
		this.icon.color = Color.gray;
		this.skillName.color = Color.red;
	}
}
