/*
 * Confirmation dialog that holds its buttons and warning; when it is disabled it hands keyboard
 * navigation back to the previously hovered object, if one was recorded.
 */
using UnityEngine;

public class Confirm : MonoBehaviour {
    public UIButton accept;
    public UIButton cancel;
    public UILabel warning;
    public GameObject lastHoveredObj;
    void OnDisable()
    {
        if (lastHoveredObj != null)
        {
            UIManager.Instance.SetNavigation(lastHoveredObj, false);
        }
    }
}
