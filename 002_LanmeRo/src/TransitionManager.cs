/*
 * Swaps UI screens under contentContainer with an animated transition. DisplayScreen queues the
 * next screen and raises the animator's ShowTransition flag. Update then waits until base layer 0
 * reaches Transition_Wait, destroys the current screen, parents the queued one and lowers the
 * flag. Skipping the transition swaps the screens immediately.
 */
using System;
using UnityEngine;
public class TransitionManager : MonoBehaviour {
    public GameObject contentContainer;
    public Animator transitionAnimator;
    public LanmeRo.UIBuilderScript uiBuilder;
    private GameObject _currentScreen;
    private GameObject _nextScreen;
    public void PrepareScreenTransition() {
        this.transitionAnimator.SetBool("ShowTransition", true);
    }

    public void DisplayScreen(GameObject nextScreen, bool skipTransition) {
        // A screen still pending from an earlier call is destroyed, so only the latest request is
        // shown.
        if(this._nextScreen != null) {
            UnityEngine.Object.Destroy(this._nextScreen);
        }
        this._nextScreen = nextScreen;
        if(skipTransition) {
            this.SwitchToNextScreen();
        } else {
            this.transitionAnimator.SetBool("ShowTransition", true);
        }
    }

    public void Update() {
        if(this.transitionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Transition_Wait") && this._nextScreen != null) {
            this.SwitchToNextScreen();
        }
    }

    private void SwitchToNextScreen() {
        UnityEngine.Object.Destroy(this._currentScreen);
        this._currentScreen = this._nextScreen;
        this._nextScreen = null;
        this._currentScreen.transform.SetParent(this.contentContainer.transform, false);
        this.transitionAnimator.SetBool("ShowTransition", false);
    }
}
