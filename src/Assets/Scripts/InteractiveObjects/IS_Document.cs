/*
 * Reads a document that grants one of three rewards: a full map reveal, a trait for a random
 * eligible character or a random codex entry. A first roll picks the reward and a second roll
 * against successChance decides success. A hero with needSkill always succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_Document : InteractiveStuff 
{
	public override IEnumerator IE_Execute()
	{
		if (animator != null)
		{
			animator.SetTrigger ("Open");
			yield return new WaitForSeconds(2f);
		}

		hero = GM.CheckExploreSkill (needSkill);
		float rand = Random.Range (0f, 1f);
		// Once the map is revealed, the roll is capped at 0.7 so the reveal band above 0.7 is
		// skipped. Otherwise the bands are 30% reveal, 25% trait and 45% codex.
		if (DM.isMapRevealed)
			rand = Random.Range (0f, 0.7f);

		if (rand > 0.7f)
		{
			rand = Random.Range(0f, 1f);
			if (rand < successChance || hero != null)
			{
				DM.CastRevealEffect (null);
				DM.RevealAllRoom ();
				yield return new WaitForSeconds (1f);
				UM.ShowInteractionMessage (Localization.Get (localizingKey+"_RevealMap"));
			}
			else
				UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Failed"));
		}
		else if (rand > 0.45f)
		{
			//"Hero learns new trait"
			rand = Random.Range(0f, 1f);
			List<CharacterStats> charaList = GM.ReturnTraitAvailableList ();
			if (rand < successChance || hero != null)
			{
				 // With no character able to learn a trait, the read finishes without a reward.
				 if (charaList.Count > 0)
				{
					int charaIndex = Random.Range (0, charaList.Count);
					UM.ShowInteractionMessage (Localization.Get (localizingKey+"_GotTrait"));
					yield return new WaitForSeconds (1f);
					UM.ShowGainedTrait (charaList [charaIndex].AddRandomTrait (),charaList[charaIndex]);
					yield return new WaitForSeconds (3f);
					UM.traitGet.window.SetActive (false);
				}
				 else
					 UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Finished"));
			}
			else
				UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Failed"));
		}
		else
		{
			rand = Random.Range(0f, 1f);
			if (rand < successChance || hero != null)
			{
				if (GM.GetRandomCodex ())
					UM.ShowInteractionMessage (Localization.Get (localizingKey+"_GotCodex"));
				else
					UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Finished"));
			}
			else
				UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Failed"));
		
		}

		FinishEvent(true);
	}
}
