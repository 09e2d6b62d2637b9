using UnityEngine;

// The pad button shown on an interactive stuff (or a menu): SetIS puts it on the stuff, whose own image hides meanwhile.
public class GamePadIcon : MonoBehaviour
{
    public UISprite icon;
    public UILabel keyLabel;
    public InteractiveStuff IS;

    public void SetIS(InteractiveStuff stuff)
    {
        IS = stuff;
        // Only x and y follow buttonPosition; z stays the icon's own.
        transform.position = new Vector3(stuff.buttonPosition.position.x, stuff.buttonPosition.position.y, transform.position.z);
        gameObject.SetActive(true);
        IS.TurnOnOffImageWhenGamePadIconAttached(false);
    }

    void OnDisable()
    {
        if (IS != null)
        {
            // Clearing IS stops a later disable from showing the image again.
            IS.TurnOnOffImageWhenGamePadIconAttached(true);
            IS = null;
        }
    }
}
