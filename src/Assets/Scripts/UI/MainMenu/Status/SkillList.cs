/*
 * One row in the skill list, showing the skill's icon, name, cost, free-action mark and required
 * level. The row locks itself when the character is below that level. Hovering opens the shared
 * skill info window and appends each sub-skill's name and description to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillList : MonoBehaviour
{
	public UISprite icon;
	public UILabel skillName;
	public SkillParameter skill;
	public UILabel label_resource;
	public UILabel label_freeAction;
	public GameObject locked;
	public UILabel label_skillLevel;

	public void Initialize(CharacterStats cha, SkillParameter chaSkill)
	{
		skill = chaSkill;
		icon.spriteName = skill.skillName;
		skillName.text = Localization.Get(skill.skillName);

		// Only the first nonzero cost is shown, checked in the order HP, MP, Armor, Ultimate; for
		// example, costHP 0 and costMP 20 gives "[0080FF]20 MP".
		if (label_resource != null)
		{
			if (skill.costHP > 0)
			{
				label_resource.text = "[FF0000]" + skill.costHP + " " + Localization.Get("HP");
			}
			else if (skill.costMP > 0)
			{
				label_resource.text = "[0080FF]" + skill.costMP + " " + Localization.Get("MP");
			}
			else if (skill.costArmor > 0)
			{
				label_resource.text = "[FFFF00]" + skill.costArmor + " " + Localization.Get("Armor");
			}
			else if (skill.costUlt > 0)
			{
				label_resource.text = "[C055FF]" + skill.costUlt + " " + Localization.Get("Ultimate");
			}
			else
			{
				label_resource.text = string.Empty;
			}

			label_freeAction.enabled = skill.freeAction;
		}

		// Example: a level 3 character sees a skill with levelCondition 5 as locked.
		if (cha.level < skill.levelCondition)
		{
			locked.SetActive(true);
		}
		else
		{
			locked.SetActive(false);
		}

		label_skillLevel.text = Localization.Get("Level") + " " + skill.levelCondition;
		gameObject.SetActive(true);
	}

	void OnHover(bool isOver)
	{
		if (isOver)
		{
			if (skill != null)
			{
				UIManager.Instance.OpenSkillInfo(skill, true, icon.transform, gameObject, UIManager.Instance.selectedHero.stats, false);
			}

			if (skill.skillSet.Count > 0)
			{
				// The appended text relies on OpenSkillInfo having just written the description.
				for (int i = 0; i < skill.skillSet.Count; i++)
				{
					string text = "\n\n[FFC800] ";
					text = text + Localization.Get(skill.skillSet[i].skillName) + "[FFFFFF] : ";
					text += UIManager.Instance.MakeSkillDescription(skill.skillSet[i], UIManager.Instance.selectedHero.stats, false);

					UIManager.Instance.skillInfo.description.text += text;
				}
			}
		}
		else
		{
			UIManager.Instance.skillInfo.window.SetActive(false);
		}
	}
}
