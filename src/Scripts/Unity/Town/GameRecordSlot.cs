/*
 * Shows one named counter. The label is localized from the GameObject's name, and the value looks
 * that name up in the global game record, or in the selected hero's records when a menu is
 * assigned, falling back to 0 when the key is absent.
 */
using UnityEngine;

public class GameRecordSlot : MonoBehaviour {
    public UILabel recordName;
    public UILabel value;
    public MainMenu menu;

    void OnEnable()
    {
        SetName();
        value.text = 0.ToString();
        if(menu == null)
        {
            if (GameManager.Instance.gameRecord.ContainsKey(name))
            {
                value.text = GameManager.Instance.gameRecord[name].ToString();
            }
        }
        else
        {
            if (UIManager.Instance.selectedHero.stats.records.ContainsKey(name))
            {
                value.text = UIManager.Instance.selectedHero.stats.records[name].ToString();
            }
        }
        
    }

    /// <summary>
    /// ContextMenu lets the label be refreshed from the inspector in the editor.
    /// </summary>
    [ContextMenu("SetName")]
    public void SetName()
    {
        recordName.text = Localization.Get("Count_" + name);
    }
}
