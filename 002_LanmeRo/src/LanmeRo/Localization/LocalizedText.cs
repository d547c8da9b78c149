/*
 * Shows the LocalizationManager string for locId in the sibling Text, uppercased when upperCase is
 * set, and refreshes it on every enable.
 */
using UnityEngine;
using UnityEngine.UI;
using LanmeRo.Localization;

namespace LanmeRo.Localization
{
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour
    {
        private Text _textComponent;

        [SerializeField]
        private int locId = -1;

        [SerializeField]
        private bool upperCase = false;

        private void OnEnable()
        {
            _textComponent = GetComponent<Text>();
            SetText();
        }

        public void SetLocId(int id)
        {
            locId = id;

            // Before the first OnEnable the Text is not cached yet, so the id is only stored and
            // gets applied when the component is enabled.
            if (_textComponent != null)
            {
                SetText();
            }
        }

        private void SetText()
        {
            if (upperCase)
                _textComponent.text = LocalizationManager.Instance.GetLocalizedString(locId).ToUpper();
            else
                _textComponent.text = LocalizationManager.Instance.GetLocalizedString(locId);
        }
    }
}
