/*
 * A floating on-screen joystick driven by UI event callbacks. A press moves the background to the
 * touch point, dragging turns the offset from that point into input, and release zeroes the input
 * and resets the visuals.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour
{
    Vector3 defaultPosition;
    public bool touchDown;
    public bool autoConfigMaxDist;
    public bool DissappearOnEnd = true;
    public float maxDist = 100f;
    public Vector2 input;
    Vector2 deltaPos;
    Vector2 startPos;
    Vector2 endPos;
    public RectTransform joyBG, joyStick;

    void Start()
    {
        defaultPosition = joyBG.position;
    }

    public void onDrag(BaseEventData pointer)
    {
        PointerEventData pointerEventData = pointer as PointerEventData;
        endPos = pointerEventData.position;
        deltaPos = endPos - startPos;

        // Each axis is clamped on its own, so both can reach maxDist at once. Dividing by maxDist
        // keeps each component within -1 to 1. For example, with maxDist 100 a drag of (150, 50)
        // gives (1, 0.5), with magnitude about 1.12, which is normalized to about (0.89, 0.45).
        deltaPos = new Vector2(Mathf.Clamp(deltaPos.x, -maxDist, maxDist), Mathf.Clamp(deltaPos.y, -maxDist, maxDist));

        var val = new Vector2(deltaPos.x / maxDist, deltaPos.y / maxDist);
        // Dead zone: below 0.1 the input is zeroed and the knob stays where it was.
        if (val.magnitude < 0.1f)
        {
            input = Vector2.zero;
            return;
        }

        input = val;
        input = input.magnitude > 1? input.normalized : input;
        // Scaling by half the background size puts full input exactly at the background's edge.
        joyStick.localPosition = new Vector2(input.x* (joyBG.sizeDelta.x / 2), input.y * (joyBG.sizeDelta.y / 2));
    }

    public void pointerDown(BaseEventData pointer)
    {
        PointerEventData pointerEventData = pointer as PointerEventData;
        startJoy(pointerEventData);
    }

    public void pointerUp()
    {
        endJoy();
    }

    void startJoy(PointerEventData pointer)
    {
        startPos = pointer.position;

        joyBG.gameObject.SetActive(true);
        joyStick.gameObject.SetActive(true);

        joyStick.localPosition = Vector2.zero;
        joyBG.position = startPos;

        touchDown = true;
    }

    void endJoy()
    {
        input = Vector2.zero;

        joyBG.position = defaultPosition;
        joyStick.localPosition = Vector2.zero;
        joyBG.gameObject.SetActive(!DissappearOnEnd);
        joyStick.gameObject.SetActive(!DissappearOnEnd);

        touchDown = false;
    }


}
