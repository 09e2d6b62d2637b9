/*
 * A hero row in the succession picker that shows the hero's condition, level and experience.
 * Clicking puts its hero into the picker's successor slot.
 */
using UnityEngine;

public class SelectHeroSlot_Succession : SelectHeroSlot
{
	public UISlider slider_exp;
	public UILabel exp;
	public ConditionIcon conditionIcon;
	public UILabel label_level;
	public SelectHero_Succession selectHero;
	public Transform bubbleTrans;

	public override void Initialize(HeroControl heroCon, ItemSlot slot = null)
	{
		base.Initialize(heroCon, slot);

		conditionIcon.cha = stats;
		conditionIcon.ChangeState();
		label_level.text = stats.level.ToString();

		// The text and the bar are both derived from the level-up table of the stat sheet for the
		// current exp and level.
		exp.text = stats.statsDB.levelUp.GetExpText(stats.exp, stats.level);
		slider_exp.value = stats.statsDB.levelUp.GetExpBarValue(stats.exp, stats.level);
	}

	public override void OnClick()
	{
		selectHero.SetHero(hero, selectHero.successorSlot);
		SoundManager.Instance.PlaySound("ItemPickUp");
	}
}
