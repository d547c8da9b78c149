/*
 * Shows or hides a thumbnail's selection marker as the component is enabled or disabled: selected
 * thumbnails are tinted white, while unselected ones take the colour parsed from ColorHexa.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo.Photo
{
    public class VignetteFeedback : MonoBehaviour {
        [SerializeField] public GameObject  FeedbackSelection;
        [SerializeField] public RawImage         PhotoMiniature;
        [SerializeField] public string          ColorHexa;

        void Awake() {
            // Every thumbnail starts unselected, and PhotoScreen.SelectChild enables only the
            // chosen one.
            enabled = false;
        }

        void OnEnable() {
            FeedbackSelection.SetActive (true);
            PhotoMiniature.color =   Color.white;
        }

        void OnDisable () {
            FeedbackSelection.SetActive(false);
            Color col;
            ColorUtility.TryParseHtmlString(ColorHexa, out col);
            PhotoMiniature.color = col;
        }
    }
}
