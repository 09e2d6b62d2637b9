/*
 * Succession screen where a predecessor hero passes at most one trait and half its exp to a
 * successor, then is handed to GM.FireHero. Initialize shows the predecessor, taken from
 * UM.selectedHero, and lists every other living candidate. SetHero shows a chosen hero in a slot,
 * and NGUI_OpenTraitSelectionMode switches to the trait window with both heroes' traits laid out
 * by type. ExecuteSuccession, reached through a confirm window, runs a coroutine that applies the
 * trait swap and animates the exp transfer with level-up effects. Input stays blocked while the
 * coroutine runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectHero_Succession : SelectHero
{
    public UIScrollView scrollView;
    public SelectHeroSlot_Succession selectedSlot;

    public GameObject heroWindow;
    public GameObject traitWindow;
    public UILabel label_selectHero;
    

    public SelectHeroSlot_Succession successorSlot;
    public SelectHeroSlot_Succession predecessorSlot;
    public UIButton button_selectTrait;
    public List<TraitSlot_Succession> successorTraits;
    public List<TraitSlot_Succession> predecessorTraits;

    public SelectHeroSlot_Succession successorSlot_trait;
    public SelectHeroSlot_Succession predecessorSlot_trait;
    public TraitSlot successionTrait;
    public TraitSlot replacedTrait;
    public UILabel label_expPlus;

    public GameObject traitTrade;
    public TweenAlpha predecessorTween;
    public TweenPosition successorTween;

    public string sound_succession;
    public string sound_expUp;

    public override void OnEnable()
    {
        base.OnEnable();
        Initialize();
    }

    public override void Initialize(ItemSlot itemSlot = null)
    {
        gameObject.SetActive(true);

        heroWindow.SetActive(true);
        traitWindow.SetActive(false);

        predecessorSlot.Initialize(UM.selectedHero);
        foreach (SelectHeroSlot s in slots)
            s.gameObject.SetActive(false);

        // Entry heroes come first, then living owned heroes outside the party, with the
        // predecessor skipped in both passes. There must be at least as many slots as candidates.
        int index = 0;
        for(int i =0;i<GM.entryHero.Count;i++)
        {
            if(predecessorSlot.hero != GM.entryHero[i])
            {
                slots[index].transform.parent = table.transform;
                slots[index].Initialize(GM.entryHero[i]);
                slots[index].gameObject.SetActive(true);
                index++;
            }
        }
        for (int i = 0; i < GM.ownHeroList.Count; i++)
        {
            if (!GM.entryHero.Contains(GM.ownHeroList[i]) &&
                 predecessorSlot.hero != GM.ownHeroList[i] &&
                 GM.ownHeroList[i].stats.cha_State != CHA_STATE.DEAD)
            {
                slots[index].transform.parent = table.transform;
                slots[index].Initialize(GM.ownHeroList[i]);
                slots[index].gameObject.SetActive(true);
                index++;
            }
        }
        table.Reposition();
        scrollView.ResetPosition();

        // Any earlier pick is cleared: no successor shown, trait button hidden, prompt visible,
        // and the chosen and replaced traits reset.
        successorSlot.gameObject.SetActive(false);
        button_selectTrait.gameObject.SetActive(false);
        label_selectHero.enabled = true;

        successionTrait.Reset(false);
        replacedTrait.Reset(false);

        UIKeyNavigation navigation = table.GetComponentInChildren<UIKeyNavigation>();
        if (navigation != null)
            UM.SetNavigation(navigation.gameObject);
    }


    #region 선택화면 애니메이션
    public void RunTween(GameObject obj)
    {
        // Restarting from the beginning lets the scale pop replay on every pick.
        TweenScale tweenScale = obj.GetComponent<TweenScale>();
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
    }

    public void SetHeroSlot(HeroControl hero, SelectHeroSlot_Succession slot)
    {
        slot.Initialize(hero);
        // Toggling the object off and on makes Unity run its OnDisable and OnEnable again after
        // the new hero is set.
        slot.gameObject.SetActive(false);
        slot.gameObject.SetActive(true);
    }
    public void SetHero(HeroControl hero, SelectHeroSlot_Succession slot)
    {
        SetHeroSlot(hero, slot);
        label_selectHero.enabled = false;

        button_selectTrait.gameObject.SetActive(true);
        RunTween(slot.gameObject);
    }
    #endregion

    #region 계승 특성 선택
    public void NGUI_OpenTraitSelectionMode()
    {
        heroWindow.SetActive(false);
        traitTrade.SetActive(true);

        // Both tweens are rewound and kept disabled until the succession coroutine plays them.
        predecessorTween.ResetToBeginning();
        predecessorTween.enabled = false;
        successorTween.ResetToBeginning();
        successorTween.enabled = false;

        foreach (var slot in predecessorTraits)
        {
            slot.trait = null;
            slot.TurnSelected(false);
        }
        foreach (var slot in successorTraits)
        {
            slot.trait = null;
            slot.TurnSelected(false);
        }

        SetTraitSlots(predecessorTraits, predecessorSlot.hero);
        SetTraitSlots(successorTraits, successorSlot.hero);

        successorSlot_trait.Initialize(successorSlot.hero);
        predecessorSlot_trait.Initialize(predecessorSlot.hero);
        // The label shows the exp the successor will gain, which is half the predecessor's
        // rounded, so 300 exp gives +150.
        label_expPlus.text = "+" + Mathf.RoundToInt(predecessorSlot.hero.stats.exp * 0.5f) + Localization.Get("Exp");

        foreach (var slot in predecessorTraits)
        {
            // A predecessor trait is offered only when it exists and both it and its linked
            // successor slot are replaceable. The linked box then lights only if the successor has
            // a trait there.
            if (slot.trait == null || !slot.CheckReplaceable() || !slot.linkedSlot.CheckReplaceable())
            {
                slot.TurnOnOffBox(false);
                slot.linkedSlot.TurnOnOffBox(false);
            }
            else
            {
                slot.TurnOnOffBox(true);
                slot.linkedSlot.TurnOnOffBox(slot.linkedSlot.trait != null);
            }
        }

        traitWindow.SetActive(true);

        // Focus starts on the first predecessor trait that can be chosen.
        for (int i = 0; i < predecessorTraits.Count; i++)
        {
            if (predecessorTraits[i].box.enabled)
            {
                UM.SetNavigation(predecessorTraits[i].gameObject);
                break;
            }
        }
    }

    public void SetTraitSlots(List<TraitSlot_Succession> slots, HeroControl hero)
    {
        for(int i =0;i< slots.Count; i++)
        {
            // Every slot is reset first, so slots with no matching trait show empty.
            slots[i].Reset(true);
        }

        int slotIndex = 0;
        for (int i = 0; i < hero.stats.passives.Count; i++)
        {
            if(hero.stats.passives[i].traitType != TRAITTYPE.NONE)
            {
                // Each trait type has one slot at its enum value minus one, so a type with value 1
                // goes to slot 0; NONE traits are skipped.
                slotIndex = hero.stats.passives[i].traitType.GetHashCode() - 1;
                slots[slotIndex].Initialize(hero.stats.passives[i], true);
            }
        }
    }
    #endregion

    public override void RemoveInsertedHeroInSlotList(List<SelectHeroSlot> list)
    {
        base.RemoveInsertedHeroInSlotList(list);
        if (list.Contains(predecessorSlot))
            list.Remove(predecessorSlot);
    }

    public override void SetSortedHerotoSlot(List<HeroControl> list, List<SelectHeroSlot> slotList)
    {
        // The predecessor is never offered as its own successor.
        if (predecessorSlot.hero != null)
            list.Remove(predecessorSlot.hero);

        for (int i = 0; i < list.Count; i++)
        {
            slotList[i].transform.parent = table.transform;
            slotList[i].Initialize(list[i]);
            slotList[i].gameObject.SetActive(true);
        }
    }

    public void NGUI_ExecuteSuccession()
    {
        // The third string matches ExecuteSuccession below, and no cancel callback is passed.
        UM.OpenConfirmWindow("ConfirmSuccesion", this, "ExecuteSuccession", null);
    }

    public void ExecuteSuccession()
    {
        StartCoroutine(IE_ExecuteSuccesion());
    }
    IEnumerator IE_ExecuteSuccesion()
    {
        // Input is released on both exit paths, the refusal below and the end of the sequence.
        UM.PreventInput(true);

        SoundManager.Instance.PlaySound(sound_succession);

        // The permanent-trait check runs before any passive changes, so a refusal leaves both
        // heroes as they were.
        if (replacedTrait.trait != null && replacedTrait.trait.isPermanent)
        {
            UM.ShowErrorMessage("ThisTraitIsIrreplaceable");
            UM.PreventInput(false);
            yield break;
        }
        
        TraitSlot_Succession slot = null;

        // The chosen trait replaces the picked successor trait, or is simply added when none was
        // picked. slot becomes the successor's trait slot for that type and is highlighted below.
        if(successionTrait.trait != null)
        {
            if (replacedTrait.trait != null)
                successorSlot.hero.stats.passives.Remove(replacedTrait.trait);
            successorSlot.hero.stats.passives.Add(successionTrait.trait);
            slot = successorTraits[successionTrait.trait.traitType.GetHashCode() - 1];
        }

        traitTrade.SetActive(false);
        predecessorTween.enabled = true;
        predecessorTween.PlayForward();
        successorTween.enabled = true;
        successorTween.PlayForward();

        // This wait gives the fade and slide tweens time to play before the exp count starts.
        yield return new WaitForSeconds(1.5f);

        #region 경험치 증가효과        
        SoundManager.Instance.PlaySound(sound_expUp);

        if (slot != null)
        {
            slot.Initialize(successionTrait.trait, true);
            slot.box.enabled = true;
            slot.boxSelected.gameObject.SetActive(true);
            slot.boxSelected.enabled = true;
            slot.box.spriteName = "RoundBox_White";
            slot.traitName.color = Color.white;
        }
        float time = 0;

        // This is the same half-exp value shown in the label, and 0 skips the loop entirely.
        int exp = Mathf.RoundToInt(predecessorSlot.hero.stats.exp * 0.5f);
        int oneFrameExp = 0;
        int totalExp = 0;

        Color boxColor = Color.white;
        Color traitColor = Color.white;

        while (exp > totalExp)
        {
            // About half the total moves per second, at least 1 per frame, so the count takes
            // roughly two seconds. For example, 200 exp at 0.02 s per frame moves 2 per frame.
            oneFrameExp = Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 0.5f * exp));
            totalExp += oneFrameExp;
            // The last step is trimmed so that exactly exp is added in total.
            if (totalExp > exp)
            {
                oneFrameExp -= (totalExp - exp);
                totalExp = exp;
            }

            label_expPlus.text = "+" + (exp - totalExp) + Localization.Get("Exp");
            // successorSlot_trait was initialized with the successor hero, so this raises the
            // successor's exp and redraws the slot.
            successorSlot_trait.hero.stats.exp += oneFrameExp;
            successorSlot_trait.Initialize(successorSlot.hero);

            // Each level-up shows the level-up effect and a speech bubble, pauses a second if the
            // bubble appears, then removes the effect.
            if (successorSlot.hero.stats.CheckLevelUp())
            {
                BuffDebuff buff = GM.levelUpEffect.InstantBuff(successorSlot.hero.stats, successorSlot.hero.stats, 0f, successorSlot_trait.bubbleTrans, false, 1, false);
                GameObject speech = UM.PopupBattleSpeech(successorSlot.hero.stats, successorSlot_trait.bubbleTrans, "LevelUp", TEXTCOLOR.WHITE, 1, 1.5f);
                if (speech != null)
                {
                    speech.transform.SetParent(successorSlot_trait.portrait.transform);
                    speech.SetActive(false);
                        speech.SetActive(true);
                    yield return new WaitForSeconds(1f);
                }
                buff.DestroyBuff();
            }

            if (slot != null)
            {
                // time reaches 1 after about two seconds, fading the box from white to black and
                // the trait name from white toward yellow.
                time += Time.deltaTime * 0.5f;
                boxColor.r = Mathf.Lerp(1f, 0f, time);
                boxColor.g = Mathf.Lerp(1f, 0f, time);
                boxColor.b = Mathf.Lerp(1f, 0f, time);
                slot.box.color = boxColor;
                traitColor.g = Mathf.Lerp(1f, 0.88f, time);
                traitColor.b = Mathf.Lerp(1f, 0f, time);
                slot.traitName.color = traitColor;
            }

            yield return null;  
        }

        label_expPlus.text = string.Empty;


        #endregion

        yield return new WaitForSeconds(1f);

        RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_SucceessHero);

        UM.PreventInput(false);
        // The predecessor is handed to GM.FireHero only after the achievement is unlocked and
        // input is released.
        GM.FireHero(predecessorSlot.hero, false);
    }

}
