/*
 * Defines the base behavior for objects the party interacts with inside dungeon rooms, plus two
 * serializable holders for loot and per-state requirements. While enabled, an object reads the
 * player room's IS_state to pick its required skill or item. Hovering over it configures the
 * shared UI PressButton, whose finished event calls CalculateResult by method name.
 * CalculateResult then routes to a hero skill, an item, a locked message or a plain Execute, and
 * subclasses supply the coroutine in IE_Execute, usually ending in FinishEvent. Room setup uses
 * CheckConditions, SetRoomLootTable, RunPostProcess and the demand-item helpers, and count tracks
 * placements across rooms.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

//Initial Interactive stuff Roottable
[System.Serializable]
public class RootTable
{
    /// <summary>
    /// Gold bounds are per quest level: SetRoomLootTable multiplies them, so 10 and 20 at level 3
    /// become 30 and 60.
    /// </summary>
    public int minGold;
    public int maxGold;
    public int level;
    public RACE race;
    public int weaponAmount;
    public float weaponChance;
    public RARITY weaponRarity;
    public int itemAmount;
    public float itemChance;
    public RARITY itemRarity;
}

/// <summary>
/// Requirements that apply while the room holds a given STATE. OnEnable and IE_Unlock copy
/// needSkill and needItem from the matching entry, and MakeDemandItem reads needItem by region
/// index.
/// </summary>
[System.Serializable]
public class IS_State
{
    public STATE state;
    public EXPLORESKILL needSkill;
    public ItemData needItem;
    /// <summary>
    /// Odds that RunPostProcess keeps this state; the default 1 always passes.
    /// </summary>
    public float chance = 1;
}

public class InteractiveStuff : MonoBehaviour
{
    public string localizingKey;
    public string actionName;
    public EXPLORESKILL needSkill;
    public string skillTrigger;
    [SerializeField] private float m_successChance;
    /// <summary>
    /// Adds 0.1 when the Lust explore check finds a hero, so 0.5 reads as 0.6; the setter stores
    /// the raw value.
    /// </summary>
    public float successChance
    {
        get
        {
            if(GM.CheckExploreSkill(EXPLORESKILL.Lust))
            {
                return m_successChance + 0.1f;
            }
            else
            {
                return m_successChance;
            }
        }
        set
        {
            m_successChance = value;
        }
    }

    public ItemData needItem;
    public int staminaCost;
    public bool isRepeat;
    public GameObject unlockEffect;

    public RootTable root;
    public List<Switches> switches;

    [Header("<Conditions>")]
    public float encounterChance = 1;

    public int level;
    public List<REGION> regions;
    public List<DUNGEONEVENT> roomEvents;
    /// <summary>
    /// Placement cap checked in CheckConditions. DungeonRoom.SetInteractiveStuff raises count each
    /// time a room takes this object, so a maxCount of 0 never places it.
    /// </summary>
    public int maxCount;
    public int count;

    public bool isNocturnal;

    public List<IS_State> states;

    [Header("<Cash>")]
    public HeroControl hero;
    public Animator animator;
    public PressButton button;
    public List<GameObject> decorations;
    [SerializeField] private Transform m_buttonPosition;
    /// <summary>
    /// Looks up a child named ButtonPosition once and falls back to this object's own transform
    /// when none exists.
    /// </summary>
    public Transform buttonPosition
    {
        get
        {
            if (m_buttonPosition == null)
            {
                m_buttonPosition = transform.Find("ButtonPosition");
            }
            return m_buttonPosition != null ? m_buttonPosition : transform;
        }
        set
        {
            m_buttonPosition = value;
        }
    }
    public Transform firePoint;

    DungeonManager m_DM;
    /// <summary>
    /// DM and GM are fetched lazily from their singletons on first use.
    /// </summary>
    protected DungeonManager DM
    {
        get
        {
            if(m_DM == null)
            {
                m_DM = DungeonManager.Instance;
            }
            return m_DM;
        }
        set
        {
            m_DM = value;
        }
    }
    GameManager m_GM;
    protected GameManager GM
    {
        get
        {
            if(m_GM == null)
            {
                m_GM = GameManager.Instance;
            }
            return m_GM;
        }
        set
        {
            m_GM = value;
        }
    }
    /// <summary>
    /// Set only in Awake, unlike DM and GM.
    /// </summary>
    protected UIManager UM;

    public float completeTime = 1;

    private void Awake()
    {
        GM = GameManager.Instance;
        UM = UIManager.Instance;
    }



    public virtual void Start()
    {
        if (GM.questEvent != null)
        {
            if(GM.questEvent.eventType == QUESTEVENT.STAMINA_INTERACTION)
            {
                // Raises the cost by the quest event's index, e.g. 2 plus index 3 gives 5; this
                // runs once per Start.
                staminaCost += GM.questEvent.eventIndex;
            }
        }
    }

    public virtual void OnEnable()
    {
        button = UM.pressButton;

        if (animator != null && DM.playerRoom != null)
        {
            // Shows the finished pose at once when the player is in a room whose event is already
            // done.
            if (DM.playerRoom.eventFinished)
            {
                animator.SetTrigger("Finished");
            }
        }
        
        foreach (GameObject g in decorations)
        {
            if (g != null)
            {
                g.SetActive(false);
            }
        }
        // Hides every decoration, then shows the one at the quest region's enum value. Once the
        // list is non-empty, it needs an entry at each region index.
        if (decorations.Count > 0)
        {
            if (decorations[GM.playingQuest.region.GetHashCode()] != null)
            {
                decorations[GM.playingQuest.region.GetHashCode()].SetActive(true);
            }
        }

        if(DM.playerRoom != null)
        {
            // Copies the requirements for the room's current state; if no entry matches, the
            // previous needSkill and needItem stay.
            if(states.Find(x => x.state == DM.playerRoom.IS_state) != null)
            {
                needSkill = states.Find(x => x.state == DM.playerRoom.IS_state).needSkill;
                needItem = states.Find(x => x.state == DM.playerRoom.IS_state).needItem;
            }
        }
    }
    
    public virtual void OnMouseOver()
    {
        // Skips while the pointer is over UI, for finished one-shot events, and while the button
        // is already up. Setup therefore runs once per hover, until OnMouseExit hides the button.
        if (UICamera.Raycast(Input.mousePosition)) //Mouse is over UI;
            return;

        if (DM.playerRoom.eventFinished && !isRepeat)
            return;

        if (button.gameObject.activeSelf)
            return;

        UM.PopupMouseOverText(localizingKey, new Vector3(buttonPosition.position.x, buttonPosition.position.y + 0.8f, buttonPosition.position.z));
        SetPressButton();
    }

    public virtual void SetPressButton()
    {
        // All objects share the button, so the previous owner's Interaction flag is cleared before
        // this one takes it over.
        if(button.IS != null && button.IS.animator != null)
        {
            button.IS.animator.SetBool("Interaction", false);
        }
        button.gameObject.SetActive(true);
        button.tweenScale.enabled = false;
        button.transform.position = new Vector3(buttonPosition.position.x, buttonPosition.position.y, 0);
        button.completeTime = completeTime;
        button.finishedEvent.Clear();
        button.finishedEvent.target = this;
        // Invoked by name when the press completes, so renaming CalculateResult breaks this link.
        button.finishedEvent.methodName = "CalculateResult";
        button.IS = this;
        button.actionName.text = Localization.Get(actionName);
        button.icon.spriteName = "Interaction_" + actionName;

        // The stamina cost is shown only once the record holds at least one completed quest.
        if (staminaCost > 0 && GM.gameRecord.ContainsKey("CompletedQuest") && GM.gameRecord["CompletedQuest"] > 0)
        {
            button.staminaCost.text = Localization.Get("StaminaCost") + " : " + staminaCost;
        }
        else
        {
            button.staminaCost.text = string.Empty;
        }

        // A hero with the needed skill takes priority: the label switches to the skill, and the
        // method returns before the item and fire labels are applied.
        if (needSkill != EXPLORESKILL.NONE)
        {
            hero = GM.CheckExploreSkill(needSkill);
            if (hero != null)
            {
                button.actionName.text = Localization.Get("Explore_" + needSkill.ToString());
                button.icon.spriteName = "Explore_" + needSkill.ToString();
                button.staminaCost.text = string.Empty;
                return;
            }
        }

        if (needItem != null)
        {
            if(ItemManager.Instance.CheckInventoryItem(needItem, true) > 0)
            {
                string itemName = string.Empty;
                // Token items drop the six-character Token_ prefix before lookup; e.g. Token_X
                // shows the Token label followed by the localized X.
                if(!needItem.itemName.Contains("Token_"))
                {
                    itemName = Localization.Get(needItem.itemName);
                }
                else
                {
                    itemName = Localization.Get("Token") + " : " + Localization.Get(needItem.itemName.Substring(6));
                }
                button.actionName.text = Localization.Get("Use") + " : " + itemName;
                button.icon.spriteName = needItem.itemIconName;
                button.staminaCost.text = string.Empty;
            }
        }

        SetPressButtonFire();
    }

    public virtual void SetPressButtonFire()
    {
        // Only a Torch requirement can switch the label to setting fire, and only when
        // CheckFireSkill returns a hero.
        if (needItem != null && needItem.name == "Torch")
        {
            hero = CheckFireSkill();
            if (hero != null)
            {
                button.actionName.text = Localization.Get("SettheFire");
                button.icon.spriteName = "Interaction_SettheFire";
                button.staminaCost.text = string.Empty;
            }
        }
    }

    public virtual void OnMouseExit()
    {
        UM.popupText.mouseOver.gameObject.SetActive(false);
        button.gameObject.SetActive(false);
    }

    public virtual void CalculateResult()
    {
        // Input stays blocked until a later step releases it; ShowLocked, IE_Unlock and
        // FinishEvent each call PreventInput(false).
        UM.PreventInput(true);
        button.gameObject.SetActive(false);

        if (needItem != null && needItem.name == "Torch")
        {
            hero = CheckFireSkill();
        }
        else
        {
            hero = GM.CheckExploreSkill(needSkill);
        }
        
        // The order is skill, then an item held in the inventory, then the locked message, then a
        // plain attempt. Stamina is charged only in that last case.
        if (hero != null)
        {
            UseHeroSkill();
        }
        else if(ItemManager.Instance.CheckInventoryItem(needItem, true) > 0)
        {
            hero = GM.entryHero[0]; //Only items can use by the leader
            UseItem();
        }
        else if(DM.playerRoom.IS_state == STATE.LOCKED)
        {
            ShowLocked();
        }
        else
        {
            if(staminaCost != 0)
            {
                DM.AdjustStamina(-staminaCost);
            }
            Execute();
        }
    }

    public virtual void UseHeroSkill()
    {
        // With a trigger set, the hero's animation component gets this object as interObj and
        // plays the trigger. With none, the effect runs at once.
        if (skillTrigger != string.Empty)
        {
            hero.stats.ChaAni.interObj = this;
            hero.stats.ChaAni.animator.SetTrigger(skillTrigger);
        }
        else
        {
            Execute();
        }
    }

    public virtual void UseItem()
    {
        // The item is spent before any animation. The hero plays the generic Item trigger rather
        // than skillTrigger, which here only decides whether an animation is used at all.
        ItemManager.Instance.SpendMatchedItem(needItem, 1);
        if (skillTrigger != string.Empty)
        {
            hero.stats.ChaAni.interObj = this;
            hero.stats.ChaAni.animator.SetTrigger("Item");
        }
        else
        {
            Execute();
        }
    }

    public virtual void ShowLocked()
    {
        if (animator != null)
        {
            animator.SetTrigger("Locked");
        }
        // The message key is localizingKey plus _Locked. Input is released here because no
        // coroutine follows.
        UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Locked"));
        UM.PreventInput(false);
    }

    public virtual void Execute()
    {
        StartCoroutine(IE_Execute());
    }

    public virtual IEnumerator IE_Execute()
    {
        yield break;
    }

    public virtual void OnDisable()
    {
        // Hides the shared popup and button and detaches this object from the button, then
        // destroys the first child EffectControl found.
        if (UM.popupText.mouseOver != null && button != null)
        {
            UM.popupText.mouseOver.gameObject.SetActive(false);
            button.gameObject.SetActive(false);
            button.IS = null;
        }

        EffectControl effect = GetComponentInChildren<EffectControl>();
        if (effect != null)
        {
            Destroy(effect.gameObject);
        }
    }

    public virtual void CastSkill(SkillParameter skill, string key = null)
    {
        // Builds the command from GM.GMstats and targets either every entry hero or one random
        // hero before GM resolves it. A key, when given, is appended to localizingKey for the
        // message.
        GM.CmC = skill.SetCommand(GM.GMstats);
        GM.targetList.Clear();

        if (skill.targetNumber == TARGETNUMBER.ALL)
        {
            for (int i = 0; i < GM.entryHero.Count; i++)
            {
                GM.targetList.Add(GM.entryHero[i].stats);
            }
        }
        else
        {
            GM.targetList.Add(GM.entryHero[Random.Range(0, GM.entryHero.Count)].stats);
        }

        GM.CalculateDungeonCommand();

        if (key != null)
        {
            UM.ShowInteractionMessage(Localization.Get(localizingKey + key));
        }
    }

    public virtual void UnlockIS()
    {
        StartCoroutine(IE_Unlock());        
    }

    public virtual IEnumerator IE_Unlock()
    {
        if (unlockEffect != null)
        {
            // Takes the effect from the pool, places it at the button position offset 0.1 on z,
            // and waits one second before the message.
            GameObject effect = ObjectPool.Instance.PopFromPool(unlockEffect);
            effect.transform.position = new Vector3(buttonPosition.position.x, buttonPosition.position.y, buttonPosition.position.z - 0.1f);
            yield return new WaitForSeconds(1);
        }

        UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Unlocked"));
        // Clears the lock to NONE and reloads that state's requirements before
        // TurnOnInteractiveStuff is called for the room.
        DM.playerRoom.IS_state = STATE.NONE;
        if (states.Find(x => x.state == DM.playerRoom.IS_state) != null)
        {
            needSkill = states.Find(x => x.state == DM.playerRoom.IS_state).needSkill;
            needItem = states.Find(x => x.state == DM.playerRoom.IS_state).needItem;
        }
        DM.BG.TurnOnInteractiveStuff(DM.playerRoom);
        UM.PreventInput(false);
    }

    public virtual void SetRoomLootTable(DungeonRoom room)
    {
        // Uses the quest's level, not this object's level field, to scale gold and the loot rolls;
        // results are appended to the room's gainedItems.
        int level = GameManager.Instance.playingQuest.level;
        ItemManager.Instance.SetLootTable
        (
                root.minGold * level,
                root.maxGold * level,
                level,
                root.race,
                root.weaponAmount,
                root.weaponChance,
                root.weaponRarity,
                root.itemAmount,
                root.itemChance,
                root.itemRarity,
                room.gainedItems,
                false,
                false,
                null
        );
    }

    public virtual void PlaySound(AudioClip clip)
    {
        SoundManager.Instance.PlaySound(clip);
    }

    public virtual void ShakeCamera()
    {
        UIManager.Instance.ShakeCamera(0.1f, 0.25f, GameObject.Find("Main Camera"));
    }

    public virtual void TurnOff()
    {
        if (animator != null)
        {
            // Rebind resets the animator so the next enable starts from its default state.
            animator.Rebind();
        }
        gameObject.SetActive(false);
    }

    public virtual void FinishEvent(bool isCheckClear = true)
    {
        // Stops a one-shot event from being finished twice.
        if (DM.playerRoom.eventFinished && !isRepeat)
        {
            GameManager.DebugLog("FinishEvent Returned");
            return;
        }

        DM.playerRoom.SetEventBool(true);
        UM.PreventInput(false);
        // SetEventBool has already lowered questPointLeft for a quest room, so 0 here means the
        // last point was just taken. Otherwise the game is saved.
        if (isCheckClear && DM.playerRoom.dungeonEvent == DUNGEONEVENT.QUEST && DM.questPointLeft == 0)
        {
            DM.ShowQuestClear();
        }
        else
        {
            GM.SaveGame(string.Empty);
        }
    }

    public virtual bool CheckConditions(int questLevel, REGION questRegion, DUNGEONEVENT dEvent)
    {
        // The checks run in order and stop at the first failure. The random roll comes second, so
        // it is drawn for every object whose event matches.
        if (!roomEvents.Contains(dEvent))
        {
            return false;
        }

        // An encounterChance of 0.3 passes about 30% of the time; the default 1 always passes.
        if (UnityEngine.Random.Range(0.0f, 1.0f) > encounterChance)
        {
            return false;
        }

        if(questLevel < level)
        {
            return false;
        }

        // An empty regions list allows every region.
        if(regions.Count > 0 && !regions.Contains(questRegion))
        {
            return false;
        }

        if(count >= maxCount)
        {
            return false;
        }

        if (isNocturnal)
        {
            if (GM.gameTime == GameTime.Day)
            {
                return false;
            }
        }

        // Every listed switch must match its expected done state.
        for(int i=0; i<switches.Count; i++)
        {
            if(!GameManager.Instance.CheckSwitchConditions(switches[i].key, switches[i].isDone))
            {
                return false;
            }
        }

        return true;
    }

    public virtual void InstantEffect(GameObject effect)
    {
        // Spawns at firePoint when one is set, else at this object, using that transform's local
        // scale.
        if (firePoint != null)
        {
            GameManager.Instance.PopEffect(effect, firePoint, firePoint.transform.localScale, true);
        }
        else
        {
            GameManager.Instance.PopEffect(effect, transform, transform.localScale, true);
        }
    }

    public virtual STATE RunPostProcess(DungeonRoom room)
    {
        List<STATE> result = new List<STATE>();

        // Each state is rolled on its own, then one survivor is picked uniformly. With A at 1.0
        // and B at 0.5, B survives half the time, so A is returned 75% of the time and B 25%. No
        // survivors gives NONE.
        for(int i=0; i < states.Count; i++)
        {
            float roll = Random.Range(0.0f, 1.0f);
            if(states[i].chance >= roll)
            {
                result.Add(states[i].state);
            }
        }

        if (result.Count == 0)
        {
            return STATE.NONE;
        }

        return result[Random.Range(0, result.Count)];
    }

    public HeroControl CheckFireSkill()
    {
        return null;
    }

    public virtual void TurnOnOffImageWhenGamePadIconAttached(bool turnOn) { }

    protected void SetDemandItemToRoom(List<DungeonRoom> rooms, ItemData data)
    {
        GainedItem demandItem = new GainedItem();
        demandItem.item = data;
        demandItem.quantity = 1;

        // Puts one unit in a random candidate room: a new entry goes to the front of its list, and
        // an existing entry for the same item gains one quantity.
        int roomIndex = Random.Range(0, rooms.Count);
        GainedItem check = rooms[roomIndex].gainedItems.Find(x => x.item == demandItem.item);
        if (check == null)
        {
            rooms[roomIndex].gainedItems.Insert(0, demandItem);
        }
        else
        {
            check.quantity++;
        }
    }

    public virtual void ShowChoiceResult(string key) { }

    public virtual void TurnoffMap()
    {
        // Hides every room except the entrance and the player's room and clears revealed and
        // spoted, so later spotting treats those rooms as unseen.
        foreach (DungeonRoom r in DM.rooms)
        {
            if (r.dungeonEvent != DUNGEONEVENT.ENTERANCE && r != DM.playerRoom)
            {
                r.revealed = false;
                r.spoted = false;

                foreach (UISprite line in r.passage.line)
                {
                    line.enabled = false;
                }

                r.widget.alpha = 0;
                r.eventIcon.enabled = false;
            }
        }
    }

    protected bool MakeDemandItem(DungeonRoom room, ItemData demandItem = null)
    {
        List<DungeonRoom> candidate = new List<DungeonRoom>();
        for (int i = 0; i < DM.rooms.Count; i++)
        {
            // Candidates are treasure rooms that are not hidden and not rolled as ambushed, plus
            // merchant rooms.
            if ((DM.rooms[i].dungeonEvent == DUNGEONEVENT.TREASURE && DM.rooms[i].IS_state != STATE.AMBUSHED && DM.rooms[i].hidden == false) || DM.rooms[i].dungeonEvent == DUNGEONEVENT.MERCHANT)
            {
                candidate.Add(DM.rooms[i]);
            }
        }

        if (candidate.Count > 0)
        {
            // Without an explicit item, states is read at the region's enum value plus 1, so that
            // list needs an entry past each region index; the linked room is then locked. With no
            // candidate, nothing is placed and the method returns false.
            SetDemandItemToRoom(candidate, demandItem == null ? states[GM.playingQuest.region.GetHashCode() + 1].needItem : demandItem);
            if (room.passage.connectedRoom != null)
            {
                room.passage.connectedRoom.IS_state = STATE.LOCKED;
            }
            return true;
        }
        else
        {
            GameManager.DebugLog("Make DemandItem Failed!");
            return false;
        }
    }

    public virtual bool CheckQuestEvent()
    {
        // True only for an ISSKILL quest event whose list holds an object with this GameObject's
        // name.
        if (GM.questEvent != null && (GM.questEvent.eventType == QUESTEVENT.ISSKILL) && GM.questEvent.ISlist.Find(x => x.name == name) != null)
        {
            return true;
        }
        return false;
    }

    public virtual string GetLocalizingKey()
    {
        return localizingKey;
    }

    private void Update()
    {
        // Runs every frame and closes the popup and button while the main menu or the zoom map is
        // open.
        if (UM.mainMenuWindow.activeInHierarchy || DM.UI.zoomMap.activeInHierarchy)
        {
            OnMouseExit();
        }
    }
}
