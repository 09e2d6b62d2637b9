/*
 * Shows one tavern hero for hire, or one dead hero to bring back when heroCon is set. Clicking the
 * slot lights it alone, fills the shop's info window and points the hold button at this slot's
 * Hire or Resurrect. Both actions first go through Pay, which needs roster room and enough gold,
 * then take the gold, close the info window and save the game.
 */
using System.Collections.Generic;
using UnityEngine;

// A hero of the tavern to hire, or a dead hero (heroCon) to bring back: clicking shows him and sets the shop's button.
public class HeroShopSlot : MonoBehaviour
{
    public CharacterData data;
    public HeroControl heroCon;
    public TavernHeroes tavernHero;
    public int heroNameIndex;
    public int level;
    public int hireCost;
    public List<PassiveData> trait;

    public UISprite portrait;
    public UILabel heroName;
    public UILabel job;
    public UILabel levelLabel;
    public UISprite border;
    public UISprite selectedLight;

    public void SetBorderColor()
    {
        // Red marks a hero the party cannot afford yet.
        border.color = GameManager.Instance.ownGold >= hireCost ? Color.white : Color.red;
    }

    void OnClick()
    {
        TownManager.HeroShop shop = Singleton<TownManager>.Instance.heroShop;
        shop.hireList.ForEach(x => x.selectedLight.enabled = false);
        shop.resurrectList.ForEach(x => x.selectedLight.enabled = false);
        selectedLight.enabled = true;

        // A hire slot shows its own rolled traits. A dead hero shows his passives whose trait type
        // is not NONE. Labels past the trait count get null.
        List<PassiveData> traits = heroCon == null ? trait : heroCon.stats.passives.FindAll(x => x.traitType != TRAITTYPE.NONE);
        shop.heroInfoWindow.SetActive(true);
        shop.heroIcon.spriteName = portrait.spriteName;
        shop.heroName.text = heroName.text;
        shop.heroJob.text = job.text;
        shop.heroLevel.text = Localization.Get("Level") + " " + level;
        shop.jobDescription.text = Localization.Get(data.job + "_Description");
        for (int i = 0; i < shop.traitLabels.Count; i++)
        {
            shop.traitLabels[i].Initialize(i < traits.Count ? traits[i] : null);
        }

        shop.button.staminaCost.text = hireCost + " " + Localization.Get("Gold");
        // The shared hold button now acts on whichever slot was clicked last.
        shop.button.finishedEvent.Set(this, heroCon == null ? "Hire" : "Resurrect");
        SoundManager.Instance.PlaySound("ItemPickUp");
    }

    bool Pay()
    {
        GameManager GM = GameManager.Instance;
        // Resurrect also needs room in the hero list. On any failure an error shows and no gold is
        // taken.
        if (!GM.JudgeHeroHireable())
        {
            UIManager.Instance.ShowErrorMessage("HeroListisFull");
            return false;
        }
        if (GM.ownGold < hireCost)
        {
            UIManager.Instance.ShowErrorMessage("NotEnoughGold");
            return false;
        }
        GM.AdjustOwnGold(-hireCost);
        Singleton<TownManager>.Instance.heroShop.heroInfoWindow.SetActive(false);
        return true;
    }

    public void Hire()
    {
        if (!Pay())
            return;

        GameManager GM = GameManager.Instance;
        // Traits and AdjustStats are applied before MakeMaxStatus. The tavern entry is then
        // removed and the slots renewed, so the hired hero cannot be hired twice.
        HeroControl hero = GM.CreateHero(data, level, heroNameIndex, string.Empty);
        trait.ForEach(x => x.AddPassive(hero.stats));
        GM.AdjustStats(data, hero.stats);
        hero.stats.MakeMaxStatus();
        GM.SetNewHeroInsertEntryProperPosition(hero);
        GM.SetGameRecord("HiredHero", 1);
        GM.tavernHeroes.Remove(tavernHero);
        Singleton<TownManager>.Instance.RenewTavernHeroSlot();
        GM.SaveGame(string.Empty);
    }

    public void Resurrect()
    {
        if (!Pay())
            return;

        heroCon.gameObject.SetActive(true);
        // A revived hero is set back to CHA_STATE.NONE with full status, and the dead list is then
        // redrawn.
        heroCon.stats.cha_State = CHA_STATE.NONE;
        heroCon.stats.MakeMaxStatus();
        Singleton<TownManager>.Instance.RenewDeadHeroList();
        GameManager.Instance.SaveGame(string.Empty);
    }
}
