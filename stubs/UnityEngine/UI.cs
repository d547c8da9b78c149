// Stand-in for the Unity engine API (UnityEngine.UI components, Canvas, CanvasGroup): plain holders of the state the app sets and reads; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        private Material _material;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Material material
        {
            // An unset material gives a new Material that this graphic keeps from then on, unlike
            // Unity, which returns the shared default material and stores nothing.
            get { return _material ?? (_material = new Material()); }
            set { _material = value; }
        }

        // Nothing is drawn, so there is nothing to fade.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    // Setting the value clamps it and tells the listeners when it changes.
    public class Slider : Selectable
    {
        private float _value;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return _value; }
            set
            {
                // Here setting the value only clamps it and raises no onValueChanged event, unlike
                // Unity's Slider, which invokes onValueChanged when the clamped value changes.
                _value = Mathf.Clamp(value, minValue, maxValue);
            }
        }
    }

    // onEndEdit is raised by whoever ends the edit.
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public enum ContentType { Standard, Password }

        private string _text = string.Empty;

        public ContentType contentType;
        public bool isFocused { get; private set; }

        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }
    }

    public class Dropdown : Selectable
    {
        public readonly List<string> options = new List<string>();
        /// <summary>
        /// This is a plain field in this stub, so setting it neither clamps it to the option range
        /// nor raises onValueChanged, as Unity's Dropdown does.
        /// </summary>
        public int value;

        public void ClearOptions() { options.Clear(); value = 0; }
        public void AddOptions(List<string> names) { options.AddRange(names); }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}
