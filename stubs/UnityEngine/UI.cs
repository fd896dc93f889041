// Stand-in for Unity's UI, events and pointer events that src/ uses: plain state, no rendering.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in listeners.ToList()) listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new();
    }

    public class Slider : Behaviour
    {
        private float current;
        public float maxValue = 1f;

        /// <summary>Kept between 0 and maxValue.</summary>
        public float value
        {
            get => current;
            // The lower bound is always 0 here and no event fires, unlike Unity's Slider, which
            // clamps to minValue and raises onValueChanged.
            set => current = Math.Clamp(value, 0f, maxValue);
        }
    }

    public class ScrollRect : Behaviour
    {
        private float position = 1f;

        /// <summary>Kept between 0 (bottom) and 1 (top).</summary>
        public float verticalNormalizedPosition
        {
            get => position;
            set => position = Math.Clamp(value, 0f, 1f);
        }
    }

    public class LayoutElement : Behaviour
    {
        public float flexibleHeight;
    }

    public class ContentSizeFitter : Behaviour { }
}
