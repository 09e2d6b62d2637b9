/*
 * A pooled speech or shout bubble that follows a target Transform. Activate resets the arrows and
 * tweens, scales and colours the bubble, sets the localized text, plays the voice and offsets the
 * container from the target by direction. Update keeps the bubble on the target each frame,
 * clamped to fixed bounds in battle. UIManager tracks live bubbles in its speechBubble list, and
 * both ReturnToPool and OnDestroy remove this one from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    public GameObject container;
    public UISprite arrowLeft;
    public UISprite arrowRight;
    public UISprite arrowLeftBottom;    
    public UISprite arrowRightBottom;
    public UISprite arrowBottom;
    public UILabel label;
    public UISprite bubble;
    public TweenScale tweenScale;
    public TweenAlpha tweenAlpha;
    public Transform parent;
    public TweenScale baseTween;
    [SerializeField]
    float xAdjust;
    [SerializeField]
    float yAdjust;
    [SerializeField]
    float scale;

    /// <summary>
    /// Grows the bubble from its current scale up to one. Activate turns this tween off again.
    /// </summary>
    public void StartTween()
    {
        baseTween.from = transform.localScale;
        baseTween.to = Vector3.one;
        baseTween.enabled = true;
        baseTween.ResetToBeginning();
        baseTween.PlayForward();
    }

    public void Activate(bool isSpeech,int direction,TEXTCOLOR color,string speechText,Transform trans,float xAdj,float yAdj,float scale,float destroyTime)
    {
        gameObject.SetActive(true);
        parent = trans;
        
        arrowLeft.enabled = false;
        arrowRight.enabled = false;
        arrowLeftBottom.enabled = false;
        arrowRightBottom.enabled = false;
        arrowBottom.enabled = false;
        // destroyTime becomes the alpha tween's delay, so the fade-out starts after it.
        tweenAlpha.delay = destroyTime;
        tweenAlpha.ResetToBeginning();
        tweenAlpha.PlayForward();
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
        baseTween.enabled = false;
        
        // Font size grows with scale while the label's own scale divides it back out. Scale 2
        // gives font size 40, label scale 0.5 and bubble scale 2.
        label.fontSize = Mathf.RoundToInt(20 * scale);
        label.transform.localScale = Vector3.one/scale;
        transform.localScale = new Vector3(scale,scale,scale);

        if(isSpeech)
        {
            bubble.spriteName = "SpeechBubble";
            // Speech and shout sprites get different horizontal padding around the text.
            bubble.leftAnchor.absolute = -25;
            bubble.rightAnchor.absolute = 25;
        }
        
        else
        {
            bubble.spriteName = "ShoutBubble";
            bubble.leftAnchor.absolute = -30;
            bubble.rightAnchor.absolute = 30;
        }
        
        // Each colour tints the bubble and all arrows alike and picks a contrasting text colour.
        // Any other value keeps the previous colours.
        switch(color)
        {
            case TEXTCOLOR.WHITE:
                bubble.color = Color.white;
                arrowBottom.color = Color.white;
                arrowLeft.color = Color.white;
                arrowLeftBottom.color = Color.white;
                arrowRight.color = Color.white;
                arrowRightBottom.color = Color.white;
                label.color = Color.black;
                break;

            case TEXTCOLOR.BLACK:
                Color c = new Vector4(0.07f, 0.07f, 0.07f, 1f);
                bubble.color = c;
                arrowBottom.color = c;
                arrowLeft.color = c;
                arrowLeftBottom.color = c;
                arrowRight.color = c;
                arrowRightBottom.color = c;
                label.color = Color.red;
                break;

            case TEXTCOLOR.RED:
                bubble.color = Color.red;
                arrowBottom.color = Color.red;
                arrowLeft.color = Color.red;
                arrowLeftBottom.color = Color.red;
                arrowRight.color = Color.red;
                arrowRightBottom.color = Color.red;
                label.color = Color.black; 
                break;
    
            case TEXTCOLOR.YELLOW:
                bubble.color = Color.yellow;
                arrowBottom.color = Color.yellow;
                arrowLeft.color = Color.yellow;
                arrowLeftBottom.color = Color.yellow;
                arrowRight.color = Color.yellow;
                arrowRightBottom.color = Color.yellow;
                label.color = Color.black; 
                break;

            default:   
                break;
        }
        
        label.text = Localization.Get(speechText);

        // The voice is looked up by the raw key, not the localized text.
        SoundManager.Instance.PlaySpeechVoice(speechText);

        
        
        // Each offset is half the label size in unscaled units plus the extra adjustment times
        // 100. A 200 by 40 label at scale 2, with xAdj 0.5 and yAdj 0, gives xAdjust 100 and
        // yAdjust 10.
        xAdjust = label.width * 0.5f / scale + xAdj * 100;
        yAdjust = label.height * 0.5f / scale + yAdj * 100;

        this.scale = scale;


        // Each direction enables at most one arrow, and only for speech. Direction 6 zeroes the
        // horizontal offset and 9 and 3 zero the vertical one. Directions 5 and 3 negate the
        // horizontal offset. Direction 7 and unlisted values keep both offsets.
        switch (direction)
        {
            case 9:
                if(isSpeech)
                {
                arrowLeft.enabled = true; 
                }
                
                yAdjust = 0;
                break;
            case 7:
                if(isSpeech)
                {
                arrowLeftBottom.enabled = true;
                }
                
                break;
            case 6: 
                if(isSpeech)
                {
                arrowBottom.enabled = true;
                }
                
                xAdjust = 0;
                break;
            case 5:
                if(isSpeech)
                {
                arrowRightBottom.enabled = true;      
                }          
                xAdjust *= -1;
                break;
            case 3:
                if(isSpeech)
                {
                arrowRight.enabled = true;      
                }

                        
                xAdjust *= -1;
                yAdjust = 0; 
                break;
            default:
                break;

        }
        
        transform.position = new Vector3(parent.position.x,parent.position.y,0);
        container.transform.localPosition = new Vector3 (xAdjust, yAdjust, 0); 
    }

    public void ReturnToPool()
    {
        // Leaves UIManager's list, clears its text and goes back to the pool under its current
        // parent.
        UIManager.Instance.speechBubble.Remove(this);
        label.text = string.Empty;
        Singleton<ObjectPool>.Instance.PushToPool(gameObject, transform.parent);
    }

    void Update()
    {
        if(parent != null)
        {
            if(GameManager.Instance.gameFlow == GameFlow.Battle)
            {
                // In battle, x is clamped to ±9.6 and y to ±5.4, each bound shrunk by the bubble's
                // half-extent. That half-extent is offset plus half the label size plus 30, times
                // scale, times 0.01. With xAdjust 100, label width 200 and scale 1 it is 2.3, so x
                // stays within -7.3 to 7.3.
                transform.position = new Vector3(Mathf.Clamp(parent.position.x, -9.6f + Mathf.Abs((xAdjust + label.width * 0.5f / scale + 30) * transform.localScale.x * 0.01f) , 9.6f - Mathf.Abs((xAdjust + label.width * 0.5f / scale + 30 ) * transform.localScale.x * 0.01f)),Mathf.Clamp(parent.position.y, -5.4f + Mathf.Abs((yAdjust + label.height * 0.5f / scale + 30) * transform.localScale.y * 0.01f), 5.4f - Mathf.Abs((yAdjust + label.height * 0.5f / scale + 30 ) * transform.localScale.y * 0.01f)),0);
            }
            
            else
            {
                transform.position = new Vector3(parent.position.x,parent.position.y,0); 
            } 
        }
        
    }

    private void OnDestroy()
    {
        // UIManager.Instance is checked before use, since this object can be destroyed when no
        // instance is present.
        if(UIManager.Instance != null)
        {
            UIManager.Instance.speechBubble.Remove(this);
        } 
    }
}
