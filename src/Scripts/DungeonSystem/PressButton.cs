using UnityEngine;

// The button that is held down for completeTime seconds to act (on an interactive stuff, or in a town menu): then finishedEvent runs.
public class PressButton : MonoBehaviour
{
    public InteractiveStuff IS;
    public UILabel actionName;
    public UILabel staminaCost;
    public UISprite icon;
    public TweenScale tweenScale;
    public float completeTime;
    public EventDelegate finishedEvent;

    private bool isPressed;
    private float pressedTime;

    void OnPress(bool pressed)
    {
        isPressed = pressed;
        pressedTime = 0f;
        tweenScale.enabled = pressed;
        if (IS != null && IS.animator != null)
        {
            IS.animator.SetBool("Interaction", pressed);
        }
    }

    void Update()
    {
        if (!isPressed)
            return;

        pressedTime += Time.deltaTime;
        if (pressedTime >= completeTime)
        {
            OnPress(false);
            finishedEvent.Execute();
        }
    }
}
