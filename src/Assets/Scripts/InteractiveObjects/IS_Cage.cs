/*
 * Handles a locked cage whose occupant is chosen by ReleasePrisoner and placed at
 * prisonerPosition: a merchant, one of the prisoners or a region-specific enemy. SetRoomLootTable
 * fills the room's gainedItems from level-scaled settings, and OnEnable turns those into the
 * merchant's shop stock. IE_Execute plays the unlock effect and opening, then branches on the
 * released object. Without CharacterStats the merchant shop opens, a human is offered as a
 * recruit, and anything else starts an ambush battle. TurnOff clears the chosen occupant and hides
 * every candidate.
 */
using System.Collections;
using UnityEngine;

public class IS_Cage : InteractiveStuff
{
	public Transform prisonerPosition;
	public System.Collections.Generic.List<GameObject> prisoners;
	public GameObject merchant;
	public Animator merchantAnimator;
	public System.Collections.Generic.List<GameObject> ambushedEnemy;
	public System.Collections.Generic.List<MonsterEntryData> enemyData;

	public GameObject releasedPrisoner;

	// Initialization
	public override void OnEnable()
	{
		base.OnEnable();
		// Each gained entry becomes a ShopItem with stock equal to its quantity. Clearing
		// gainedItems afterwards means a later enable with no new loot keeps the existing
		// merchantItems instead of rebuilding them.
		if (DM.playerRoom.gainedItems.Count > 0)
		{
			DM.playerRoom.merchantItems.Clear();
			for (int i = 0; i < DM.playerRoom.gainedItems.Count; i++)
			{
				ShopItem newItem = new ShopItem ();
				newItem.item = DM.playerRoom.gainedItems [i].item;
				newItem.maxStock = DM.playerRoom.gainedItems [i].quantity;
				newItem.stock = newItem.maxStock;
				DM.playerRoom.merchantItems.Add(newItem);
			}
			DM.playerRoom.gainedItems.Clear();
		}
	}

	public override IEnumerator IE_Execute()
	{
		if (unlockEffect != null)
		{
			GameObject go = ObjectPool.Instance.PopFromPool(unlockEffect, null);
			go.transform.position = new Vector3(buttonPosition.position.x, buttonPosition.position.y, buttonPosition.position.z -0.1f);
			yield return new WaitForSeconds(1f);
		}
		animator.SetTrigger("Open");
		// Waiting one frame lets the Animator enter the triggered state, so the clip length read
		// next belongs to the opening clip.
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo (0) [0].clip.length);

		// If no occupant was released, the event ends as a failure.
		if (releasedPrisoner == null)
		{
			UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Failed"));
			FinishEvent (true);
			yield break;
		}
		UM.ShowInteractionMessage (Localization.Get (localizingKey+"_Unlocked"));	
		yield return new WaitForSeconds (0.5f);

		CharacterStats cha = releasedPrisoner.GetComponent<CharacterStats> ();
		// The merchant branch is chosen by the missing CharacterStats component, not by comparing
		// against the merchant field.
		if (cha == null)
		{
			UM.PopupSpeechBubble (true, EXTEND.POPUP, TEXTCOLOR.WHITE, "Merchant_Rescue", prisonerPosition, 0f, 2f, 1f, 1.5f);
			yield return new WaitForSeconds (1f);
			ItemManager.Instance.RenewShopItem (UM.merchantShop.slots, DM.playerRoom.merchantItems);
			UM.merchantShop.window.SetActive (true);
			UM.merchantShop.window.transform.position = Vector3.zero;
			// Navigation starts on the first active shop slot.
			for (int i = 0; i < UM.merchantShop.slots.Count; i++)
			{
				if (UM.merchantShop.slots [i].gameObject.activeSelf)
				{
					UM.SetNavigation (UM.merchantShop.slots [i].itemIcon.gameObject, false, null);
					break;
				}
			}
			// The goodbye bubble is added to merchantSpeech here and removed in OnDisable.
			UM.merchantSpeech += PopupByeSpeech;
		}
		else if (cha.race == RACE.HUMAN)
		{
			UM.PopupReactionSpeech (cha, cha.ChaBUI.barPosition.transform, "Rescued", true);
			yield return new WaitForSeconds (1.5f);
			// A hero is created whenever hiring is allowed. With fewer than five in the entry
			// party it joins at once at full status and the cage figure is hidden; otherwise only
			// the rescue message is shown.
			if (GM.JudgeHeroHireable ())
			{
				HeroControl hero = GM.CreateHero (cha.statsDB, GM.playingQuest.level, GM.ReturnHeroNameIndex (cha.statsDB.job), string.Empty, true);
				if (GM.entryHero.Count < 5)
				{
					UM.ShowInteractionMessage (Localization.Get ("HeroHasRescued_DirectIn"));
					yield return new WaitForSeconds (1.5f);
					GM.SetNewHeroInsertEntryProperPosition (hero);
					DM.SetPreviewCharactersToDungeon (DM.playerDirection);
					hero.stats.MakeMaxStatus ();
					cha.gameObject.SetActive (false);
				}
				else
				{
					UM.ShowInteractionMessage (Localization.Get ("HeroHasRescued"));
					yield return new WaitForSeconds (1.5f);
				}
			}
			else
			{
				UM.ShowInteractionMessage (Localization.Get ("HeroHasRescued_HeroListisFull"));
				yield return new WaitForSeconds (1.5f);
			}
			RecordManager.Instance.UnlockAchievement (RecordManager.AchievementID.DUNGEON_RescueHero);	
		}	
		else  
		{
			int rand = Random.Range (0, GM.entryHero.Count);
			UM.PopupReactionSpeech (GM.entryHero [rand].stats, GM.entryHero [rand].stats.ChaBUI.barPosition.transform, "Ambushed", false);
			yield return new WaitForSeconds (1f);
			// enemyData is indexed by the region's hash code, the same index ambushedEnemy uses in
			// ReleasePrisoner, so both lists must follow that order.
			DM.StartBattle (enemyData [GM.playingQuest.region.GetHashCode ()],true);
		}
		FinishEvent(true);
	}

	public override void SetRoomLootTable (DungeonRoom room)
	{
		// Gold bounds scale linearly with quest level: a minGold of 10 at level 3 gives a minimum
		// of 30.
		int questLevel = GameManager.Instance.playingQuest.level;
		ItemManager.Instance.SetLootTable (root.minGold * questLevel, root.maxGold * questLevel, questLevel, root.race, root.weaponAmount, root.weaponChance, root.weaponRarity, root.itemAmount, root.itemChance, root.itemRarity, room.gainedItems, true, false, null);
	}

	public virtual void ReleasePrisoner()
	{
		// One roll picks the occupant: below 0.25 a merchant, below successChance a hero,
		// otherwise an enemy. With successChance 0.6 that gives 25%, 35% and 40%, and a
		// successChance at or below 0.25 leaves no chance of a hero.
		float rand = Random.Range(0f, 1f);
		if (rand < 0.25f) // A merchant
		{
			releasedPrisoner = merchant;
			releasedPrisoner.SetActive (true);
			merchantAnimator.SetTrigger ("Finished");
			GM.SetGameRecord ("RescuedMerchant", 1, false);
		}
		else if (rand < successChance)// A hero
		{
			int i = Random.Range(0, prisoners.Count);
			releasedPrisoner = prisoners[i];
			releasedPrisoner.transform.Find ("Tile").gameObject.SetActive (false);
			GM.SetGameRecord ("RescuedHero", 1, false);
		}
		else 
		{
			releasedPrisoner = ambushedEnemy[GM.playingQuest.region.GetHashCode()];
			releasedPrisoner.transform.Find ("Tile").gameObject.SetActive (false);
		}
		releasedPrisoner.transform.position = prisonerPosition.position;
		// Mathf.Abs sets the y-scale sign explicitly on every call. At IS_position 0, a negative y
		// scale plus a 180-degree z turn nets a left-right mirror.
		if (DM.playerRoom.IS_position == 0)
		{
			releasedPrisoner.transform.localScale = new Vector3 (releasedPrisoner.transform.localScale.x, -Mathf.Abs (releasedPrisoner.transform.localScale.y), releasedPrisoner.transform.localScale.z);
			releasedPrisoner.transform.localRotation = Quaternion.identity;
			releasedPrisoner.transform.Rotate (0f, 0f, 180f);
		}
		else
		{
			releasedPrisoner.transform.localScale = new Vector3 (releasedPrisoner.transform.localScale.x, Mathf.Abs (releasedPrisoner.transform.localScale.y), releasedPrisoner.transform.localScale.z);
			releasedPrisoner.transform.localRotation = Quaternion.identity;
		}
		releasedPrisoner.SetActive(true);
	}

	public override void TurnOff()
	{
		base.TurnOff ();
		releasedPrisoner = null;
		foreach (GameObject go in prisoners)
			go.SetActive (false);
		foreach (GameObject go in ambushedEnemy)
			go.SetActive (false);
		merchant.SetActive (false);
	}

	public override void OnDisable()
	{
		base.OnDisable ();
		UM.merchantSpeech -= PopupByeSpeech;
	}

	public void PopupByeSpeech()
	{
		UM.PopupSpeechBubble (false, EXTEND.POPUP, TEXTCOLOR.WHITE, "Merchant_Bye", prisonerPosition, 0f, 1.5f, 1f, 1.5f);
	}
}
