/*
 * One row in the monster guide's skill list, filled from a skill, a buff or a passive through
 * overloaded SetSlot. Each overload first calls Reset, which activates the row, clears the
 * cooldown text, and sets and rescales the icon. It then fills the name, the description and the
 * third label, which holds cooldown, duration or the word Passive.
 */
using Rewired;
using System;
using UnityEngine;

public class MonsterSkillSLot : MonoBehaviour
{
    private void Reset(string iconName)
    {
        this.cooldown.text = string.Empty;
        base.gameObject.SetActive(true);
        this.icon.spriteName = iconName;
        // MakePixelPerfect sizes the sprite to its native pixels, then iconScale shrinks it
        // uniformly, by 0.625 by default.
        this.icon.MakePixelPerfect();
        this.icon.transform.localScale = iconScale;
    }

    public void SetSlot(SkillParameter skill)
    {
        this.Reset(skill.skillName);

        this.skillName.text = Localization.Get(skill.skillName, true);
        this.description.text = UIManager.Instance.MakeSkillDescription(skill, null, false);
        string note = Localization.Get(skill.skillName + "_Note", true);
        // The note is appended in color FFE300 and italics only when the "_Note" lookup gives a
        // non-empty string.
        if (note != string.Empty)
        {
            this.description.text += "\n[FFE300][i]" + note + "[-]";
        }
        description.text += "\n";
        // A cooldown of zero or less leaves the label empty, as Reset cleared it.
        if (skill.cooldown > 0)
        {
            this.cooldown.text = Localization.Get("Cooldown", true) + " : " + skill.cooldown.ToString() + " " + Localization.Get("Turn", true);
        }
    }

    public void SetSlot(BuffDebuff buff)
    {
        this.Reset(buff.GetComponent<UISprite>().spriteName);

        this.skillName.text = Localization.Get(buff.buffName, true);
        this.description.text = buff.MakeDescription();

        this.cooldown.text = Localization.Get("Duration", true) + ": ";
        // The duration number is red when fixed and yellow otherwise, and [-] ends the color; e.g.
        // an ENDOFTURN buff lasting 3 that is not fixed reads "Duration: [FFFF00]3[-] Turn" before
        // localization.
        if (buff.isDurationFixed == true)
        {
            this.cooldown.text += "[FF0000]";
        }
        else
        {
            this.cooldown.text += "[FFFF00]";
        }
        switch (buff.durationReduceType)
        {
            case DURATIONTYPE.ENDOFTURN:
                this.cooldown.text += buff.duration + "[-] " + Localization.Get("Turn", true);
                break;

            case DURATIONTYPE.STARTOFACTION:
                this.cooldown.text += buff.duration + "[-] " + Localization.Get("Action", true);
                break;

            case DURATIONTYPE.AFTERACTION:
                this.cooldown.text += buff.duration + "[-] " + Localization.Get("Action", true);
                break;

            // A permanent buff shows no number.
            case DURATIONTYPE.PERMANENT:
                this.cooldown.text += "[-]" + Localization.Get("Permanent", true);
                break;

            case DURATIONTYPE.BATTLE:
                this.cooldown.text += buff.duration + "[-] " + Localization.Get("Battle", true);
                break;
        }
    }

    public void SetSlot(PassiveData passive)
    {
        // The icon of a passive is named "P_" plus the passive name.
        this.Reset("P_" + passive.name);

        this.skillName.text = Localization.Get(passive.name, true);
        this.description.text = UIManager.Instance.MakePassiveDescription(passive);
        this.cooldown.text = Localization.Get("Passive", true);
    }

    public UISprite icon;
    public UILabel skillName;
    public UILabel description;
    public UILabel cooldown;
    public Vector3 iconScale = new Vector3(0.625f, 0.625f, 0.625f);
}
