/*
 * Monster encyclopedia panel. Awake creates one MonsterGuideSlot per entry in GM.monChaDB, places
 * it under the folder named after the monster's race and keeps it in guideSlots. OnEnable rechecks
 * every slot against kill records, unlocks an achievement when all are known, and returns focus to
 * the last opened slot. SetGuide shows one monster's detail: it swaps the 3D preview, fills region
 * and resistance icons, and lists skills, buffs and passives in pooled skill slots. Only one
 * preview exists at a time, since it is destroyed before each new one and on disable.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterGuide : MonoBehaviour
{
    /// <summary>
    /// Fetches GameManager.Instance on first use and caches it, so Awake can use GM regardless of
    /// script start order.
    /// </summary>
    private GameManager GM
    {
        get
        {
            if (this.m_GM == null)
            {
                this.m_GM = GameManager.Instance;
            }
            return this.m_GM;
        }
        set
        {
            this.m_GM = value;
        }
    }

    private void Awake()
    {
        // The detail view stays hidden until a known slot is chosen.
        this.guideScrollView.gameObject.SetActive(false);
        MonsterGuideSlot slot = null;
        foreach (CharacterData mon in GM.monChaDB)
        {
            // Each slot is created under folder 0, then moved to the folder whose name equals the
            // race text, so every race needs a folder with that exact name.
            slot = UnityEngine.Object.Instantiate(this.slotPrefab, this.folders[0].grid.transform).GetComponent<MonsterGuideSlot>();
            slot.transform.SetParent(this.folders.Find((SubMenuFolder x) => x.name == mon.race.ToString()).grid.transform);
            slot.SetSlot(this, mon);
            this.guideSlots.Add(slot);
        }

        foreach (SubMenuFolder subMenu in this.folders)
        {
            subMenu.grid.Reposition();
        }
    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        stickIcon.gameObject.SetActive(false);

        // SetSlot is rerun with each slot's stored monster to pick up kills made since the last
        // opening; it returns false for a monster with no kill record.
        bool checkAllGuideSlots = true;
        foreach (MonsterGuideSlot gs in this.guideSlots)
        {
            if (gs.SetSlot(this, gs.chaDB) == false)
            {
                checkAllGuideSlots = false;
            }
        }

        if (checkAllGuideSlots == true)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.TOWN_CollectAllMonsterGuide);
        }

        // Reopening with a slot already chosen redraws its detail without sound or stick icon and
        // keeps focus on it.
        if (this.openedSlot != null)
        {
            this.openedSlot.SetGuide(false, false);
            UIManager.Instance.SetNavigation(openedSlot.gameObject);
        }
        else
        {
            UIManager.Instance.SetNavigation(folders[0].gameObject);
        }
    }

    public void SetStickIcon(bool isOn)
    {
        // The stick icon is shown and focused only when isOn is true and controllerID is non-zero;
        // otherwise focus goes back to openedSlot, but only while this panel is active in the
        // hierarchy.
        if ((isOn == true) && (UIManager.Instance.controllerID != 0))
        {
            stickIcon.gameObject.SetActive(true);
            UIManager.Instance.SetNavigation(stickIcon.gameObject);
        }
        else
        {
            stickIcon.gameObject.SetActive(false);
            if (this.gameObject.activeInHierarchy == true)
            {
                UIManager.Instance.SetNavigation(openedSlot.gameObject);
            }
        }
    }

    private void OnDisable()
    {
        // Destroying the preview here keeps it from lingering in the shared preview container
        // after the panel closes.
        if (this.preview != null)
        {
            UnityEngine.Object.Destroy(this.preview);
        }

        this.stickIcon.gameObject.SetActive(false);
    }

    public void SetGuide(CharacterData DB, MonsterGuideSlot gSlot, bool playSound = true)
    {
        if (this.preview != null)
        {
            UnityEngine.Object.Destroy(this.preview);
        }

        if (playSound == true)
        {
            SoundManager.Instance.PlaySound("ButtonClick");
        }
        this.guideScrollView.gameObject.SetActive(true);
        this.guideScrollView.ResetPosition();
        // The tween restarts on every selection, so each new monster plays the open animation
        // again.
        this.guideTween.ResetToBeginning();
        this.guideTween.PlayForward();
        this.openDB = DB;
        this.openedSlot = gSlot;

        this.icon.spriteName = DB.portraitImg;
        this.nameLabel.text = Localization.Get(DB.name, true);
        this.preview = UnityEngine.Object.Instantiate(DB.chaPrefab, UIManager.Instance.previewContainer);
        // The prefab's Tile child must exist because its Find result is used directly; Shadow is
        // optional and is checked first.
        this.preview.transform.Find("Tile").GetComponent<MeshRenderer>().enabled = false;
        var shadow = this.preview.transform.Find("Shadow");
        if (shadow != null)
        {
            shadow.GetComponent<SpriteRenderer>().enabled = false;
        }
        this.preview.transform.localScale = Vector3.one;
        this.preview.transform.localPosition = new Vector3(0, 0, 0);

        foreach (UISprite regionIcon in this.regionIcons)
        {
            regionIcon.gameObject.SetActive(false);
        }

        // regionIcons is indexed by REGION value; the ANCIENT icon shows only once the
        // Quest_Main_IntoTheGate switch condition holds.
        for (int i = 0; i < DB.regions.Count; i++)
        {
            if (DB.regions[i] == REGION.ANCIENT)
            {
                if (GM.CheckSwitchConditions("Quest_Main_IntoTheGate"))
                {
                    this.regionIcons[(int)DB.regions[i]].gameObject.SetActive(true);
                }
            }
            else
            {
                this.regionIcons[(int)DB.regions[i]].gameObject.SetActive(true);
            }
        }
        this.regionGrid.Reposition();

        // Resistance rows are fixed at indices 0 to 16; the first argument is the sprite name and
        // the second the localization key, and ResistanceIcon may hide weak rows before resGrid
        // repositions.
        this.resIcons[0].SetIcon("PHYSICAL", "PHYSICAL", DB.resist.physical);
        this.resIcons[1].SetIcon("FIRE", "FIRE", DB.resist.fire);
        this.resIcons[2].SetIcon("ICE", "ICE", DB.resist.ice);
        this.resIcons[3].SetIcon("LIGHTNING", "LIGHTNING", DB.resist.lightning);
        this.resIcons[4].SetIcon("LIGHT", "LIGHT", DB.resist.light);
        this.resIcons[5].SetIcon("DARK", "DARK", DB.resist.dark);
        this.resIcons[6].SetIcon("RADIATION", "RADIATION", DB.resist.radiation);
        this.resIcons[7].SetIcon("Stun", "STUN", DB.resist.stun);
        this.resIcons[8].SetIcon("Bleed", "BLEED", DB.resist.bleed);
        this.resIcons[9].SetIcon("Poison", "POISON", DB.resist.poison);
        this.resIcons[10].SetIcon("Burn", "BURN", DB.resist.burn);
        this.resIcons[11].SetIcon("Frostbite", "FROSTBITE", DB.resist.frostbite);
        this.resIcons[12].SetIcon("Electrocute", "ELECTROCUTE", DB.resist.electrocute);
        this.resIcons[13].SetIcon("Blind", "BLIND", DB.resist.blind);
        this.resIcons[14].SetIcon("Unclean", "UNCLEAN", DB.resist.unclean);
        this.resIcons[15].SetIcon("Mesmerize", "MESMERIZE", DB.resist.mesmerize);
        this.resIcons[16].SetIcon("Debuff", "DEBUFF", DB.resist.debuff);
        resGrid.Reposition();

        // All pooled slots are hidden, then filled in one shared sequence: skills except "Attack",
        // then buffs, then passives. For example, 3 skills including Attack, 1 buff and 2 passives
        // fill slots 0 to 4, and any further slots stay hidden.
        int slotCount = 0;
        MonsterSkillSLot slot = null;
        foreach (MonsterSkillSLot mSLot in this.skillSlots)
        {
            mSLot.gameObject.SetActive(false);
        }
        for (int j = 0; j < DB.skills.Count; j++)
        {
            if (DB.skills[j].skillName == "Attack")
            {
                continue;
            }

            if (this.skillSlots.Count <= slotCount)
            {
                // New slots are added only when the pool runs out; SetSlot reactivates reused
                // ones.
                this.skillSlots.Add(UnityEngine.Object.Instantiate(this.skillPrefab, this.skillTable.transform).GetComponent<MonsterSkillSLot>());
            }
            slot = this.skillSlots[slotCount];
            slot.SetSlot(DB.skills[j]);
            slotCount++;
        }

        for (int y = 0; y < DB.buffs.Count; y++)
        {
            if (this.skillSlots.Count <= slotCount)
            {
                this.skillSlots.Add(UnityEngine.Object.Instantiate(this.skillPrefab, this.skillTable.transform).GetComponent<MonsterSkillSLot>());
            }
            slot = this.skillSlots[slotCount];
            slot.SetSlot(DB.buffs[y]);
            slotCount++;
        }

        for (int i = 0; i < DB.passives.Count; i++)
        {
            if (this.skillSlots.Count <= slotCount)
            {
                this.skillSlots.Add(UnityEngine.Object.Instantiate(this.skillPrefab, this.skillTable.transform).GetComponent<MonsterSkillSLot>());
            }
            slot = this.skillSlots[slotCount];
            slot.SetSlot(DB.passives[i]);
            slotCount++;
        }
        this.skillTable.Reposition();
    }

    private GameManager m_GM;
    public UIScrollView guideScrollView;
    public TweenScale guideTween;
    public UISprite icon;
    public UILabel nameLabel;
    public GameObject preview;
    public UITable skillTable;
    public CharacterData openDB;
    public GameObject skillPrefab;
    public List<MonsterSkillSLot> skillSlots;
    public List<MonsterGuideSlot> guideSlots;
    public List<SubMenuFolder> folders;
    public GameObject slotPrefab;
    private Vector3 panelLocalPotision;
    private Vector3 panelOffset;
    public List<UISprite> regionIcons;
    public List<ResistanceIcon> resIcons;
    public UIGrid regionGrid;
    public UIGrid resGrid;
    public GamePadIcon stickIcon;
    /// <summary>
    /// The last slot shown in detail, used on re-enable and when the stick icon turns off.
    /// </summary>
    private MonsterGuideSlot openedSlot;
}
