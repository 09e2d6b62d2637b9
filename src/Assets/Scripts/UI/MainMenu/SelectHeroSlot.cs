/*
 * One clickable roster entry. Initialize copies a hero's stats and data references and fills in
 * the portrait, localized name and job. SetEnable and OnHover toggle the greyed, covered and
 * highlighted looks, and the dungeon variant forwards clicks to its SelectHero_Dungeon.
 */
using UnityEngine;

public class SelectHeroSlot : MonoBehaviour
{
    public HeroControl hero;
    public CharacterStats stats;
    public CharacterData data;
    public UISprite portrait;
    public UILabel heroName;
    public UILabel heroJob;
    public UISprite selectedBG;
    public BoxCollider col;
    public UISprite coverBlack;

    public virtual void Initialize(HeroControl heroCon, ItemSlot slot = null)
    {
        hero = heroCon;
        stats = hero.stats;
        data = hero.data;
        // Characters the game manager flags get a portrait sprite built from their name, and all
        // others use the portrait image from their data.
        if (GameManager.Instance.CheckImportantCharacterName(stats.characterName))
            portrait.spriteName = "Portrait_" + stats.characterName;
        else
            portrait.spriteName = data.portraitImg;
        heroName.text = Localization.Get(stats.characterName); //localize
        heroJob.text = Localization.Get(stats.job.ToString());
        selectedBG.enabled = false;
        gameObject.SetActive(true);
    }
    public void SetEnable(bool enable)
    {
        portrait.GrayScale(!enable);
        coverBlack.enabled = !enable;
        // Turning the collider off stops the slot from receiving clicks and hovers while it is
        // disabled.
        col.enabled = enable;
    }

    public virtual void OnHover(bool isOver)
    {
        selectedBG.enabled = isOver;
    }
    public virtual void OnClick() { }
}
public class SelectHeroSlot_Dungeon : SelectHeroSlot
{
    [HideInInspector]
    public SelectHero_Dungeon selectHero;

    public override void OnClick()
    {
        selectHero.ExecuteInteractiveStuff(hero);
    }
}
