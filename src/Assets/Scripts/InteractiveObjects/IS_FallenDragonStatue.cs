/*
 * Runs a fallen dragon statue that casts buffSkill, plays mapEffect at the first dungeon UI
 * element and calls TurnoffMap, then announces that the map was erased before finishing the event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_FallenDragonStatue : InteractiveStuff 
{
	public SkillParameter buffSkill;
	public GameObject mapEffect;

	public override IEnumerator IE_Execute()
	{
		animator.SetTrigger("Open");
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

		CastSkill (buffSkill, null);
		yield return new WaitForSeconds (1.5f);
		UM.PopupSpeechBubble (true, EXTEND.POPUP, TEXTCOLOR.YELLOW, localizingKey + "_Skill", buttonPosition, 0f, 2.5f, 1f, 2f);
		yield return new WaitForSeconds (1.5f);
		GameObject go = ObjectPool.Instance.PopFromPool (mapEffect, null);
		go.transform.position = DM.UI.allUI [0].transform.position;
		yield return new WaitForSeconds (0.5f);
		TurnoffMap ();


		yield return new WaitForSeconds (1f);
		UM.ShowInteractionMessage (Localization.Get (localizingKey+"_MapErased"));
		FinishEvent(true);
	}
}
