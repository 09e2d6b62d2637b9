/*
 * Handles a cult totem that behaves differently before and after the Quest_Main_Opening switch
 * condition holds. Before it, OnEnable makes the totem a free, locked Search, and ShowLocked
 * answers with escalating speech lines. After it, a locked interaction and IE_Execute both end in
 * IE_DestroyTotem. That coroutine either starts an ambush battle or rolls for nothing, loot or a
 * curse.
 */
using System.Collections;
using UnityEngine;

public class IS_CultTotem : InteractiveStuff 
{
	int firstSearchRepeated;
	public SkillParameter uncleanCurse;
	public MonsterEntryData monster;

	// Initialization
	public override void OnEnable()
	{
		base.OnEnable();
		if (!GM.CheckSwitchConditions ("Quest_Main_Opening", true))
		{
			animator.Rebind ();
			localizingKey = "MysteriousTotem";
			actionName = "Search";
			needSkill = EXPLORESKILL.NONE;
			staminaCost = 0;
			completeTime = 1f;
			DM.playerRoom.IS_state = STATE.LOCKED;
		}
	}

	//Normal Functions
	public override void ShowLocked()
	{
		if (!GM.CheckSwitchConditions ("Quest_Main_Opening", true))
		{
			// firstSearchRepeated counts attempts on this instance: attempts 1–2 use the first
			// line, 3–5 the second and later ones the third, each spoken through ownHeroList[1].
			if (firstSearchRepeated < 2)
			{
				UM.PopupSpeechBubble (true, EXTEND.POPUP, TEXTCOLOR.WHITE, "Event_Speech_FirstCultTotem", GM.ownHeroList[1].stats.ChaBUI.barPosition, 0f, 0.3f, 1f, 1.5f);
				SoundManager.Instance.PlayEmotionVoice ("Tila", Emotion.Normal, 1);
			}
			else if (firstSearchRepeated < 5)
			{
				UM.PopupSpeechBubble (true, EXTEND.POPUP, TEXTCOLOR.WHITE, "Event_Speech_FirstCultTotem2", GM.ownHeroList[1].stats.ChaBUI.barPosition, 0f, 0.3f, 1f, 1.5f);
				SoundManager.Instance.PlayEmotionVoice ("Tila", Emotion.Normal, 5);
			}
			else
			{
				UM.PopupSpeechBubble (true, EXTEND.POPUP, TEXTCOLOR.WHITE, "Event_Speech_FirstCultTotem3", GM.ownHeroList[1].stats.ChaBUI.barPosition, 0f, 0.3f, 1f, 1.5f);
				SoundManager.Instance.PlayEmotionVoice ("Tila", Emotion.Nonsense, 1);
			}
			firstSearchRepeated += 1;
			UM.PreventInput (false);
		}
		else
			StartCoroutine(IE_DestroyTotem());
	}
	public override IEnumerator IE_Execute()
	{
		ObjectPool.Instance.PopFromPool (unlockEffect, buttonPosition);
		DM.playerRoom.IS_state = STATE.NONE;
		// Destruction runs in its own coroutine, so IE_Execute ends at once.
		StartCoroutine(IE_DestroyTotem());
		yield break;
	}

	IEnumerator IE_DestroyTotem()
	{
		animator.SetTrigger("Open");
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

		if (DM.playerRoom.IS_state == STATE.AMBUSHED)
		{
			int rand = Random.Range(0, GM.entryHero.Count);
			UM.PopupReactionSpeech (GM.entryHero [rand].stats, GM.entryHero [rand].stats.ChaBUI.barPosition.transform, "Ambushed", false);
			yield return new WaitForSeconds(0.5f);
			DM.StartBattle(monster, true);
			FinishEvent(false);
			yield break;
		}

		// Without hero, successChance 0.7 gives 25% destroyed, 45% loot and 30% curse. With hero
		// set, the roll is capped at successChance, so the curse branch cannot occur and 0.7 gives
		// about 36% destroyed.
		float roll = Random.Range(0f, 1f);
		if (hero != null)
			roll = Random.Range(0f, successChance);
		
		if (roll < 0.25f)
		{
			UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Destroyed"));
		}
		else if (roll <= successChance) // Item
		{
			UM.ShowInteractionMessage (Localization.Get (localizingKey+"_ItemGet"));
			UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
		}
		else 
		{
			CastSkill (uncleanCurse, "_Casted");
		}
		GM.SetGameRecord ("TotemDestroyed", 1, false);
		FinishEvent(true);
	}

}
