/*
 * A passive slot that either shows a passive the hero holds or sits empty until the hero reaches
 * openLevel; clicking a filled slot with a positive openLevel removes its passive and rebuilds the
 * window.
 */
using UnityEngine;

public class PassiveSlot : PassiveIcon
{
    public int openLevel;
    public UISprite learnable;
    public UISprite slotBorder;

    /// <summary>
    /// Filling the slot undoes what MakeEmpty may have set: the learnable mark, the gray border and
    /// the disabled collider.
    /// </summary>
    public override void Initialize(CharacterStats cha, PassiveData chaPassive, int level)
    {
        base.Initialize(cha, chaPassive, level);
        learnable.enabled = false;
        slotBorder.color = Color.white;
        GetComponent<BoxCollider>().enabled = true;
    }

    public override void OnClick()
    {
        // Slots with an openLevel of 0 or below, or holding no passive, only take focus when
        // clicked.
        if (openLevel > 0 && passive != null)
        {
            SoundManager.Instance.PlaySound("ButtonClick");
            passive.RemovePassive(UIManager.Instance.selectedHero.stats);
            window.gameObject.SetActive(false);
            window.gameObject.SetActive(true);
        }
        UIManager.Instance.SetNavigation(gameObject);
    }

    public void MakeEmpty(CharacterStats cha)
    {
        icon.enabled = false;
        label_level.text = Localization.Get("Level") + " " + openLevel;
        passive = null;

        // A hero under openLevel sees a locked gray slot with its collider off, so it gets no
        // clicks or hover; otherwise the empty slot reads as activatable.
        if (cha.level < openLevel)
        {
            locked.SetActive(true);
            learnable.enabled = false;
            label_name.text = Localization.Get("Locked");
            slotBorder.color = Color.gray;
            GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            locked.SetActive(false);
            learnable.enabled = true;
            label_name.text = Localization.Get("Activatable");
            slotBorder.color = Color.white;
            GetComponent<BoxCollider>().enabled = true;
        }
    }
}
