/*
 * Drives a carousel button's Animator from its pressed, selected and enabled state, and fires
 * OnClick on click only while enabled. The parent Carousel owns which button is selected: Select
 * registers this button there and starts the parent CarouselItemScript scrolling, Deselect stops
 * it, and Update drops the local flag once the parent no longer reports this button. A Carousel
 * and a CarouselItemScript must exist above this object, because their lookups are used without a
 * null check.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace LanmeRo.Carousel
{
    public class CarouselButton : MonoBehaviour,
        IPointerDownHandler, IPointerClickHandler
    {
        private Animator _animator;
        bool _down = false;
        bool _selected = false;
        private bool _enabled = true;

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        public ButtonClickedEvent OnClick = new ButtonClickedEvent();

        #region IPointerDownHandler implementation

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            _down = true;
        }

        #endregion

        public void Update()
        {
            // should we still be selected?
            if (_selected && !GetComponentInParent<Carousel>().IsButtonSelected(this))
            {
                Deselect();
            }

            // Pressed state is cleared by polling rather than by a pointer-up handler: it ends
            // once no touch remains and the left mouse button is up.
            if (_down && Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                _down = false;
            }

            UpdateAnimator();
        }

        public void Select()
        {
            GetComponentInParent<Carousel>().SelectButton(this);
            _selected = true;
            GetComponentInParent<CarouselItemScript>().StartScrolling();
            UpdateAnimator();
        }

        public void Deselect()
        {
            // unselect only the current selection
            if (GetComponentInParent<Carousel>().IsButtonSelected(this))
            {
                GetComponentInParent<Carousel>().SelectButton(null);
            }

            _selected = false;
            GetComponentInParent<CarouselItemScript>().StopScrolling();
        }

        // functions to enable and disable the button

        public void Enable()
        {
            _enabled = true;
        }

        public void Disable()
        {
            _enabled = false;
        }

        public bool isEnable()
        {
            return _enabled;
        }

        void UpdateAnimator()
        {
            if (!_animator) return;

            // update the animator.
            string s = "Normal";

            // Disabled outranks pressed, and pressed outranks selected, so a selected button being
            // pressed shows Normal.
            if (!_enabled) s = "Disabled";
            else if (_down) s = "Normal";
            else if (_selected) s = "Highlighted";
            else s = "Normal";

            // The trigger is set only when the layer-0 state name differs, so it is not re-fired
            // every frame.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsName(s))
                _animator.SetTrigger(s);
        }

        #region IPointerClickHandler implementation

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (_enabled)
            {
                OnClick.Invoke();
            }
        }

        #endregion

    }
}
