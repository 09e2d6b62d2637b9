/*
 * Shows the current game-time passive as an icon and opens the shared skill info window for it on
 * hover. Arena play takes precedence over day and night.
 */
using UnityEngine;
using ECM;

public class TimeIcon : MonoBehaviour
{
    public UISprite icon;
    public UISprite selectLight;
    public UIKeyNavigation keyNav;

    void Start()
    {
        if(GameManager.Instance.gameFlow == GameFlow.Arena)
        {
            icon.spriteName = "P_GameTime_Arena";
        }
        
        else
        {
            if(GameManager.Instance.gameTime == GameTime.Day)
            {
                icon.spriteName = "P_GameTime_Day";
            }

            else
            {
                icon.spriteName = "P_GameTime_Night";
            }
        }
        
    }

    void OnHover(bool isOver)
    {
       if(isOver)
       {
            if(GameManager.Instance.gameFlow == GameFlow.Arena)
            {
                // gameTimePassive index 2 is used in the arena, 0 by day and 1 by night, matching
                // the sprites chosen in Start.
                UIManager.Instance.OpenPassiveInfo(GameManager.Instance.gameTimePassive[2],transform,this.gameObject);
            }

            else
            {
                if(GameManager.Instance.gameTime == GameTime.Day)
                {
                    UIManager.Instance.OpenPassiveInfo(GameManager.Instance.gameTimePassive[0],transform,this.gameObject);
                }

                else
                {
                    UIManager.Instance.OpenPassiveInfo(GameManager.Instance.gameTimePassive[1],transform,this.gameObject);
                }
            }
            

            // After OpenPassiveInfo has placed the info window, it is moved to x = -7 and z = 0,
            // keeping its y.
            UIManager.Instance.skillInfo.window.transform.position = new Vector3(-7,UIManager.Instance.skillInfo.window.transform.position.y,0);
            
       }

       else
       {
            UIManager.Instance.skillInfo.window.SetActive(false);
       }

       // The highlight follows hover in both branches and is switched off again on disable.
       selectLight.enabled = isOver;
         
    }



    void OnDisable()
    {
        selectLight.enabled = false;
    }
}
