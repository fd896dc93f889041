/*
 * Scrolls the menu and details scroll views with the vertical axis of both thumbsticks. Every
 * frame, each stick's y becomes -1, 0 or 1. Each nonzero stick adds a fixed step, divided by the
 * content height, to each active view's normalized position. Both sticks pushed the same way
 * therefore scroll twice as fast, and both views move if both are active.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerHelper : MonoBehaviour
{
    public GameObject MenuContainer;
    public GameObject DetailsContainer;
    /// <summary>
    /// Content units moved per frame per stick, whatever the stick's tilt.
    /// </summary>
    private float speed = 10.0f;

    private void Update()
    {
        int joystickValueAxis1 = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick).y > 0 ? 1 : OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick).y < 0 ? -1 : 0;
        int joystickValueAxis2 = OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick).y > 0 ? 1 :OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick).y < 0 ? -1 : 0; 

        if (MenuContainer.activeSelf) {
            if (joystickValueAxis1 != 0) {
                // Example: content 2000 high moves 10 / 2000 = 0.005 of the range each frame, and
                // pushing up raises the normalized position.
                MenuContainer.GetComponent<ScrollRect>().verticalNormalizedPosition += speed * joystickValueAxis1 / MenuContainer.transform.Find("ViewPort/Content").GetComponent<RectTransform>().rect.height;
            }

            if (joystickValueAxis2 != 0) {
                MenuContainer.GetComponent<ScrollRect>().verticalNormalizedPosition += speed * joystickValueAxis2 / MenuContainer.transform.Find("ViewPort/Content").GetComponent<RectTransform>().rect.height;
            }
        }

        if (DetailsContainer.activeSelf) {
            if (joystickValueAxis1 != 0) {
                DetailsContainer.GetComponent<ScrollRect>().verticalNormalizedPosition += speed * joystickValueAxis1 / DetailsContainer.transform.Find("ViewPort/Content").GetComponent<RectTransform>().rect.height;
            }

            if (joystickValueAxis2 != 0) {
                DetailsContainer.GetComponent<ScrollRect>().verticalNormalizedPosition += speed * joystickValueAxis2 / DetailsContainer.transform.Find("ViewPort/Content").GetComponent<RectTransform>().rect.height;
            }
        }
    }
}
