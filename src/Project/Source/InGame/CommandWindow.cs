/*
 * Fills the skill list shown after Skill or Ultimate is picked in battle. It hides every button,
 * then initializes buttons in order from the acting character's skills. For SKILL it takes
 * non-ultimate skills from index 1 that have no root skill, or only the children of rootSkill when
 * one is given. For ULTIMATE it takes every skill with an ultimate cost. The header shows the
 * category or the root skill name, and navigation starts at the first button.
 */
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
		foreach (CommandButton button in this.buttons)
		{
			button.gameObject.SetActive(false);
		}
		CharacterStats playableStats = BattleManager.Instance.playableStats;
		int shownCount = 0;
		switch (command)
		{
		case COMMAND.SKILL:
			this.openIcon.spriteName = "Skill";
			this.openText.text = Localization.Get("Skill", true);
			// Starts at index 1; CommandMenu uses index 0 as the attack skill.
			for (int i = 1; i < playableStats.skills.Count; i++)
			{
				if (shownCount > playableStats.skills.Count)
				{
					break;
				}
				if (playableStats.skills[i].costUlt == 0)
				{
					if (rootSkill != null)
					{
						if (playableStats.skills[i].rootSkill != null && rootSkill.skillName == playableStats.skills[i].rootSkill.skillName)
						{
							this.buttons[shownCount].Initialize(playableStats, playableStats.skills[i]);
							shownCount++;
							this.openIcon.spriteName = playableStats.skills[i].rootSkill.skillName;
							this.openText.text = Localization.Get(playableStats.skills[i].rootSkill.skillName, true);
						}
					}
					else
					{
						if (playableStats.skills[i].rootSkill == null)
						{
							this.buttons[shownCount].Initialize(playableStats, playableStats.skills[i]);
							shownCount++;
						}
					}
				}
			}
			break;
		case COMMAND.ULTIMATE:
			for (int j = 0; j < playableStats.skills.Count; j++)
			{
				if (playableStats.skills[j].costUlt > 0)
				{
					this.buttons[shownCount].Initialize(playableStats, playableStats.skills[j]);
					shownCount++;
				}
			}
			this.openIcon.spriteName = "Ultimate";
			this.openText.text = Localization.Get("Ultimate", true);
			break;
		}
		base.gameObject.SetActive(true);
		this.grid.Reposition();
		this.scrollView.ResetPosition();
		GameManager.Instance.SetCommandPhase(null, playableStats);
		UIManager.Instance.SetNavigation(buttons[0].gameObject);
	}
}
