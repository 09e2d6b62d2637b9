/*
 * One entry in the monster guide list. SetSlot shows the portrait, name (starred for bosses) and
 * kill count when GM.gameRecord holds a "Killed_" key for the monster, otherwise a grey "???"
 * placeholder, and returns which case applied. For a known monster, SetGuide resets every
 * sibling's button color, marks this one yellow and asks MonsterGuide to show the detail.
 */
using Rewired;
using UnityEngine;

public class MonsterGuideSlot : MonoBehaviour
{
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

    public bool SetSlot(MonsterGuide guide, CharacterData DB)
    {
        this.monsterGuide = guide;
        this.chaDB = DB;
        // The record key is "Killed_" plus the monster name, so a monster named Slime is known
        // once "Killed_Slime" exists.
        if (GM.gameRecord.ContainsKey("Killed_" + chaDB.name) == true)
        {
            icon.spriteName = chaDB.portraitImg;
            nameLabel.text = Localization.Get(chaDB.name, true);
            if (chaDB.isBoss == true)
            {
                nameLabel.text = nameLabel.text + "★";
            }
            killedLabel.text = GM.GetGameRecord("Killed_" + chaDB.name).ToString();
            killedIcon.enabled = true;
            BG.color = Color.white;
            button.defaultColor = Color.white;
            return true;
        }
        else
        {
            icon.spriteName = "DungeonEvent_MISC";
            nameLabel.text = "???";
            killedLabel.text = string.Empty;
            killedIcon.enabled = false;
            BG.color = Color.gray;
            button.defaultColor = Color.gray;
            return false;
        }
    }

    public void SetGuide(bool turnOnStick, bool playSound = true)
    {
        // Known or unknown is read back from the "???" label written by SetSlot, so SetSlot must
        // run first.
        if (this.nameLabel.text != "???")
        {
            foreach (MonsterGuideSlot other in this.monsterGuide.guideSlots)
            {
                // Siblings get the same gray or white as SetSlot gives them, which clears the
                // yellow from the previously chosen slot.
                if (other.nameLabel.text == "???")
                {
                    other.button.defaultColor = Color.gray;
                }
                else
                {
                    other.button.defaultColor = Color.white;
                }
            }

            this.button.defaultColor = Color.yellow;

            this.monsterGuide.SetGuide(this.chaDB, this, playSound);

            // Passing true makes the guide show and focus the stick icon after the detail is
            // filled.
            if (turnOnStick == true)
            {
                monsterGuide.SetStickIcon(true);
            }
        }
        else
        {
            // Choosing an unknown monster hides the detail view instead of filling it.
            this.monsterGuide.guideScrollView.gameObject.SetActive(false);
        }
    }

    private void OnHover(bool isOver)
    {
        this.arrow.enabled = isOver;
    }

    private void OnDisable()
    {
        this.arrow.enabled = false;
    }

    private GameManager m_GM;
    public MonsterGuide monsterGuide;
    public CharacterData chaDB;
    public UISprite icon;
    public UILabel nameLabel;
    public UILabel killedLabel;
    public UISprite killedIcon;
    public UISprite BG;
    public UISprite arrow;
    public UIButton button;
}
