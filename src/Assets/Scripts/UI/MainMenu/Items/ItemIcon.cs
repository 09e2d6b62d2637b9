/*
 * Base class for item icons: SetItem stores the ItemData and fills the count, sprite and rarity
 * colors, and derived icons override the hover, click and per-frame hooks. Hovering opens the
 * shared item info window and lights selectLight, and leaving or disabling turns them off.
 */
using UnityEngine;

public class ItemIcon : MonoBehaviour
{
    public ItemData data;
    public UILabel quantityLabel;
    public UISprite icon;
    public TweenScale tween;
    public UISprite rarityBorder;
    public UISprite BG;
    public ItemInformation itemInfo;
    public UISprite selectLight;
    protected UIManager UM;

    /// <summary>
    /// Derived Awake overrides must call this, or UM stays null.
    /// </summary>
    public virtual void Awake()
    {
        UM = UIManager.Instance;
    }

    public virtual void OnHover(bool isOver)
    {
        if (isOver)
        {
            if (data != null)
            {
                UIManager.Instance.OpenItemInfo(data, transform, this, false);
            }
        }
        else
        {
            UIManager.Instance.itemInfo.gameObject.SetActive(false);
        }

        if(selectLight != null)
		{
            selectLight.enabled = isOver;
        }
    }

    void OnDisable()
    {
        if (selectLight != null)
        {
            selectLight.enabled = false;
        }
    }

    public virtual void Start()
    {

    }

    public virtual void Update()
    {

    }

    public virtual void OnClick()
    {

    }

    /// <summary>
    /// Requires data to be set.
    /// </summary>
    public void SetIconColor()
    {
        BG.color = data.ReturnItemBGColor();
        rarityBorder.color = data.ReturnItemColor(true);
    }

    public virtual void SetItem(ItemData itemData, int amount = 0)
    {
        gameObject.SetActive(true);

		data = itemData;

		if (quantityLabel != null)
		{
			// Example: a single-stack item or an amount of 0 shows no count; an amount of 5 on a
			// stackable item shows 5.
			if (itemData.itemMaxStack == 1 || amount == 0)
			{
				quantityLabel.text = string.Empty;
			}
			else
			{
				quantityLabel.text = amount.ToString();
			}
		}

        icon.spriteName = data.itemIconName;

        SetIconColor();
    }

    public virtual void RunTween()
    {
       if(tween != null)
       {
            tween.ResetToBeginning();
            tween.PlayForward();
       }
    }
}
