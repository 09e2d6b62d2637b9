using System.Collections;
using UnityEngine;

// A guest of the tavern: clicking him plays his talk, the town's UI hidden meanwhile.
public class NPCSlot : MonoBehaviour
{
    public DialogData log;
    public UILabel npcName;
    public UISprite npcIcon;

    void OnClick()
    {
        Singleton<TownManager>.Instance.StartCoroutine(IE_Talk());
    }

    IEnumerator IE_Talk()
    {
        TownManager TM = Singleton<TownManager>.Instance;
        TM.townUI.SetActive(false);
        UIManager.Instance.StartDialog(log);
        while (UIManager.Instance.dialog.isDialogPlaying)
        {
            yield return null;
        }
        TM.TurnOnTownUIWhenDialogisFinished();
    }
}
