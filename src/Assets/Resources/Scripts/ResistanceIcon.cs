/*
 * Shows one resistance row and sorts the value into bands: below 0 is a red WeakPoint, 0 up to 0.5
 * hides the row, 0.5 up to 1 is a white Resistance, and 1 or more is a yellow IMMUNE.
 */
using Rewired;
using UnityEngine;

public class ResistanceIcon : MonoBehaviour
{

    public void SetIcon(string spriteName, string resName, float value)
    {
        // Activated first so a row hidden by an earlier monster shows again.
        this.gameObject.SetActive(true);

        this.icon.spriteName = spriteName;
        this.nameLabel.text = Localization.Get(resName, true);
        // e.g. 0.3 hides the row, so the grid reposition skips it, while 0.75 shows Resistance.
        if (value < 0)
        {
            this.nameLabel.color = Color.red;
            this.percent.color = Color.red;
            this.percent.text = Localization.Get("WeakPoint", true);
        }
        else if (value < 0.5f)
        {
            this.gameObject.SetActive(false);
            return;
        }
        else if (value < 1)
        {
            this.nameLabel.color = Color.white;
            this.percent.color = Color.white;
            this.percent.text = Localization.Get("Resistance", true);
        }
        else if (value >= 1)
        {
            this.nameLabel.color = Color.yellow;
            this.percent.color = Color.yellow;
            this.percent.text = Localization.Get("IMMUNE", true);
        }
    }

    public UISprite icon;
    public UILabel nameLabel;
    public UILabel percent;
}
