using System.Collections.Generic;
using UnityEngine;

public class CommandWindow : MonoBehaviour
{
	public List<CommandButton> buttons;
	public UIGrid grid;
	public SkillParameter[] defenses;
	public UIScrollView scrollView;
	public UISprite openIcon;
	public UILabel openText;
	public void Initialize(COMMAND command, SkillParameter rootSkill = null)
	{
		foreach (CommandButton current in this.buttons)
		{
			current.gameObject.SetActive(false);
		}
		CharacterStats bestStats = BattleManager.Instance.playableStats;
		int num = 0;
		switch (command)
		{
		case COMMAND.SKILL:
			this.openIcon.spriteName = "Skill";
			this.openText.text = Localization.Get("Skill", true);
			for (int i = 1; i < bestStats.skills.Count; i++)
			{
				if (num > bestStats.skills.Count)
				{
					break;
				}
				if (bestStats.skills[i].costUlt == 0)
				{
					if (rootSkill != null)
					{
						if (bestStats.skills[i].rootSkill != null && rootSkill.skillName == bestStats.skills[i].rootSkill.skillName)
						{
							this.buttons[num].Initialize(bestStats, bestStats.skills[i]);
							num++;
							this.openIcon.spriteName = bestStats.skills[i].rootSkill.skillName;
							this.openText.text = Localization.Get(bestStats.skills[i].rootSkill.skillName, true);
						}
					}
					else
					{
						if (bestStats.skills[i].rootSkill == null)
						{
							this.buttons[num].Initialize(bestStats, bestStats.skills[i]);
							num++;
						}
					}
				}
			}
			break;
		case COMMAND.ULTIMATE:
			for (int j = 0; j < bestStats.skills.Count; j++)
			{
				if (bestStats.skills[j].costUlt > 0)
				{
					this.buttons[num].Initialize(bestStats, bestStats.skills[j]);
					num++;
				}
			}
			this.openIcon.spriteName = "Ultimate";
			this.openText.text = Localization.Get("Ultimate", true);
			break;
		}
		base.gameObject.SetActive(true);
		this.grid.Reposition();
		this.scrollView.ResetPosition();
		GameManager.Instance.SetCommandPhase(null, bestStats);
		UIManager.Instance.SetNavigation(buttons[0].gameObject);
	}
}
