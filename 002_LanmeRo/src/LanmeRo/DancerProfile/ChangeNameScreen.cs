/*
 * Validates a typed player name and stores it in the shared dancer profile edit info only when it
 * passes. Init loads the saved name, then validates on each end of edit and once at start, so the
 * error text and Continue button match. A failure shows a localized message and disables Continue.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;

using LanmeRo.Localization;

namespace LanmeRo.DancerProfile
{
    public class ChangeNameScreen : MonoBehaviour
    {
        /// Member Variables
        public InputField InputPlayerName;
        public Text InputErrorText;
        public Button ContinueButton;

        public void Init()
        {
            InputErrorText.text = string.Empty;

            InputPlayerName.text = DancerProfileManager.Instance.EditionInfo.PlayerName;
            InputPlayerName.onEndEdit.AddListener(VerifyPlayerNameInput);
            // Run once now so an invalid stored name disables Continue before any edit.
            VerifyPlayerNameInput(InputPlayerName.text);
        }

        public void VerifyPlayerNameInput( string _input )
        {
            _input = _input.Trim();
            string validCharacters = " !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

            string error = null;
            // The first failing check wins, so a 17-character name with bad characters reports the
            // length error.
            if( _input.Length == 0 )
            {
                error = LocalizationManager.Instance.GetLocalizedString( 13838, null );
            }
            else if( _input.Length > 16 )
            {
                error = LocalizationManager.Instance.GetLocalizedString( 13840, null );
            }
            else if( !_input.All( c => validCharacters.Contains( c ) ) )
            {
                error = LocalizationManager.Instance.GetLocalizedString( 13841, null );
            }

            if( error != null )
            {
                InputErrorText.text = error;
                toggleButton( false );
            }
            else
            {
                // Saves the trimmed form; invalid input keeps the previous name.
                DancerProfileManager.Instance.EditionInfo.PlayerName = _input;
                InputErrorText.text = string.Empty;
                toggleButton( true );
            }
        }

        private void toggleButton( bool isEnabled )
        {
            // Without a button, only the error text changes.
            if( ContinueButton != null )
            {
                ContinueButton.interactable = isEnabled;
            }
        }
    }

} // namespace LanmeRo.DancerProfile
