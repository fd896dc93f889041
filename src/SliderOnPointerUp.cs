/*
 * Seeks through VideoControl.UpdateSlider only when a pointer is released and the slider value
 * differs from the last one pushed, so a release without a change does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderOnPointerUp : MonoBehaviour, IPointerUpHandler
{
    private float oldValue;
    private Slider slider;
    public VideoControl videoControl;

    // Start is called before the first frame update
    void Start()
    {
        slider = gameObject.GetComponent<Slider>();
        oldValue = slider.value;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if(slider.value != oldValue) {
            videoControl.UpdateSlider();
            oldValue = slider.value;
        }
    }
}
