/*
 * Fires a cannon at the dungeon. On a successful roll it targets the first room holding an
 * unfinished battle, and a second successful roll clears that battle from afar. On a failed roll
 * it misfires and casts backDrift. Every path ends with FinishEvent.
 */
using System.Collections;
using UnityEngine;

public class IS_Cannon : InteractiveStuff
{
	public GameObject explosionEffect;
	public SkillParameter backDrift;

	public override IEnumerator IE_Execute()
	{
		float rand = Random.Range(0f, 1f);
		if (rand < successChance)
		{
			animator.SetTrigger ("Open");
			yield return null;
			yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo (0) [0].clip.length);
			// Only the first unfinished battle room is tried, and two rolls decide the outcome, so
			// successChance 0.5 clears a battle 25% of the time.
			for (int i = 0; i < DM.rooms.Count; i++)
			{
				if (DM.rooms [i].dungeonEvent == DUNGEONEVENT.BATTLE && !DM.rooms [i].eventFinished)
				{
					yield return new WaitForSeconds (1f);
					rand = Random.Range (0f, 1f);
					if (rand < successChance)
					{
						GM.PopEffect (explosionEffect, DM.rooms [i].transform, new Vector3 (0.2f, 0.2f, 0.2f), true);
						yield return new WaitForSeconds (1f);
						DM.rooms [i].SetEventBool (true);
						DM.rooms [i].SpotRoom (false);
						DM.rooms [i].SetRoomIcon (true);
						UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Succeed"));
					}
					else
						UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Failed"));
					break;
				}
				// Reached only when no earlier room broke the loop, so the failure message appears
				// once when no unfinished battle exists.
				if (i == DM.rooms.Count - 1)
					UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Failed"));
			}
		}
		else
		{
			hero = GM.CheckExploreSkill (EXPLORESKILL.SharpEye);
			if (hero != null)
			{
				UM.PopupReactionSpeech (hero.stats, hero.stats.ChaBUI.barPosition.transform, "Danger", false);
				yield return new WaitForSeconds (1f);
				animator.SetTrigger ("Miss");
				yield return new WaitForSeconds (0.3f);
				// A hero with SharpEye warns the party, and every entry hero gains 0.5 evasion
				// before backDrift is cast.
				for (int i = 0; i < GM.entryHero.Count; i++)
					GM.entryHero [i].stats.status.evasion += 0.5f;
			}
			else
			{
				animator.SetTrigger ("Miss");
				yield return new WaitForSeconds(0.3f);
			}
			CastSkill (backDrift, "_Miss");
			yield return new WaitForSeconds (1.5f);
		}
		FinishEvent(true);
	}

}
