/*
 * Runs the shrine that concludes a quest. Interacting plays the quest's goal dialog, then either
 * starts the boss battle or marks the room finished and shows the quest clear.
 */
using System.Collections;
using UnityEngine;

public class IS_CultShrine : InteractiveStuff 
{
	public GameObject effect;

	public override void OnEnable()
	{
		base.OnEnable();
		// The effect is hidden for the FindCultShrine quest and in rooms already finished.
		if (GM.playingQuest.name == "Quest_Main_FindCultShrine" || (DM.playerRoom!=null && DM.playerRoom.eventFinished))
		{
			if (effect != null)
				effect.SetActive (false);
		}
		else
		{
			if (effect != null)
				effect.SetActive(true);
		}
	}
	// Normal Functions
	public override IEnumerator IE_Execute()
	{
		UM.popupText.mouseOver.gameObject.SetActive (false);
		DM.TurnOnOffDungeonUI (false);
		if (GM.playingQuest.goal_FinishDialog != null)
		{
			DM.playerRoom.dialogs.Add (GM.playingQuest.goal_FinishDialog);
		}
		UM.StartDialog (GM.playingQuest.goal_Dialog);
		// Waits frame by frame until the dialog and any help panel have both closed.
		while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
			yield return null;

		if (GM.playingQuest.boss != null)
		{
			DM.playerRoom.dungeonEvent = DUNGEONEVENT.BOSS;
			DM.StartBattle (GM.playingQuest.boss, true);
		}
		else
			FinishEvent (true);
	}

	/// <summary>
	/// isCheckClear is ignored; finishing always shows the quest clear.
	/// </summary>
	public override void FinishEvent (bool isCheckClear = true)
	{
		DM.playerRoom.SetEventBool(true);
		DM.ShowQuestClear ();
	}
}
