using UnityEngine;

// A save profile of the title screen, named after its file ("Profile" + index): continues it, starts a new game in it, or deletes it.
public class ProfileSlot : MonoBehaviour
{
    public UILabel profileName;

    public void SetSlot()
    {
        if (ES2.Exists(name))
        {
            // Shows the save time stored under the "dateTime" tag of the profile file.
            profileName.text = Localization.Get(name) + "\n" + ES2.Load<System.DateTime>(name + "?tag=dateTime");
        }
        else
        {
            profileName.text = Localization.Get(name) + "\n" + Localization.Get("NewGame");
        }
    }

    void OnClick()
    {
        // The object's name must be "Profile" followed by digits, or int.Parse throws; "Profile2"
        // gives index 2.
        GameManager.Instance.profileIndex = int.Parse(name.Substring("Profile".Length));
        if (ES2.Exists(name))
        {
            TitleManager.Instance.ShowContinueGrid(this);
        }
        else
        {
            TitleManager.Instance.ShowDifficultyGrid();
        }
    }

    public void ConfirmDeleteProfile()
    {
        UIManager.Instance.OpenConfirmWindow("ConfirmDeleteProfile", this, "DeleteProfile", null);
    }

    public void DeleteProfile()
    {
        ES2.Delete(name);
        // Checkpoint files 0 to 4 go with the profile.
        for (int i = 0; i < 5; i++)
        {
            ES2.Delete(name + "_CheckPoint_" + i);
        }
        SetSlot();
        TitleManager.Instance.ShowProfiles();
    }
}
