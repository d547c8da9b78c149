/*
 * Shows one popup screen at a time as a child of this object, holding at most one pending screen
 * and using the Animator's fade to swap them. DisplayScreen queues a screen; Update clears the
 * fade flag until the animator rests in "Fade_Idle", then swaps the pending screen in and fades it
 * in.
 */
using UnityEngine;

namespace LanmeRo
{
    public class PopupManager : MonoBehaviour
    {

        private const string k_FadeParameterName = "FadeIn";
        private Animator popupAnimator;

        private GameObject _nextScreen;
        private GameObject _currentScreen;
        private float _nextScreenTimeout;
        private float _currentScreenTimeout;
        private float _screenTime;
        private bool _shouldHideScreen;

        public void DisplayScreen(GameObject screen, float timeout = 0, bool skipTransitionBetweenScreens = false)
        {
            // A pending screen that was never shown is destroyed when replaced, so only the newest
            // request survives.
            if (_nextScreen != null)
            {
                Destroy(_nextScreen);
            }
            
            _nextScreen = screen;
            _nextScreenTimeout = timeout;
            _shouldHideScreen = true;

            // Swapping at once replaces the current screen without waiting for the fade-out.
            if (skipTransitionBetweenScreens)
            {
                UpdateDisplayedScreen();
            }
        }

        public void Update()
        {
            var curState = popupAnimator.GetCurrentAnimatorStateInfo(0);
            if (curState.IsName("Fade_Idle"))
            {
                UpdateDisplayedScreen();
            }
            else
            {
                _screenTime += Time.deltaTime;
                // A timeout of zero keeps the screen until another is displayed; with timeout 3 it
                // is hidden once 3 seconds of non-idle frames have accumulated.
                if (_currentScreenTimeout != 0 && _screenTime >= _currentScreenTimeout)
                {
                    _shouldHideScreen = true;
                }

                if (_shouldHideScreen)
                {
                    popupAnimator.SetBool(k_FadeParameterName, false);
                }
            }
        }

        private void Awake()
        {
            popupAnimator = GetComponent<Animator>();
        }

        private void UpdateDisplayedScreen()
        {
            if (_shouldHideScreen)
            {
                _shouldHideScreen = false;

                if (_currentScreen != null)
                {
                    // Detaching first takes it out of this hierarchy at once, since Destroy only
                    // takes effect at the end of the frame.
                    _currentScreen.transform.SetParent(null);
                    Destroy(_currentScreen);
                    _currentScreen = null;
                    _currentScreenTimeout = 0;
                }
            }

            if (_nextScreen != null)
            {
                _currentScreen = _nextScreen;
                _currentScreenTimeout = _nextScreenTimeout;
                _nextScreen = null;
                _nextScreenTimeout = 0;
                // Passing false keeps the screen's local layout rather than its world position.
                _currentScreen.transform.SetParent(transform, false);
                _screenTime = 0f;
                popupAnimator.SetBool(k_FadeParameterName, true);
            }
        }

        public bool isEmpty()
        {
            return _currentScreen == null;
        }
    }
}
