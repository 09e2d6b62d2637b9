/*
 * Thumbnail in an Album. Initialize shows the picture grayed, with the new label only when not yet
 * seen. Hovering colors and lights it, hides the new label and marks it seen in GM.pictures under
 * its sprite name. A click grays it again and asks the album to show the picture.
 */
using Rewired;
using UnityEngine;

public class PictureSlot : MonoBehaviour
{
    private GameManager GM
    {
        get
        {
            if (this.m_GM == null)
            {
                this.m_GM = GameManager.Instance;
            }
            return this.m_GM;
        }
        set
        {
            this.m_GM = value;
        }
    }

    public void Initialize(string pictureKey, bool seen, Album album)
    {
        base.gameObject.SetActive(true);
        this.picture.GrayScale(true);
        this.selectLight.enabled = false;
        this.newLabel.enabled = (!seen);
        this.picture.spriteName = pictureKey;
        this.title.text = Localization.Get(pictureKey, true);
        this.album = album;
    }

    private void OnHover(bool isOver)
    {
        this.picture.GrayScale(!isOver);
        this.selectLight.enabled = isOver;
        this.newLabel.enabled = false;
        // This runs on both hover enter and hover exit, and the sprite name is the key.
        GM.pictures[this.picture.spriteName] = true;
    }

    private void OnClick()
    {
        this.picture.GrayScale(true);
        this.selectLight.enabled = false;
        this.album.ShowPicture(this.picture.spriteName, this);
    }

    public UISprite picture;
    public UILabel title;
    public UISprite selectLight;
    public UILabel newLabel;
    public Album album;
    private GameManager m_GM;
}
