/*
 * Creates one codex slot for each entry of the four boolean lists in GM.codex during Awake,
 * placing each slot under the folder grid chosen by its type. On every enable it refreshes each
 * slot's found state from those lists, then gives focus to the slot whose selected background is
 * on and redisplays it, or to the first slot if none is selected. CodexSlot calls SetCodexContent
 * back to fill the shared detail area. When CheckUncharted returns false, the collect-all-codex
 * achievement is unlocked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CodexCheck : MonoBehaviour {
    public List<SubMenuFolder> folder;
    public List<CodexSlot> slots;
    public GameObject prefab;
    public UITable table;
    public UILabel codexName;
    public UILabel codexContent;
    public TweenScale codexTween;
    public UISprite codexIcon;

    GameManager m_GM;
    protected GameManager GM
    { get { if (m_GM == null && GameManager.Instance != null) { m_GM = GameManager.Instance; } return m_GM; } set => m_GM = value; }

    /// <summary>
    /// Awake runs before the first OnEnable, so the slots exist by the time SetCodex reads them.
    /// The detail area starts blank with its icon hidden.
    /// </summary>
    void Awake()
    {
        InstantiateCodexSlots(CodexType.HISTORY, GM.codex.history);
        InstantiateCodexSlots(CodexType.GEOGRAPHY, GM.codex.geography);
        InstantiateCodexSlots(CodexType.TRIVIA, GM.codex.trivia);
        InstantiateCodexSlots(CodexType.RUMOR, GM.codex.rumor);
        codexIcon.enabled = false;
        codexName.text = string.Empty;
        codexContent.text = string.Empty;
    }

    void Start()
    {
    }

    void OnEnable()
    {
        SetCodex();
        // selectedBG works as the lasting selection marker and is set by CodexSlot.SetCodex.
        CodexSlot s = slots.Find(x => x.selectedBG.enabled);
        if (s != null)
        {
            UIManager.Instance.SetNavigation(s.gameObject);
            s.SetCodex();            
        }
        else
        {
            // Falls back to the first slot created in Awake.
            UIManager.Instance.SetNavigation(slots[0].gameObject);
            slots[0].SetCodex();
        }
    }

    void SetCodex()
    {
        // list is reassigned for each slot according to its type, and slot.index selects the flag
        // inside it; for example, a TRIVIA slot with index 2 reads GM.codex.trivia[2].
        List<bool> list = new List<bool>();
        for(int i = 0; i < slots.Count; i++)
        {
            switch (slots[i].type)
            {
                case CodexType.HISTORY:
                    list = GM.codex.history;
                    break;
                case CodexType.GEOGRAPHY:
                    list = GM.codex.geography;
                    break;
                case CodexType.TRIVIA:
                    list = GM.codex.trivia;
                    break;
                case CodexType.RUMOR:
                    list = GM.codex.rumor;
                    break;
            }
            slots[i].InitializeSlot(this, list[slots[i].index]);
        }
        table.Reposition();

        if(!GM.codex.CheckUncharted())
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.TOWN_CollectAllCodex);
        }
    }

    void InstantiateCodexSlots(CodexType type, List<bool> list)
    {
        CodexSlot slot;
        for(int i = 0; i < list.Count; i++)
        {
            // GetHashCode on an enum returns its underlying integer value, so the entries of
            // folder must be in the same order as CodexType.
            GameObject o = Instantiate(prefab, folder[type.GetHashCode()].grid.transform);
            slot = o.GetComponent<CodexSlot>();
            slot.type = type;
            slot.index = i;
            slot.icon.spriteName = "Codex_" + type.ToString();
            slots.Add(slot);
        }
    }

    public void SetCodexContent(CodexType type, int index, string content)
    {
        codexIcon.spriteName = "Codex_" + type.ToString();
        codexIcon.enabled = true;
        // index is zero-based but displayed one-based, so index 0 shows as "#1".
        codexName.text = Localization.Get(type.ToString()) + " #" + (index + 1).ToString();
        codexContent.text = content;
        codexTween.ResetToBeginning();
        codexTween.PlayForward();
    }
}
