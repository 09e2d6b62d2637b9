/*
 * Shows one of a hero's traits, or a grayed "no trait" state, and lets the player erase a
 * non-permanent trait for gold. AskDelete opens a confirmation naming DeleteTrait, which charges
 * the cost for the selected hero's level, removes the passive and calls UIManager.SetTrait. Hover
 * toggles the tooltip, the arrow and the erase button's depth, and OnDisable puts the arrow and
 * depth back.
 */
using UnityEngine;

public class TraitSlot : MonoBehaviour
{
	public UISprite icon;
	public UILabel type;
	public UILabel traitName;
	public UILabel description;
	public PassiveData trait;
	public bool openToolTip = true;
	public GamePadIcon eraseButton;
	public UISprite arrow;

	/// <summary>
	/// Erase cost in gold, indexed by the selected hero's level; for example, a level 3 hero pays
	/// 500.
	/// </summary>
	int[] eraseCost = new int[] { 0, 100, 200, 500, 800, 1200, 2000, 3000, 4000, 5000, 8000 };

	public virtual void OnHover(bool isOver)
	{
		if (isOver)
		{
			if (openToolTip)
			{
				UIManager.Instance.OpenTraitToolTip(trait, transform);
			}
			
			if(eraseButton != null)
			{
				eraseButton.icon.depth = 2;
			}
		}
		else
		{
			UIManager.Instance.traitToolTip.window.SetActive(false);

			if(eraseButton != null)
			{
				eraseButton.icon.depth = 1;
			}
		}

		if(arrow != null)
		{
			arrow.enabled = isOver;
		}
	}

	public void AskDelete()
	{
		UIManager.Instance.OpenConfirmWindow("ConfirmDeleteTrait", this, "DeleteTrait", null);

		// The confirm window is opened first so that its warning text exists to be patched with
		// the highlighted trait name and the cost.
		UIManager.Instance.confirm.warning.text = UIManager.Instance.confirm.warning.text.Replace("(traitName)", "[FFE000]" + trait.ReturnPassiveName() + "[-]");
        UIManager.Instance.confirm.warning.text += " [FFE000]" + eraseCost[UIManager.Instance.selectedHero.stats.level] + " " + Localization.Get("Gold");
    }

	public void DeleteTrait()
	{
		if (GameManager.Instance.ownGold >= eraseCost[UIManager.Instance.selectedHero.stats.level])
		{
			GameManager.Instance.AdjustOwnGold(-eraseCost[UIManager.Instance.selectedHero.stats.level]);

			trait.RemovePassive(UIManager.Instance.selectedHero.stats);
			UIManager.Instance.SetTrait(UIManager.Instance.selectedHero.stats);

			// The achievement needs level 5 or higher and no remaining passive with a trait type
			// other than NONE.
			if(UIManager.Instance.selectedHero.stats.level >= 5)
			{
				if(UIManager.Instance.selectedHero.stats.passives.Find(x => x.traitType != TRAITTYPE.NONE) == null)
				{
					RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_CleanSlate);
				}
			}
		}
		else
		{
			UIManager.Instance.ShowErrorMessage("NotEnoughGold");
		}
	}

	public virtual void Initialize(PassiveData passive, bool iconOn = true)
	{
		if (passive)
		{
			icon.enabled = true;
			icon.GrayScale(false);
			icon.spriteName = "Trait_" + passive.traitType;

			type.enabled = true;
			type.color = Color.white;
			UIManager.Instance.ChangeLocalizeKey(type, passive.traitType.ToString());

			traitName.color = new Color(1f, 0.88f, 0f, 1f);
			traitName.text = passive.ReturnPassiveName();

			description.color = Color.white;
			description.text = UIManager.Instance.MakePassiveDescription(passive);

			trait = passive;

			// Permanent traits get no erase button.
			if(eraseButton != null && !passive.isPermanent)
			{
				eraseButton.gameObject.SetActive(true);
			}
		}
		else
		{
			Reset(iconOn);
		}
	}

	public virtual void Reset(bool iconOn = true)
	{
		trait = null;

		icon.GrayScale(true);
		type.color = Color.grey;
		traitName.color = Color.grey;

		traitName.text = Localization.Get("NoTrait");

		description.color = Color.grey;
		description.text = string.Empty;

		if(eraseButton != null)
		{
			eraseButton.gameObject.SetActive(false);
		}

		// An iconOn of false hides the icon and the type label, as TraitSlot_Succession does for
		// its target slots.
		icon.enabled = iconOn;
		type.enabled = iconOn;
	}

	void OnDisable()
	{
		if (arrow != null)
		{
			arrow.enabled = false;
		}

		if (eraseButton != null)
		{
			eraseButton.icon.depth = 1;
		}
	}
}
