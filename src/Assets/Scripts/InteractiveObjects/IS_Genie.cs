/*
 * Runs a wish-granting NPC event. IE_Execute greets the party and opens the choice menu with
 * choiceSlots, and each NGUI_ method starts the coroutine for one menu option. Most option
 * coroutines hide the menu, block input, show a speech line keyed by localizingKey plus the option
 * key, play Skill_Buff, apply the effect and end through IE_FinishWish, which says farewell and
 * calls FinishEvent; FinishEvent is overridden to play Coma. Options that cannot apply are
 * redirected. Trait, map reveal and codex fall back to IE_RecoverMental, and teleport, map erase
 * and non-treasure room events fall back to the quest when its switch condition is unmet and the
 * quest level is above 7.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_Genie : InteractiveStuff
{
    public List<ChoiceSlot> choiceSlots;
    public int choiceCount;
    public Transform barPosition;

    /// <summary>
    /// Direction value passed to every speech bubble; OnEnable sets it from the room's IS_position.
    /// </summary>
    int direction;

    /// <summary>
    /// The quest whose name IE_StartQuest starts and whose switch condition gates several options.
    /// </summary>
    public QuestData quest;

    public GameObject mapEffect;

    public DUNGEONEVENT treasure;
    public DUNGEONEVENT bonfire;

    public GameObject teleportEffect;
    public GameObject traitEffect;

    public override void OnEnable()
    {
        // The shared press button from UM is used as this event's button, and IE_Teleport hides
        // it.
        button = UM.pressButton;

        if (DM.playerRoom.IS_position == 0)
        {
            direction = 7;
        }
        else
        {
            direction = 5;
        }

        animator.SetTrigger("Flee");
    }

    public override IEnumerator IE_Execute()
    {
        UM.popupText.mouseOver.gameObject.SetActive(false);

        animator.SetTrigger("Awake");
        yield return null;

        // Waits one frame and then the Awake clip's length, so the greeting appears after the
        // wake-up animation.
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        
        UM.PopupSpeechBubble(true, direction, TEXTCOLOR.YELLOW, localizingKey + "_Greeting", barPosition, 1.2f, 0f, 1f, 2f);
        yield return new WaitForSeconds(2f);

        UM.PreventInput(false);

        // Input is released before the menu opens so the player can pick an option; each option
        // blocks input again.
        DM.UI.choiceMenu.Initialize(choiceSlots, choiceCount, this);
    }

    public override void FinishEvent(bool isCheckClear = true)
    {
        base.FinishEvent(isCheckClear);

        animator.SetTrigger("Coma");
    }

    /// <summary>
    /// Every option line is a speech bubble built from localizingKey plus the option key.
    /// </summary>
    public override void ShowChoiceResult(string key)
    {
        UM.PopupSpeechBubble(true, direction, TEXTCOLOR.YELLOW, localizingKey + key, barPosition, 1.2f, 0f, 1f, 2f);
    }

    /// <summary>
    /// staminaRecover defaults to 0, which skips the stamina change.
    /// </summary>
    public void NGUI_UseSkill(SkillParameter skill, int staminaRecover = 0)
    {
        StartCoroutine(IE_UseSKill(skill, staminaRecover));
    }

    IEnumerator IE_UseSKill(SkillParameter skill, int staminaRecover)
    {
        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        ShowChoiceResult("_" + skill.skillName);
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1f);

        CastSkill(skill, "_" + skill.skillName + "_Casted");
        
        if (staminaRecover != 0)
        {
            DM.AdjustStamina(staminaRecover);
        }

        yield return new WaitForSeconds(2f);

        StartCoroutine(IE_FinishWish());
    }

    public void NGUI_GiveItem(ItemData item = null)
    {
        StartCoroutine(IE_GiveItem(item));
    }

    IEnumerator IE_GiveItem(ItemData item)
    {
        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        DM.playerRoom.gainedItems.Clear();

        string key = string.Empty;

        if (item == null)
        {
            // With no item given, one treasure drop is rolled at quest level plus 2, and its first
            // argument is true about two times in three.
            ItemManager.Instance.SetDropItem(Random.Range(0f, 1f) > 0.33f, RACE.TREASURE, GM.playingQuest.level + 2, RARITY.NORMAL, 1, 1f, DM.playerRoom.gainedItems);

            key = "_RareItem_Success";
        }
        else
        {
            // A given item is added as a single unit under the _RareItem_Fail key.
            GainedItem targetItem = new GainedItem();

            targetItem.quantity = 1;
            targetItem.item = item;

            DM.playerRoom.gainedItems.Add(targetItem);

            key = "_RareItem_Fail";
        }

        ShowChoiceResult(key);
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1.5f);

        UM.ShowInteractionMessage(Localization.Get(localizingKey + key + "_Casted"));
        UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);

        // Input is re-enabled only while the loot window is open, and the loop polls each frame
        // until the player closes it.
        UM.PreventInput(false);

        while (UM.lootItem.window.activeInHierarchy)
        {
            yield return null;
        }

        UM.PreventInput(true);

        StartCoroutine(IE_FinishWish());
    }

    public void NGUI_StartBattle(MonsterEntryData mon = null, string key = "")
    {
        StartCoroutine(IE_StartBattle(mon, key));
    }

    /// <summary>
    /// Unlike the other options, this one does not go through IE_FinishWish: it ends by starting a
    /// battle with the given monster entry or, when none is given, the one SetMonster picks for the
    /// room.
    /// </summary>
    IEnumerator IE_StartBattle(MonsterEntryData mon, string key)
    {
        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        ShowChoiceResult(key);
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1.5f);

        if (mon == null)
        {
            DM.playerRoom.SetMonster();
        }
        else
        {
            DM.playerRoom.monsterEntryData = mon;
        }
        DM.StartBattle(DM.playerRoom.monsterEntryData, true);
    }

    public void NGUI_MakeRoomEvent(DUNGEONEVENT roomEvent)
    {
        StartCoroutine(IE_MakeRoomEvent(roomEvent));
    }

    /// <summary>
    /// Places a room event of the given kind, then reveals and marks every room that holds that
    /// event.
    /// </summary>
    IEnumerator IE_MakeRoomEvent(DUNGEONEVENT roomEvent)
    {
        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        string key = string.Empty;

        if (roomEvent == DUNGEONEVENT.TREASURE)
        {
            key = "_RareItem_Treasure";
        }
        else
        {
            // Any event other than TREASURE, including REST from IE_StartQuest, is redirected to
            // the quest when its switch condition is unmet and the quest level is above 7.
            if (!GM.CheckSwitchConditions(quest.name) && GM.playingQuest.level > 7) 
            {
                StartCoroutine(IE_StartQuest());
                yield break;
            }

            key = "_Adventure_Bonfire";
        }

        ShowChoiceResult(key);
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1f);

        DM.SetRoomEvent(5, roomEvent);
        DM.CastRevealEffect("Explore_Dowsing");
       
        yield return new WaitForSeconds(0.5f);

        // Every room with a matching event is spotted and given its icon, not only the one just
        // placed.
        foreach(DungeonRoom room in DM.rooms)
        {
            if (room.dungeonEvent == roomEvent)
            {
                room.SpotRoom(false);
                room.SetRoomIcon(true);
            }
        }

        yield return new WaitForSeconds(1f);

        UM.ShowInteractionMessage(Localization.Get(localizingKey + key + "_Casted"));

        yield return new WaitForSeconds(2f);

        StartCoroutine(IE_FinishWish());
    }

    public void NGUI_GiveGold()
    {
        StartCoroutine(IE_GiveGold());
    }

    IEnumerator IE_GiveGold()
    {
        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        DM.playerRoom.gainedItems.Clear();

        float chance = Random.Range(0f, 1f);

        // Each hero multiplies the roll by 1 + 0.1 × findGold. Example: a roll of 0.3 with two
        // heroes at findGold 1 gives 0.3, then 0.33, then 0.363.
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            chance += chance * 0.1f * GM.entryHero[i].stats.adjust.findGold;
        }

        int gold = 0;
        string key = string.Empty;

        // Low rolls give just 1 gold; in the example above, a raw 0.3 would have landed here
        // without the bonus.
        if (chance < 0.33f)
        {
            gold = 1;
            key = "_Rich_Normal";
        }
        else if (chance < successChance)
        {
            // The good result grants gold equal to what the player currently owns, rounded.
            gold = Mathf.RoundToInt(GM.ownGold);
            key = "_Rich_Good";
        }
        else
        {
            ShowChoiceResult("_Rich_Bad");
            yield return new WaitForSeconds(2f);

            animator.SetTrigger("Skill_Buff");
            yield return null;

            yield return new WaitForSeconds(1f);
            
            // The bad result removes half of the owned gold, rounded, and skips the loot window.
            GM.AdjustOwnGold(-Mathf.RoundToInt(GM.ownGold * 0.5f));

            UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Rich_Bad_Casted"));
            yield return new WaitForSeconds(2f);

            StartCoroutine(IE_FinishWish());

            yield break;
        }

        ShowChoiceResult(key);
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1f);

        UM.ShowInteractionMessage(Localization.Get(localizingKey + key + "_Casted"));

        GainedItem goldItem = new GainedItem();

        goldItem.quantity = gold;

        // The loot icon depends on the amount: 5000 or more uses goldItem[2], more than 1000 uses
        // goldItem[1], and anything up to 1000, including the 1-gold result, uses goldItem[0].
        if (goldItem.quantity >= 5000)
        {
            goldItem.item = ItemManager.Instance.goldItem[2];
        }
        else if (goldItem.quantity > 1000)
        {
            goldItem.item = ItemManager.Instance.goldItem[1];
        }
        else
        {
            goldItem.item = ItemManager.Instance.goldItem[0];
        }

        DM.playerRoom.gainedItems.Add(goldItem);

        UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);

        UM.PreventInput(false);

        while (UM.lootItem.window.activeInHierarchy)
        {
            yield return null;
        }

        UM.PreventInput(true);
        StartCoroutine(IE_FinishWish());
    }

    public void NGUI_StartQuest()
    {
        StartCoroutine(IE_StartQuest());
    }

    /// <summary>
    /// Starts the quest only when its switch condition is unmet. Otherwise it picks one of three
    /// alternatives at random (the integer Random.Range gives 0 to 2): a REST room event, a
    /// teleport or a map erase. Because the condition holds in that branch, those coroutines do not
    /// redirect back here.
    /// </summary>
    IEnumerator IE_StartQuest()
    {
        if (!GM.CheckSwitchConditions(quest.name))
        {
            DM.UI.choiceMenu.gameObject.SetActive(false);
            UM.PreventInput(true);

            ShowChoiceResult("_Adventure_Quest");
            yield return new WaitForSeconds(2f);

            animator.SetTrigger("Skill_Buff");
            yield return null;

            yield return new WaitForSeconds(1.5f);

            GM.StartQuest(quest.name);
            
            yield return new WaitForSeconds(2f);

            StartCoroutine(IE_FinishWish());
        }
        else
        {
            int rand = Random.Range(0, 3);

            switch(rand)
            {
                case 0:
                    StartCoroutine(IE_MakeRoomEvent(DUNGEONEVENT.REST));
                    break;
                case 1:
                     StartCoroutine(IE_Teleport());
                    break;
                case 2:
                     StartCoroutine(IE_EraseMap());
                    break;
            }
        }

        yield break;
    }

    public void NGUI_Teleport()
    {
        StartCoroutine(IE_Teleport());
    }

    IEnumerator IE_Teleport()
    {
        if (!GM.CheckSwitchConditions(quest.name) && GM.playingQuest.level > 7) 
        {
            StartCoroutine(IE_StartQuest());
            yield break;
        }

        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        ShowChoiceResult("_Adventure_Teleport");
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1f);

        // The current room's event flag is set before the party moves away.
        DM.playerRoom.SetEventBool(true);

        DungeonRoom room = null;

        // The destination depends on the quest goal: the boss room, the first unfinished quest or
        // battle room, or the exit; if none matches, it falls back to the first room.
        switch (GM.playingQuest.goal)
        {
            case QUESTGOAL.BOSS:
                room = DM.rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.BOSS);
                break;
            case QUESTGOAL.RESOURCE:
            case QUESTGOAL.CLEANSE:
                room = DM.rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.QUEST && !x.eventFinished);
                break;
            case QUESTGOAL.HUNT:
                room = DM.rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.BATTLE && !x.eventFinished);
                break;
            case QUESTGOAL.CARTOGRAPH:
            case QUESTGOAL.ESCAPE:
                room = DM.rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.EXIT);
                break;
        }

        if (room == null)
        {
            room = DM.rooms[0];
        }

        foreach(HeroControl hero in GM.entryHero)
        {
            GM.PopEffect(teleportEffect, hero.stats.ChaAni.hitPosition, hero.stats.ChaAni.transform.localScale, true); 
            hero.stats.ChaAni.animator.SetTrigger("Hit");
        }

        // Moves the party with zero offsets, which is why the button is hidden and FinishEvent is
        // called directly instead of through IE_FinishWish.
        DM.MovePlayer((int)DUNGEONDIR.SOUTH, Vector3.zero, Vector3.zero, room);
        
        button.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);

        FinishEvent();
    }

    public void NGUI_EraseMap()
    {
        StartCoroutine(IE_EraseMap());
    }

    IEnumerator IE_EraseMap()
    {
        if (!GM.CheckSwitchConditions(quest.name) && GM.playingQuest.level > 7) 
        {
            StartCoroutine(IE_StartQuest());
            yield break;
        }

        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        ShowChoiceResult("_Adventure_EraseMap");
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1f);
             
        // The pooled map effect is placed at the first UI element's position before TurnoffMap
        // runs.
        GameObject effect = Singleton<ObjectPool>.Instance.PopFromPool(mapEffect, null);
        effect.transform.position = DM.UI.allUI[0].transform.position;
    
        yield return new WaitForSeconds(0.5f);

        TurnoffMap();
        yield return new WaitForSeconds(1f);

        // The message uses a fixed localization key rather than localizingKey.
        UM.ShowInteractionMessage(Localization.Get("FallenDragonStatue_MapErased"));
        yield return new WaitForSeconds(2f);
        
        StartCoroutine(IE_FinishWish());
    }

    public void NGUI_GetTrait()
    {
        StartCoroutine(IE_GetTrait());
    }

    /// <summary>
    /// Gives a random trait to one character from the available list; an empty list falls back to
    /// IE_RecoverMental. This option shows no Skill_Buff animation, and the trait window is closed
    /// after 3 seconds.
    /// </summary>
    IEnumerator IE_GetTrait()
    {
        List<CharacterStats> list = GM.ReturnTraitAvailableList();

        if (list.Count > 0)
        {
            DM.UI.choiceMenu.gameObject.SetActive(false);
            UM.PreventInput(true);
            
            ShowChoiceResult("_Wisdom_Trait");
            yield return new WaitForSeconds(2f);

            int random = Random.Range(0, list.Count);

            UM.ShowGainedTrait(list[random].AddRandomTrait(), list[random]);
            yield return new WaitForSeconds(3f);

            UM.traitGet.window.SetActive(false);

            StartCoroutine(IE_FinishWish());
        }
        else
        {
            StartCoroutine(IE_RecoverMental());
        }
    }
    
    public void NGUI_RecoverMental()
    {
        StartCoroutine(IE_RecoverMental());
    }

    IEnumerator IE_RecoverMental()
    {
        DM.UI.choiceMenu.gameObject.SetActive(false);
        UM.PreventInput(true);

        ShowChoiceResult("_Wisdom_Mental");
        yield return new WaitForSeconds(2f);

        animator.SetTrigger("Skill_Buff");
        yield return null;

        yield return new WaitForSeconds(1f);

        foreach(HeroControl hero in GM.entryHero)
        {
            GM.PopEffect(traitEffect, hero.stats.ChaAni.hitPosition, hero.stats.ChaAni.transform.localScale, true);
        }

        yield return new WaitForSeconds(1f);

        foreach(HeroControl hero in GM.entryHero)
        {
            // Every entry hero is given the EAGER condition after their effects have played.
            hero.stats.condition.AdjustCondition(CONDITION.EAGER, hero.stats, true, true);
        }
        yield return new WaitForSeconds(1f);

        UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Wisdom_Mental_Casted"));

        yield return new WaitForSeconds(2f);

        StartCoroutine(IE_FinishWish());
    }

    public void NGUI_RevealMap()
    {
        StartCoroutine(IE_RevealMap());
    }

    IEnumerator IE_RevealMap()
    {
        // An already revealed map makes this option fall back to IE_RecoverMental.
        if (!DM.isMapRevealed)
        {
            DM.UI.choiceMenu.gameObject.SetActive(false);
            UM.PreventInput(true);

            ShowChoiceResult("_Wisdom_RevealMap");
            yield return new WaitForSeconds(2f);

            animator.SetTrigger("Skill_Buff");
            yield return null;
            
            yield return new WaitForSeconds(1f);

            DM.CastRevealEffect();
            DM.RevealAllRoom();

            yield return new WaitForSeconds(1f);

            UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Wisdom_RevealMap_Casted"));
            
            yield return new WaitForSeconds(2f);

            StartCoroutine(IE_FinishWish());
        }
        else
        {
            StartCoroutine(IE_RecoverMental());
        }
    }

    public void NGUI_GetCodex()
    {
        StartCoroutine(IE_GetCodex());
    }

    IEnumerator IE_GetCodex()
    {
        // Runs only while the codex has uncharted entries; otherwise it falls back to
        // IE_RecoverMental.
        if (GM.codex.CheckUncharted()) 
        {
            DM.UI.choiceMenu.gameObject.SetActive(false);
            UM.PreventInput(true);
            
            ShowChoiceResult("_Wisdom_Codex");
            yield return new WaitForSeconds(2f);

            animator.SetTrigger("Skill_Buff");
            yield return null;

            yield return new WaitForSeconds(1f);

            GM.GetRandomCodex();

            UM.PreventInput(false);

            // Input stays enabled until the player closes the codex window that GetRandomCodex
            // opens.
            while (UM.codexGet.window.activeInHierarchy)
            {
                yield return null;
            }

            UM.PreventInput(true);

            StartCoroutine(IE_FinishWish());
        }
        else
        {
            StartCoroutine(IE_RecoverMental());
        }
    }

    IEnumerator IE_FinishWish()
    {
        UM.PopupSpeechBubble(true, direction, TEXTCOLOR.YELLOW, localizingKey + "_Finished", barPosition, 1.2f, 0f, 1f, 2f);
        yield return new WaitForSeconds(1f);

        FinishEvent();
    }

    /// <summary>
    /// The genie never spawns during the quest with this exact name; in every other case the base
    /// conditions decide.
    /// </summary>
    public override bool CheckConditions(int questLevel, REGION questRegion, DUNGEONEVENT dEvent)
    {
        if (GameManager.Instance.playingQuest.name == "Quest_Bounty_GenieoftheLamp")
        {
            return false;
        }

        return base.CheckConditions(questLevel, questRegion, dEvent);
    }
}
