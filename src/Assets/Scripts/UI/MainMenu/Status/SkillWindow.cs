/*
 * Fills the status screen's skill rows from the selected hero each time the window is enabled.
 * Ordinary skills go into skillList sorted by ComparerRank, and ultimates (nonzero costUlt) go
 * into ultList in the hero's own order. The grids are then repositioned.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillWindow : MonoBehaviour
{
	public List<SkillList> skillList;
	public List<SkillList> ultList;
	public UIGrid[] grids;

	private void OnEnable()
	{
		if (UIManager.Instance.selectedHero != null)
		{
			foreach (SkillList list in skillList)
			{
				list.gameObject.SetActive(false);
			}

			foreach(SkillList list in ultList)
			{
				list.gameObject.SetActive(false);
			}

			CharacterStats status = UIManager.Instance.selectedHero.stats;

			int slotCount = 0;
			List<SkillParameter> sorting = new List<SkillParameter>(status.skills);

			sorting.Sort(ComparerRank);

			// skillList and ultList must hold at least as many rows as there are skills of each
			// kind, since slotCount indexes them directly.
			for (int i = 0; i < sorting.Count; i++)
			{
				if (sorting[i].costUlt == 0)
				{
					skillList[slotCount].Initialize(status, sorting[i]);
					slotCount++;
				}
			}

			slotCount = 0;

			for (int i = 0; i < status.skills.Count; i++)
			{
				if (status.skills[i].costUlt != 0)
				{
					ultList[slotCount].Initialize(status, status.skills[i]);
					slotCount++;
				}
			}	

			foreach(UIGrid grid in grids)
			{
				grid.Reposition();
			}
		}
	}

	int ComparerRank(SkillParameter lhs, SkillParameter rhs)
	{
		int result = 0;

		// Example: levelCondition 1 sorts before 3; when the levels are equal, the name comparison
		// decides.
		result = lhs.levelCondition.CompareTo(rhs.levelCondition);
		if (result == 0)
		{
			string targetKey = lhs.name;
			string comparingKey = rhs.name;

			return targetKey.CompareTo(comparingKey);    // 문자형 이므로 compareTo를 사용
		}
		return result;
	}
}
