using UnityEngine;

// An accepted quest on the world map: clicking it chooses the quest and shows its information.
public class QuestSpot : MonoBehaviour
{
    public QuestData questData;
    public UILabel nameLabel;
    public UISprite icon;
    public UISprite regionProp;

    void OnClick()
    {
        GameManager.Instance.playingQuest = questData;
        UIManager.Instance.OpenQuestInfo(questData, transform.position, UIManager.Instance.questInfo);
        UIManager.Instance.questInfo.expeditionButton.SetActive(true);
    }
}
