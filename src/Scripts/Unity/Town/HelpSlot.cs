/*
 * Represents one help topic button. InitializeSlot labels the button and colours it grey when
 * GM.helps holds true for the key, and white otherwise. SetHelp opens the topic in the Help
 * window, which updates GM.helps. It then re-initializes every slot so their colours reflect the
 * new state, highlights this slot yellow, and opens the window.
 */
using UnityEngine;

public class HelpSlot : MonoBehaviour {
    GameManager m_GM;
    private GameManager GM
    {
        get
        {
            if (m_GM == null)
            {
                m_GM = GameManager.Instance;
            }
            return m_GM;
        }
        set => m_GM = value;
    }

    public Help help;
    public string key;
    public int index;
    public UILabel nameLabel;
    public UIButton button;
    public UISprite icon;
    public UISprite arrow;
    public HelpRecord helpRecord;

    public void InitializeSlot(HelpRecord record)
    {
        helpRecord = record;
        nameLabel.text = Localization.Get(key);
        // A key missing from the dictionary is shown white, the same as a false entry.
        if (GM.helps.ContainsKey(key) && GM.helps[key])
        {
            button.defaultColor = Color.gray;
            icon.color = Color.gray;
        }
        else
        {
            button.defaultColor = Color.white;
            icon.color = Color.white;
        }
    }

    public void SetHelp()
    {
        help.SetHelp(key);
        foreach (HelpSlot s in helpRecord.slots)
        {
            s.InitializeSlot(helpRecord);
        }
        // The yellow is set after the loop; otherwise re-initialization would replace it with grey
        // or white.
        button.defaultColor = Color.yellow;
        UIManager.Instance.OpenWindow(help.gameObject);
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
