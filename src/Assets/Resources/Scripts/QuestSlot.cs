using UnityEngine;

// A quest of the quest menu's list: clicking it shows the quest's information beside the list.
public class QuestSlot : MonoBehaviour
{
    public QuestData data;
    public bool isDone;
    public UISprite icon;
    public UILabel level;
    public UILabel nameLabel;
    public MainMenu_Quest mainMenu_quest;

    void OnClick()
    {
        SetQuestInfo();
    }

    public void SetQuestInfo()
    {
        UIManager.Instance.OpenQuestInfo(data, mainMenu_quest.questInfoPosition.position, UIManager.Instance.questInfo);
        UIManager.Instance.questInfo.expeditionButton.SetActive(false);
    }

    public void SetSlotColor()
    {
        nameLabel.color = data.ReturnLabelColor(isDone);
    }
}
