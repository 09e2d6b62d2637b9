/*
 * Shows a hero's mental condition as an icon plus a partial gauge, and opens the shared skill info
 * window with the matching passive on hover. ChangeState derives the gauge and sprite from cha's
 * condition. It runs on enable, and also on the first hover that finds cha empty, when the
 * selected hero's stats are borrowed.
 */
using UnityEngine;
using ECM;

public class ConditionIcon : MonoBehaviour
{
    public UISprite icon;
    public CharacterStats cha;
    public TweenScale tweenScale;
    public UISprite gauge;
    public PassiveData mentalPassive;
    public UIKeyNavigation keyNav;
    public UISprite hover;

    void Awake()
    {
        keyNav = GetComponent<UIKeyNavigation>();
        Transform t = transform.Find("Hover");

        if(t != null)
        {
            hover = t.GetComponent<UISprite>();
        }
    }

    void OnHover(bool isOver)
    {

        if(hover != null)
        {
            hover.enabled = isOver;
        }

       if(isOver)
       {
            // cha is filled only once here. Later hovers keep that hero's stats even if the
            // selected hero changes.
            if(cha == null) 
            {
                cha = UIManager.Instance.selectedHero.stats;
                ChangeState();
            }

            if(mentalPassive != null)
            {
                UIManager.Instance.OpenPassiveInfo(mentalPassive,transform,this.gameObject);
                // This overwrites the title set by OpenPassiveInfo, so it must follow that call.
                // The new title also shows the condition percent.
                UIManager.Instance.skillInfo.name.text = Localization.Get("Mental") + " : " + Localization.Get(mentalPassive.name) + " (" + cha.condition.percent + "%)"; 
            }

            
                
       }

       else
       {
            UIManager.Instance.skillInfo.window.SetActive(false);
       }
         
    }

    public void ChangeState()
    {
        if(cha != null)
        {
            // Every 25 points of percent is one step, and the remainder fills the gauge. Percent
            // 60 gives 10 / 25 = 0.4. Percent 50 gives 0, which the next check turns into a full
            // gauge. Only percent 0 ends empty.
            gauge.fillAmount = (cha.condition.percent % 25) / 25f;

            if(gauge.fillAmount == 0)
            {
                gauge.fillAmount = 1;
            }

            if(cha.condition.percent == 0)
            {
                gauge.fillAmount = 0;
            }
            
            mentalPassive = cha.condition.GetPassive();
            // The sprite name is the passive's name with a P_ prefix.
            icon.spriteName = "P_" + mentalPassive.name; 
        }
    }

    public void PlayTween()
    {
        tweenScale.enabled = true;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
    }

    void OnEnable()
    {
        ChangeState();
    }

    void OnDisable()
    {
        if(hover != null)
        {
            hover.enabled = false;
        }
    }
}
