/*
 * Drag-scrolls this ScrollRect by the world height of a pointer dot while either index trigger is
 * held. A drag only starts while the dot's y is between -1 and 1. The start point stays fixed
 * until release, and each frame an offset from it beyond 0.1 moves the view and sets isScrolling
 * until release.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollingInteraction : MonoBehaviour
{
    public GameObject PointerDot;
    private bool _isPointerDown;
    private Vector3 _startPosition; 
    private Vector3 _currentPosition; 
    public bool isScrolling;

    public void Update()
    {
        var isTrigger = OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger) > 0.0f || OVRInput.Get(OVRInput.Axis1D.SecondaryIndexTrigger) > 0.0f;

        var viewportHeight = transform.Find("ViewPort/Content").GetComponent<RectTransform>().rect.height;
 
        // The !_isPointerDown check keeps a held trigger from resetting the start point each
        // frame.
        if (isTrigger && !_isPointerDown && (PointerDot.transform.position.y <= 1 && PointerDot.transform.position.y >= -1))
        {
            // Save the initial pointer position.
            _startPosition = PointerDot.transform.position;
            _currentPosition = PointerDot.transform.position;
            _isPointerDown = true;
        }
 
        if (!isTrigger && _isPointerDown)
        {
            _isPointerDown = false;
            isScrolling = false;
        }
 
        if (_isPointerDown)
        {
            // Calculate the pointer delta since the drag started.
            if (Mathf.Abs(PointerDot.transform.position.y) <= 1) {
                _currentPosition = PointerDot.transform.position;
            }

            var delta = (_currentPosition.y - _startPosition.y);
 
            // If enough delta accumulates, scroll the scroll view.
            if (Mathf.Abs(delta) > 0.1f)
            {
                // Applied every frame while held: an offset of 0.2 on content 1000 high lowers the
                // position by 0.002 per frame.
                gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition -= delta / viewportHeight * 10;
                isScrolling = true;
            }
        }
    }
}
