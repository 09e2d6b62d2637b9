/*
 * A clickable job icon. A click clears every icon's backlight, replays the scale tween, switches
 * the preview to this job and lights this icon, while hovering shows an arrow.
 */
using UnityEngine;

public class SelectAriaJobIcon : MonoBehaviour
{
    public UISprite icon;
    public UISprite backlight;
    public SelectAriaJob selectJob;
    public JOB job;
    public TweenScale tween;
    public UISprite arrow;

    void OnClick()
    {
        selectJob.TurnOffIconLight();
        SoundManager.Instance.PlaySound("ButtonClick");
        tween.ResetToBeginning();
        tween.PlayForward();
        selectJob.SetAriaJob(job);
        backlight.gameObject.SetActive(true);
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
