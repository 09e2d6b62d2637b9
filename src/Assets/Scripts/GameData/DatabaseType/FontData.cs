/*
 * Points each UI font at the dynamic font for the current localization language, taking the font
 * at the same index from that language's list. Each language list must be at least as long as
 * uiFont. An unrecognized language leaves every font unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class FontData : ScriptableObject
{
    public List<UIFont> uiFont;
    public List<Font> koreanFont;
    public List<Font> englishFont;
    public List<Font> japaneseFont;
    public List<Font> schineseFont;
    public List<Font> tchineseFont;

    //----------------------
    public void ChangeFont()
    {
        for (int i = 0; i < uiFont.Count; i++)
        {
            switch (Localization.language)
            {
                case "Korean":
                    uiFont[i].dynamicFont = koreanFont[i];
                    break;
                case "English":
                    uiFont[i].dynamicFont = englishFont[i];
                    break;
                case "Japanese":
                    uiFont[i].dynamicFont = japaneseFont[i];
                    break;
                case "Chinese_Simplified":
                    uiFont[i].dynamicFont = schineseFont[i];
                    break;
                case "Chinese_Traditional":
                    uiFont[i].dynamicFont = tchineseFont[i];
                    break;
            }
        }
    }
}
