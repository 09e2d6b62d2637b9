/*
 * A hero row in the party picker that shows the hero's condition, level and experience. Clicking
 * enters selection mode for this hero or clears its linked entry slot, and hover mirrors its
 * highlight onto that entry.
 */
using UnityEngine;

public class SelectHeroSlot_Party : SelectHeroSlot
{
	public SelectHero_Party selectHero;
	public UISlider slider_exp;
	public UILabel exp;
	public ConditionIcon conditionIcon;
	public UILabel label_level;
	public EntrySlot entrySlot;
	public ScrollByKey scrollByKey;

	public override void Initialize(HeroControl heroCon, ItemSlot slot)
	{
		base.Initialize(heroCon, slot);

		conditionIcon.cha = stats;
		conditionIcon.ChangeState();
		label_level.text = stats.level.ToString();

		exp.text = stats.statsDB.levelUp.GetExpText(stats.exp, stats.level);
		slider_exp.value = stats.statsDB.levelUp.GetExpBarValue(stats.exp, stats.level);
	}

	public override void OnClick()
	{
		SoundManager.Instance.PlaySound("ItemPickUp");

		if (entrySlot != null)
		{
			// With an entry slot, a Shift-click or a second click on the already selected slot
			// empties the entry and leaves selection mode.
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || selectHero.selectedSlot == this)
			{
				entrySlot.MakeEmpty();
				selectHero.SwitchSelectionMode(false, null);
				return ;
			}

			selectHero.SetEntryWindowSize(true);
		}

		selectHero.SwitchSelectionMode(true, this);
	}

	public override void OnHover(bool isOver)
	{
		base.OnHover(isOver);

		if(entrySlot != null)
		{
			entrySlot.selectLight.enabled = isOver;
		}
	}

	void OnDisable()
	{
		if(entrySlot != null)
		{
			entrySlot.selectLight.enabled = false;
		}
	}
}
