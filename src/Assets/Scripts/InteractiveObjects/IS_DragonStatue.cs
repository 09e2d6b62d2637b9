/*
 * Plays a dragon statue that gives one random boon after its opening animation: a trait, a buff
 * skill, or the EAGER condition on a random entry hero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_DragonStatue : InteractiveStuff 
{
	public List<SkillParameter> randomSkill;
	public GameObject traitEffect;

	public override IEnumerator IE_Execute()
	{
		animator.SetTrigger("Open");
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
		float rand = Random.Range(0f, 1f);
		List<CharacterStats> charaList = GM.ReturnTraitAvailableList ();
		// A roll below 0.25 grants a trait only when some character can learn one. Otherwise that
		// roll falls into the buff branch, raising buffs from 50% to 75%.
		if (rand < 0.25f && charaList.Count > 0) // Trait gain
		{
			int charaIndex = Random.Range (0, charaList.Count);
			UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Skill"));
			GM.PopEffect (traitEffect, charaList [charaIndex].ChaAni.hitPosition, charaList [charaIndex].ChaAni.transform.localScale, true);
			yield return new WaitForSeconds (1f);
			UM.ShowGainedTrait (charaList [charaIndex].AddRandomTrait (), charaList[charaIndex]);
			yield return new WaitForSeconds (3f);
			UM.traitGet.window.SetActive (false);
		}

		else if (rand < 0.75f) // Buff
		{
			int skillIndex = Random.Range (0, randomSkill.Count);
			CastSkill (randomSkill [skillIndex], "_Skill");
			// Only the first entry of randomSkill counts toward the Blessed record.
			if (skillIndex == 0)
			{
				GM.SetGameRecord ("Blessed", 1, false);
			}
		}
		else // Factoid
		{
			int heroIndex = Random.Range (0, GM.entryHero.Count);
			UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Skill"));
			GM.PopEffect (traitEffect, GM.entryHero [heroIndex].stats.ChaAni.hitPosition, GM.entryHero [heroIndex].stats.ChaAni.transform.localScale, true);
			yield return new WaitForSeconds (1f);
			GM.entryHero [heroIndex].stats.condition.AdjustCondition (CONDITION.EAGER, GM.entryHero [heroIndex].stats, true, true);
		}
		FinishEvent(true);
	}
}
