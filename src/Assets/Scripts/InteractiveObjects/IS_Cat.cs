/*
 * Drives a cat encounter whose separate catAni object is moved to this object's position and
 * oriented to match. OnEnable reads needSkill and needItem from the states entry for the room's
 * IS_state, showing the cat idle for NONE and stunned otherwise. A locked interaction runs
 * IE_WakeUp, which wakes the cat, lets it flee or makes it attack. IE_Execute rolls for a present,
 * a buff or an attack, and an item used beforehand guarantees the friendly outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_Cat : InteractiveStuff
{
	public Animator catAni;
	public List<SkillParameter> catSkills;
	bool hasItemUsed;

	public override void OnEnable()
	{
		// A finished room hides the cat and skips the rest of the setup.
		if (DM.playerRoom != null && DM.playerRoom.eventFinished)
		{
			catAni.Rebind();
			catAni.gameObject.SetActive(false);
			return;
		}
		catAni.gameObject.transform.position = gameObject.transform.position;
		catAni.gameObject.SetActive(true);
		if (DM.playerRoom.IS_position == 0)
		{
			catAni.gameObject.transform.localScale = new Vector3 (catAni.gameObject.transform.localScale.x, -Mathf.Abs (catAni.gameObject.transform.localScale.y), catAni.gameObject.transform.localScale.z);
			catAni.gameObject.transform.localRotation = Quaternion.identity;
			catAni.gameObject.transform.Rotate (0f, 0f, 180f);
		}
		else
		{
			
			catAni.gameObject.transform.localScale = new Vector3 (catAni.gameObject.transform.localScale.x, Mathf.Abs (catAni.gameObject.transform.localScale.y), catAni.gameObject.transform.localScale.z);
			catAni.gameObject.transform.localRotation = Quaternion.identity;
		}
		button = UM.pressButton;

		if (DM.playerRoom != null && states.Find(x => x.state == DM.playerRoom.IS_state) != null)
		{
		needSkill = states.Find(x => x.state == DM.playerRoom.IS_state).needSkill;
		needItem = states.Find(x => x.state == DM.playerRoom.IS_state).needItem;
			if (DM.playerRoom.IS_state == STATE.NONE)
				catAni.Rebind();
			else
			{
				catAni.SetBool ("StunBool", true);
				catAni.SetTrigger("Stun");
			}
		}

		if (GM.CheckSwitchConditions ("Dialog_Battle_PurintheWitch", false))
		{
			localizingKey = catAni.gameObject.name;
		}
			// Reset on every enable so an item used on an earlier visit does not carry over.
			hasItemUsed = false;
	}

	public override void OnDisable()
	{
		base.OnDisable();
		catAni.Rebind();
		catAni.gameObject.SetActive(false);
	}

	public override void UseItem()
	{
		hasItemUsed = true;
		base.UseItem();
	}

	public override void ShowLocked()
	{
		StartCoroutine(IE_WakeUp());
	}

	IEnumerator IE_WakeUp()
	{
		catAni.Rebind ();
		catAni.SetTrigger ("Item");
		yield return new WaitForSeconds(2f);
		// Roll bands are below successChance to wake, the next 0.2 to flee and the rest to attack;
		// successChance 0.5 gives 50%, 20% and 30%.
		float random = Random.Range(0f, 1f);
		if (random < successChance)
		{
			// Switching to NONE and refreshing the requirements sends the next interaction down
			// the unlocked path. Input is released here because nothing else follows.
			DM.playerRoom.IS_state = STATE.NONE;
			needSkill = states.Find(x => x.state == DM.playerRoom.IS_state).needSkill;
			needItem = states.Find(x => x.state == DM.playerRoom.IS_state).needItem;
			UM.ShowInteractionMessage (Localization.Get ("Cat_WakeUp"));
			UM.PreventInput (false);
		}
		else if (random < successChance + 0.2f)
		{
			catAni.SetTrigger ("Flee");
			yield return new WaitForSeconds (catAni.GetCurrentAnimatorClipInfo (0) [0].clip.length);
			UM.ShowInteractionMessage (Localization.Get ("Cat_Flee"));
			FinishEvent (true);
		}
		else
			StartCoroutine (IE_CatAttack ());
	}

	IEnumerator IE_CatAttack()
	{
		catAni.SetTrigger("Attack");
		yield return new WaitForSeconds(1f);
		CastSkill(catSkills[1], null);
		// The claw skill lands one second in, so the remaining wait is the attack clip length
		// minus that second.
		yield return new WaitForSeconds(catAni.GetCurrentAnimatorClipInfo(0)[0].clip.length - 1f);
		catAni.SetTrigger ("Flee");
		yield return new WaitForSeconds(catAni.GetCurrentAnimatorClipInfo(0)[0].clip.length);
		UM.ShowInteractionMessage(Localization.Get("Cat_ClawFlee"));
		FinishEvent(true);
	}

	public override IEnumerator IE_Execute()
	{
		GM.SetGameRecord ("PattheCat", 1, false);
		float random = Random.Range(0f, 1f);
		if (random < successChance || hasItemUsed) // Buff
		{
			random = Random.Range(0f, 1f);
			// Present and buff are equally likely; the present opens the loot window with the
			// room's gainedItems.
			if (random < 0.5f) //Item
			{
				UM.ShowInteractionMessage(Localization.Get("Cat_Present"));
				UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);		
				FinishEvent(true);
				catAni.SetTrigger("Flee");
			}
			else //Skill
			{
				catAni.SetTrigger("Skill_Buff");
				yield return new WaitForSeconds(1f);
				CastSkill(catSkills[0], null);
				UM.ShowInteractionMessage(Localization.Get("Cat_Cute"));
				FinishEvent(true);
				catAni.SetTrigger("Flee");
			}
			RecordManager.Instance.UnlockAchievement (RecordManager.AchievementID.DUNGEON_PattheCat);
		}
		else // Clean Attack
		{
			StartCoroutine(IE_CatAttack());
		}
	}
}
