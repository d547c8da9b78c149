using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
    /// <summary>
    /// Popup whose text field opens the phone's keyboard when the console asks for it
    /// (JD_OpenPhoneKeyboard_ConsoleCommandData), hiding the typing for a password.
    /// </summary>
    public class SearchPopup : MonoBehaviour
    {
        public InputField inputField;

        public void ShowKeyboard(bool isPassword)
        {
            inputField.contentType = isPassword ? InputField.ContentType.Password : InputField.ContentType.Standard;
            inputField.ActivateInputField();
        }

        public void HideKeyboard()
        {
            inputField.DeactivateInputField();
        }
    }
}
