/*
 * A selectable trait slot in the succession screen, paired with a linkedSlot on the other side.
 * Selecting it selects both slots, deselects every other predecessor and successor trait, and
 * copies both traits into their targetSlot previews. Permanent traits show a lock, and hovering
 * only toggles the arrow.
 */
using UnityEngine;

public class TraitSlot_Succession : TraitSlot
{
	public UISprite boxSelected;
	public UISprite box;
	public TraitSlot_Succession linkedSlot;
	public SelectHero_Succession selectHero;
	public UISprite locked;
	public TraitSlot targetSlot;
	private bool isSelected;

	void OnEnable()
	{
		locked.enabled = !CheckReplaceable();
	}

	public override void OnHover(bool isOver)
	{
		arrow.enabled = isOver;
	}

	void OnClick()
	{
		foreach (TraitSlot_Succession pre in selectHero.predecessorTraits)
		{
			if (pre != this)
			{
				pre.TurnSelected(false);
			}
		}

		foreach (TraitSlot_Succession successor in selectHero.successorTraits)
		{
			if (successor != this)
			{
				successor.TurnSelected(false);
			}
		}

		// The linked slot is toggled first, using this slot's state from before its own toggle, so
		// both end in the same state.
		linkedSlot.TurnSelected(!isSelected);
		TurnSelected(!isSelected);

		if (isSelected)
		{
			targetSlot.Initialize(trait, false);
			linkedSlot.targetSlot.Initialize(linkedSlot.trait, false);
		}
		else
		{
			targetSlot.Reset(false);
			linkedSlot.targetSlot.Reset(false);
		}

        SoundManager.Instance.PlaySound("ItemPickUp");

    }

	public void TurnSelected(bool select)
	{
		boxSelected.enabled = select;
		isSelected = select;

		// Selecting only turns the texts yellow; deselecting runs Initialize or Reset again to
		// restore normal colors and clear boxSelected.
		if(select)
		{
			description.color = Color.yellow;
			type.color = Color.yellow;
		}
		else if (trait != null)
		{
			Initialize(trait);
		}
		else
		{
			Reset();
		}
	}

	public bool CheckReplaceable()
	{
		if(trait != null)
		{
			// Only a permanent trait is not replaceable; an empty slot counts as replaceable.
			if(trait.isPermanent)
			{
				return false;
			}
		}

		return true;
	}

	public void TurnOnOffBox(bool turnOn)
	{
		box.enabled = false;
		box.enabled = true;

		box.enabled = turnOn;
		GetComponent<BoxCollider>().enabled = turnOn;
		boxSelected.gameObject.SetActive(turnOn);
	}

	public override void Initialize(PassiveData passive, bool iconOn = true)
	{
		base.Initialize(passive, iconOn);
		box.spriteName = "RoundBox_Black";
		box.color = Color.white;
		boxSelected.enabled = false;
	}

	public override void Reset(bool iconOn = true)
	{
		base.Reset(iconOn);
		box.spriteName = "RoundBox_Black";
		box.color = Color.white;
		boxSelected.enabled = false;
	}
}
