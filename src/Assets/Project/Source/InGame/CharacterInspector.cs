/*
 * Shows a detail panel for one character. SetInspector fills the fixed fields and replays the open
 * tween, then Update refreshes level, HP, MP, armor, the sliders and every stat and resist from
 * the stored character each frame. Values are colored by how far they are below their maximum.
 * Each stat goes to UIManager.ShowStatBonus with a comparison value: humans use heroSlotStats, and
 * other races rebuild it from statsDB base values plus per-level growth. The panel hides itself
 * once the character is dead.
 */
using UnityEngine;
using Rewired;
using System.Linq;

public class CharacterInspector : MonoBehaviour
{
	/// <summary>
	/// Reset and replayed on every SetInspector call, so the panel pops open again even when it is
	/// already visible.
	/// </summary>
	public TweenScale tween;
	public UISprite icon;
	public UILabel chaName;
	public UILabel job;
	public UILabel level;
	public UILabel HP;
	public UILabel MP;
	public UILabel armor;
	public UISlider slider_HP;
	public UISlider slider_MP;
	public UISlider slider_armor;
	public UILabel damagePhysical;
	public UILabel damageMagical;
	public UILabel speed;
	public UILabel accuracy;
	public UILabel evasion;
	public UILabel critical;
	public UILabel resPhysical;
	public UILabel resFire;
	public UILabel resIce;
	public UILabel resLightning;
	public UILabel resLight;
	public UILabel resDark;
	public UILabel resBurn;
	public UILabel resFrostbite;
	public UILabel resElectrocute;
	public UILabel resBlind;
	public UILabel resUnclean;
	public UILabel resStun;
	public UILabel resBleed;
	public UILabel resPoison;
	public UILabel resMesmerize;
	public UILabel resDebuff;
	/// <summary>
	/// Set by SetInspector and read by Update on every frame.
	/// </summary>
	public CharacterStats cha;
	/// <summary>
	/// Extra resist rows; whether they are active decides which way ToggleResistWindow goes.
	/// </summary>
	public GameObject harmfulGrids;
	public UISprite resistWindow;
	public UISprite arrow;

	/// <summary>
	/// Cached UIManager; SetInspector fetches it again if it was still null when Awake ran.
	/// </summary>
	UIManager UM;

	/// <summary>
	/// Recomputed in each Update for non-human characters: 0.5 on Easy, 1 on Normal, 1.5 on Hard.
	/// Only the two damage comparison values use it.
	/// </summary>
	float gameDifficultyRatio;
	
	private void Awake()
	{
		UM = UIManager.Instance;
	}

	public void SetInspector(CharacterStats character)
	{
		if (UM == null) {
			UM = UIManager.Instance;
		}

		this.cha = character;
		base.gameObject.SetActive(true);
		this.tween.ResetToBeginning();
		this.tween.PlayForward();
		this.icon.spriteName = this.cha.portraitImg;
		// Characters that GameManager reports as important use a portrait sprite built from their
		// name, replacing portraitImg.
		if (GameManager.Instance.CheckImportantCharacterName(character.characterName))
		{
			this.icon.spriteName = "Portrait_" + cha.characterName;
		}
		this.chaName.text = Localization.Get(this.cha.characterName, true);
		// Humans show their job as the subtitle and other races show their race; both use the enum
		// name as the Localization key.
		if (this.cha.race == RACE.HUMAN)
		{
			this.job.text = Localization.Get(this.cha.job.ToString(), true);
		}
		else
		{
			this.job.text = Localization.Get(this.cha.race.ToString(), true);
		}
	}

	/// <summary>
	/// Opening shows harmfulGrids, moves the window to local y 360 and sets its height to 450.
	/// Closing sets y 110 and height 200. The arrow turns 180 degrees either way, so it matches the
	/// state only while nothing else rotates it.
	/// </summary>
	public void ToggleResistWindow()
	{
		if (this.harmfulGrids.activeInHierarchy)
		{
			this.harmfulGrids.SetActive( false );
			this.resistWindow.transform.localPosition = new Vector3(this.resistWindow.transform.localPosition.x, 110, 0);
			this.resistWindow.height = 200;
			this.arrow.transform.Rotate(new Vector3(0, 0, 180));
			SoundManager.Instance.PlaySound("ButtonClick");
		}
		else
		{
			this.harmfulGrids.SetActive( true );
			this.resistWindow.transform.localPosition = new Vector3(this.resistWindow.transform.localPosition.x, 360, 0);
			this.resistWindow.height = 450;
			this.arrow.transform.Rotate(new Vector3(0, 0, 180));
			SoundManager.Instance.PlaySound("ButtonClick");
		}
	}

	private void Update()
	{
		// A dead character closes the panel; otherwise every label and slider is refreshed from
		// the character's current values.
		if (this.cha != null && this.cha.cha_State == CHA_STATE.DEAD)
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			this.level.text = this.cha.level.ToString();
			// At or below 20 percent of max the text is red, below max it is amber, and at full it
			// is white. For example, 15/100 gives 0.15, which is red, and 50/100 is amber. The
			// float cast keeps integer division from truncating the ratio to 0.
			if ((float)this.cha.HP / this.cha.maxHP <= 0.2f)
			{
				this.HP.text = "[FF0000]" + this.cha.HP + "[-]/" + this.cha.maxHP;
			}
			else
			{
				if (this.cha.HP < this.cha.maxHP)
				{
					this.HP.text = "[FFC800]" + this.cha.HP + "[-]/" + this.cha.maxHP;
				}
				else
				{
					this.HP.text = "[FFFFFF]" + this.cha.HP + "[-]/" + this.cha.maxHP;
				}
			}
			// MP uses the same three thresholds as HP.
			if ((float)this.cha.MP / this.cha.maxMP <= 0.2f)
			{
				this.MP.text = "[FF0000]" + this.cha.MP + "[-]/" + this.cha.maxMP;
			}
			else
			{
				if (this.cha.MP < this.cha.maxMP)
				{
					this.MP.text = "[FFC800]" + this.cha.MP + "[-]/" + this.cha.maxMP;
				}
				else
				{
					this.MP.text = "[FFFFFF]" + this.cha.MP + "[-]/" + this.cha.maxMP;
				}
			}
			string armorBonusText = string.Empty;
			// A bonus is appended in green with a plus sign, a penalty in red with its own minus
			// sign, and zero adds nothing.
			if (this.cha.additionalArmor > 0)
			{
				armorBonusText = "[00FF00] (+" + this.cha.additionalArmor.ToString() + ")";
			}
			else
			{
				if (this.cha.additionalArmor < 0)
				{
					armorBonusText = "[FF0000] (" + this.cha.additionalArmor.ToString() + ")";
				}
			}
			// Shown armor is armor plus additionalArmor. A negative total is red unless maxArmor
			// is 0, a total below max is amber, and anything else is white. For example, armor 5,
			// additional -8 and max 10 show -3 in red, then (-8), then /10.
			if (this.cha.armor + this.cha.additionalArmor < 0 && this.cha.maxArmor != 0)
			{
				this.armor.text = "[FF0000]" + (this.cha.armor + this.cha.additionalArmor) + armorBonusText + "[FFFFFF]/" + this.cha.maxArmor;
			}
			else
			{
				if (this.cha.armor + this.cha.additionalArmor < this.cha.maxArmor)
				{
					this.armor.text = "[FFC800]" + (this.cha.armor + this.cha.additionalArmor) + armorBonusText + "[FFFFFF]/" + this.cha.maxArmor;
				}
				else
				{
					this.armor.text = "[FFFFFF]" + (this.cha.armor + this.cha.additionalArmor) + armorBonusText + "[FFFFFF]/" + this.cha.maxArmor;
				}
			}
			this.slider_HP.value = (float)this.cha.HP / this.cha.maxHP;
			this.slider_MP.value = (float)this.cha.MP / this.cha.maxMP;
			// The slider uses base armor only, without additionalArmor, unlike the label above.
			this.slider_armor.value = (float)this.cha.armor / this.cha.maxArmor;
			if (this.cha.race == RACE.HUMAN)
			{
				// Damage is status.damage plus the physical or magical adjust, times
				// damageMultiplier, rounded. The third argument applies the same formula to
				// heroSlotStats.
				UM.ShowStatBonus(this.damagePhysical, Mathf.RoundToInt((cha.status.damage + cha.adjust.physical) * cha.adjust.damageMultiplier), Mathf.RoundToInt((cha.heroSlotStats.status.damage + cha.heroSlotStats.adjust.physical) * cha.heroSlotStats.adjust.damageMultiplier));
				UM.ShowStatBonus(this.damageMagical, Mathf.RoundToInt((cha.status.damage + cha.adjust.magical) * cha.adjust.damageMultiplier), Mathf.RoundToInt((cha.heroSlotStats.status.damage + cha.heroSlotStats.adjust.magical) * cha.heroSlotStats.adjust.damageMultiplier));
				UM.ShowStatBonus(this.speed, this.cha.status.speed, this.cha.heroSlotStats.status.speed);
				UM.ShowStatBonus(this.accuracy, this.cha.status.accuracy, this.cha.heroSlotStats.status.accuracy, false);
				UM.ShowStatBonus(this.evasion, this.cha.status.evasion, this.cha.heroSlotStats.status.evasion, false);
				UM.ShowStatBonus(this.critical, this.cha.status.critical, this.cha.heroSlotStats.status.critical, false);
				UM.ShowStatBonus(this.resPhysical, this.cha.resist.physical, this.cha.heroSlotStats.resist.physical);
				UM.ShowStatBonus(this.resFire, this.cha.resist.fire, this.cha.heroSlotStats.resist.fire);
				UM.ShowStatBonus(this.resIce, this.cha.resist.ice, this.cha.heroSlotStats.resist.ice);
				UM.ShowStatBonus(this.resLightning, this.cha.resist.lightning, this.cha.heroSlotStats.resist.lightning);
				UM.ShowStatBonus(this.resLight, this.cha.resist.light, this.cha.heroSlotStats.resist.light);
				UM.ShowStatBonus(this.resDark, this.cha.resist.dark, this.cha.heroSlotStats.resist.dark);
				UM.ShowStatBonus(this.resBurn, this.cha.resist.burn, this.cha.heroSlotStats.resist.burn);
				UM.ShowStatBonus(this.resFrostbite, this.cha.resist.frostbite, this.cha.heroSlotStats.resist.frostbite);
				UM.ShowStatBonus(this.resElectrocute, this.cha.resist.electrocute, this.cha.heroSlotStats.resist.electrocute);
				UM.ShowStatBonus(this.resBlind, this.cha.resist.blind, this.cha.heroSlotStats.resist.blind);
				UM.ShowStatBonus(this.resUnclean, this.cha.resist.unclean, this.cha.heroSlotStats.resist.unclean);
				UM.ShowStatBonus(this.resStun, this.cha.resist.stun, this.cha.heroSlotStats.resist.stun);
				UM.ShowStatBonus(this.resBleed, this.cha.resist.bleed, this.cha.heroSlotStats.resist.bleed);
				UM.ShowStatBonus(this.resPoison, this.cha.resist.poison, this.cha.heroSlotStats.resist.poison);
				UM.ShowStatBonus(this.resMesmerize, this.cha.resist.mesmerize, this.cha.heroSlotStats.resist.mesmerize);
				UM.ShowStatBonus(this.resDebuff, this.cha.resist.debuff, this.cha.heroSlotStats.resist.debuff);
			}
			else
			{
				// Starts at 1, so Normal and any unlisted difficulty leave the comparison
				// unscaled.
				gameDifficultyRatio = 1;
				switch (GameManager.Instance.difficulty) {
				case GameDifficulty.Easy:
					gameDifficultyRatio = 0.5f;
					break;
				case GameDifficulty.Normal:
					break;
				case GameDifficulty.Hard:
					gameDifficultyRatio = 1.5f;
					break;
				}

				// The enemy comparison grows linearly from level 1: each value is statsDB plus
				// (level - 1) times its levelUp increment. Damage also multiplies by the grown
				// damageMultiplier and the difficulty ratio. For example, level 3 with damage 10,
				// lvDamage 2, adjust 0, multiplier 1 and no multiplier growth on Hard gives (10 +
				// 4) * 1 * 1.5 = 21.
				UM.ShowStatBonus(this.damagePhysical, Mathf.RoundToInt((cha.status.damage + cha.adjust.physical) * cha.adjust.damageMultiplier), Mathf.RoundToInt((cha.statsDB.status.damage + Mathf.RoundToInt((cha.level -1) * cha.statsDB.levelUp.lvDamage) + cha.statsDB.adjust.physical + (cha.level - 1) * cha.statsDB.levelUp.adjust.physical) * (cha.statsDB.adjust.damageMultiplier + (cha.level -1) * cha.statsDB.levelUp.adjust.damageMultiplier) * gameDifficultyRatio));
				UM.ShowStatBonus(this.damageMagical, Mathf.RoundToInt((cha.status.damage + cha.adjust.magical) * cha.adjust.damageMultiplier), Mathf.RoundToInt((cha.statsDB.status.damage + Mathf.RoundToInt((cha.level -1) * cha.statsDB.levelUp.lvDamage) + cha.statsDB.adjust.magical + (cha.level - 1) * cha.statsDB.levelUp.adjust.magical) * (cha.statsDB.adjust.damageMultiplier + (cha.level -1) * cha.statsDB.levelUp.adjust.damageMultiplier) * gameDifficultyRatio));
				// Speed growth is rounded to an int before it is added, like lvDamage. Accuracy,
				// evasion, critical and the resists add the per-level increment directly.
				UM.ShowStatBonus(this.speed, this.cha.status.speed, this.cha.statsDB.status.speed + Mathf.RoundToInt((cha.level-1) * cha.statsDB.levelUp.lvSpeed));
				UM.ShowStatBonus(this.accuracy, this.cha.status.accuracy, this.cha.statsDB.status.accuracy + (cha.level - 1) * cha.statsDB.levelUp.status.accuracy, false);
				UM.ShowStatBonus(this.evasion, this.cha.status.evasion, this.cha.statsDB.status.evasion + (cha.level - 1) * cha.statsDB.levelUp.status.evasion, false);
				UM.ShowStatBonus(this.critical, this.cha.status.critical, this.cha.statsDB.status.critical + (cha.level - 1) * cha.statsDB.levelUp.status.critical, false);
				UM.ShowStatBonus(this.resBurn, this.cha.resist.burn, this.cha.statsDB.resist.burn + (cha.level - 1) * cha.statsDB.levelUp.resist.burn);
				UM.ShowStatBonus(this.resFrostbite, this.cha.resist.frostbite, this.cha.statsDB.resist.frostbite + (cha.level - 1) * cha.statsDB.levelUp.resist.frostbite);
				UM.ShowStatBonus(this.resElectrocute, this.cha.resist.electrocute, this.cha.statsDB.resist.electrocute + (cha.level - 1) * cha.statsDB.levelUp.resist.electrocute);
				UM.ShowStatBonus(this.resBlind, this.cha.resist.blind, this.cha.statsDB.resist.blind + (cha.level - 1) * cha.statsDB.levelUp.resist.blind);
				UM.ShowStatBonus(this.resUnclean, this.cha.resist.unclean, this.cha.statsDB.resist.unclean + (cha.level - 1) * cha.statsDB.levelUp.resist.unclean);
				UM.ShowStatBonus(this.resMesmerize, this.cha.resist.mesmerize, this.cha.statsDB.resist.mesmerize + (cha.level - 1) * cha.statsDB.levelUp.resist.mesmerize);
				UM.ShowStatBonus(this.resStun, this.cha.resist.stun, this.cha.statsDB.resist.stun + (cha.level - 1) * cha.statsDB.levelUp.resist.stun);
				UM.ShowStatBonus(this.resBleed, this.cha.resist.bleed, this.cha.statsDB.resist.bleed + (cha.level - 1) * cha.statsDB.levelUp.resist.bleed);
				UM.ShowStatBonus(this.resPoison, this.cha.resist.poison, this.cha.statsDB.resist.poison + (cha.level - 1) * cha.statsDB.levelUp.resist.poison);
				UM.ShowStatBonus(this.resDebuff, this.cha.resist.debuff, this.cha.statsDB.resist.debuff + (cha.level - 1) * cha.statsDB.levelUp.resist.debuff);
				UM.ShowStatBonus(this.resPhysical, this.cha.resist.physical, this.cha.statsDB.resist.physical + (cha.level - 1) * cha.statsDB.levelUp.resist.physical);
				UM.ShowStatBonus(this.resFire, this.cha.resist.fire, this.cha.statsDB.resist.fire + (cha.level - 1) * cha.statsDB.levelUp.resist.fire);
				UM.ShowStatBonus(this.resIce, this.cha.resist.ice, this.cha.statsDB.resist.ice + (cha.level - 1) * cha.statsDB.levelUp.resist.ice);
				UM.ShowStatBonus(this.resLightning, this.cha.resist.lightning, this.cha.statsDB.resist.lightning + (cha.level - 1) * cha.statsDB.levelUp.resist.lightning);
				UM.ShowStatBonus(this.resLight, this.cha.resist.light, this.cha.statsDB.resist.light + (cha.level - 1) * cha.statsDB.levelUp.resist.light);
				UM.ShowStatBonus(this.resDark, this.cha.resist.dark, this.cha.statsDB.resist.dark + (cha.level - 1) * cha.statsDB.levelUp.resist.dark);
			}
		}
	}
}
