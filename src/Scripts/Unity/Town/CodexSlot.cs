/*
 * Represents one entry in the codex list. InitializeSlot stores the owning CodexCheck and styles
 * the label according to whether the entry was found. SetCodex clears the selection marker on all
 * sibling slots, marks this slot, and sends its text to the detail area.
 */
using System.Collections.Generic;
using UnityEngine;

public class CodexSlot : MonoBehaviour {
    public UISprite icon;
    public int index;
    public CodexType type;
    public UILabel label;
    public UISprite selectedBG;
    public UISprite arrow;
    public CodexCheck codexCheck;

    public void SetCodex()
    {
        foreach(CodexSlot s in codexCheck.slots)
        {
            s.selectedBG.enabled = false;
        }
        selectedBG.enabled = true;
        SoundManager.Instance.PlaySound("ItemPickUp");
        // The label colour set by InitializeSlot doubles as the found flag: white shows the real
        // entry text, and any other colour shows the not-found message.
        if (label.color == Color.white)
        {
            codexCheck.SetCodexContent(type, index, Localization.Get("Codex_" + type.ToString() +"_"+ index));
        }
        else
        {
            codexCheck.SetCodexContent(type, index, Localization.Get("CodexHasNotFound"));
        }
    }

    public void InitializeSlot(CodexCheck cd, bool isFound = false)
    {
        codexCheck = cd;
        icon.GrayScale(!isFound);
        label.text = Localization.Get(type.ToString()) + "#" + (index + 1).ToString();

        if (isFound)
        {
            label.text += "  " + Localization.Get("Codex_" + type.ToString() + "_" + index);
            // A long label keeps its first 15 characters followed by "...", so a 20-character
            // label becomes 15 characters plus the dots.
            if (label.text.Length > 15)
            {
                label.text = label.text.Remove(15) + "...";
            }
            label.color = Color.white;
        }
        else
        {
            label.color = Color.gray;
        }
    }

    void OnHover(bool isOver)
    {
        arrow.enabled = isOver;
    }

    void OnDisable()
    {
        arrow.enabled = false;
    }
}
