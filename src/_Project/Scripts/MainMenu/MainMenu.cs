/*
 * Base class for the main menu panels. On enable it clicks the first sub-menu button, or only
 * plays a click sound when there are none. On disable it hides the shared selection function and
 * reapplies item meshes to entry heroes' preview characters. The virtual hooks return neutral
 * defaults (no-op, false, 0) for subclasses to override. MoveSubMenuButton cycles the sub-menu
 * buttons with wrap-around.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    private GameManager m_GM;
    protected GameManager GM { get { if (m_GM == null && GameManager.Instance != null) m_GM = GameManager.Instance; return m_GM; } set { m_GM = value; } }
    private UIManager m_UM;
    protected UIManager UM { get { if (m_UM == null && UIManager.Instance != null) m_UM = UIManager.Instance; return m_UM; } set { m_UM = value; } }

    public List<MainMenuSubButton> subMenuButtons;
    public ItemInformation itemInfo;

    public virtual void OnEnable()
    {
        if (subMenuButtons.Count > 0)
        {
            subMenuButtons[0].OnClick();
        }
        else
        {
            SoundManager.Instance.PlaySound("ButtonClick");
        }
    }

    public virtual void OnDisable()
    {
        if (UM != null)
        {
            UM.selectFunction.gameObject.SetActive(false);
        }

        // Every entry hero that has a preview character gets its meshes reapplied from its current
        // stats, so the preview reflects the current equipment after the menu closes.
        foreach (HeroControl tempHero in GM.entryHero)
        {
            if (tempHero.previewCharacter != null)
            {
                ItemManager.Instance.ChangeItemMesh(tempHero.stats, tempHero.previewCharacter.GetComponent<CharacterStats>());
            }
        }
    }

    public virtual void Initialize(bool optional = false)
    {

    }
    public virtual bool JudgeOptional()
    {
        return false;
    }
    public virtual void ShowChangingItem(ItemData item)
    {

    }
    public virtual void MoveSubMenuButton(bool isLeft)
    {
        // If no sub-menu is active the index stays 0, so moving left lands on the last button and
        // moving right on the second. At least one button is needed.
        int currentIndex = 0;

        for (int i = 0; i < subMenuButtons.Count; i++)
        {
            if (subMenuButtons[i].subMenu.activeInHierarchy)
            {
                currentIndex = i;
                break;
            }
        }

        if (isLeft)
        {
            currentIndex--;
            if (currentIndex < 0)
            {
                // Wrap-around example with 3 buttons: moving left from index 0 gives -1, which
                // becomes 2; moving right from 2 gives 3, which becomes 0.
                currentIndex = subMenuButtons.Count - 1;
            }
            subMenuButtons[currentIndex].OnClick();
        }
        else
        {
            currentIndex++;
            if (currentIndex >= subMenuButtons.Count)
            {
                currentIndex = 0;
            }
            subMenuButtons[currentIndex].OnClick();
        }
    }

    public virtual float GetFloat(string option)
    {
        return 0f;
    }
}
