using LightJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LanmeRo
{
    /// <summary>
    /// "Slide to pause": letting the handle go at the slider's end sends the pause command through
    /// OnSlide. The handle then goes back to the start.
    /// </summary>
    public class PauseSliderScript : MonoBehaviour, IEndDragHandler
    {
        public delegate void SlideHandler(JSON command);
        public static event SlideHandler OnSlide;

        public JSON command;

        public void OnEndDrag(PointerEventData eventData)
        {
            Slider slider = GetComponentInChildren<Slider>();
            if (slider.value >= slider.maxValue && OnSlide != null)
                OnSlide(command);

            slider.value = slider.minValue;
        }
    }
}
