/*
 * Shows a grid of picture slots filled from GM.pictures, reusing existing slots and instantiating
 * prefab copies only when there are more pictures than slots. On enable, every slot is hidden,
 * each dictionary entry is pushed to a slot through Initialize, the table is repositioned, and the
 * enlarged view is closed. ShowPicture and ClosePicture switch between the enlarged sprite and the
 * grid panel. openedPicture remembers the last enlarged slot so navigation can return to it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Album : MonoBehaviour {
    public GameObject pictureSlotPrefab;
    public List<PictureSlot> slots;
    public UITable table;
    public UISprite bigPicture;
    public UILabel bigLabel;
    public UIScrollView scrollView;
    public UIPanel panel;
    public PictureSlot openedPicture;

    GameManager m_GM;
    private GameManager GM
    {
        get { if(m_GM == null) { m_GM = GameManager.Instance; } return m_GM; }
        set => m_GM = value;
    }

    private void OnEnable()
    {
        // Hiding every slot first means any slot past the current picture count stays hidden,
        // because only indices below the count receive Initialize.
        foreach (PictureSlot s in slots)
        {
            s.gameObject.SetActive(false);
        }

        PictureSlot slot = null;
        for (int i = 0; i < GM.pictures.Count; i++)
        {
            if (slots.Count <= i)
            {
                slot = Instantiate(pictureSlotPrefab, table.transform).GetComponent<PictureSlot>();
                slots.Add(slot);
            }
            else
            {
                slot = slots[i];
            }

            // Keys and Values are copied into new lists on each iteration, and index i pairs a key
            // with its value by position in the dictionary's enumeration order.
            slot.Initialize(GM.pictures.Keys.ToList()[i], GM.pictures.Values.ToList()[i], this);
        }

        table.Reposition();
        // ClosePicture runs even when no picture was open, so its sound plays on every enable.
        ClosePicture();

        // openedPicture survives disabling, so reopening the album gives focus back to the last
        // enlarged picture; otherwise the first slot gets focus and the scroll view is reset.
        if(openedPicture != null)
        {
            UIManager.Instance.SetNavigation(openedPicture.gameObject);
        }
        else
        {
            if(slots.Count > 0)
            {
                UIManager.Instance.SetNavigation(slots[0].gameObject);
                scrollView.ResetPosition();
            }
        }
    }

    public void ShowPicture(string pictureKey, PictureSlot slot)
    {
        SoundManager.Instance.PlaySound("ItemReturn");
        bigPicture.gameObject.SetActive(true);
        bigPicture.GetComponent<TweenScale>().ResetToBeginning();
        bigPicture.GetComponent<TweenScale>().PlayForward();
        bigPicture.spriteName = pictureKey;

        bigLabel.text = Localization.Get(pictureKey);

        // Hiding the panel hides the grid while the big picture is shown.
        panel.gameObject.SetActive(false);

        openedPicture = slot;
    }

    public void ClosePicture()
    {
        SoundManager.Instance.PlaySound("ItemReturn");
        bigPicture.gameObject.SetActive(false);
        panel.gameObject.SetActive(true);

        if(openedPicture != null)
        {
            UIManager.Instance.SetNavigation(openedPicture.gameObject);
        }
    }
}
