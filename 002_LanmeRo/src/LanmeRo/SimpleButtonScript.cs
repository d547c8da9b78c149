using LightJSON;
using UnityEngine;

namespace LanmeRo
{
    /// <summary>
    /// Button of a console screen (navigation bar, shortcut, change profile) that sends its
    /// command through OnPress.
    /// </summary>
    public class SimpleButtonScript : MonoBehaviour
    {
        public delegate void PressHandler(JSON command);
        public static event PressHandler OnPress;

        public JSON command;
        // The navigation bar's back entry, which the phone's back key presses too.
        public bool isBack;
        public bool isShortcut;

        /// <summary>
        /// A shortcut button stays silent while the console has shortcuts disabled.
        /// </summary>
        public void Press()
        {
            if (isShortcut && !ShortcutModel.enabled)
                return;

            if (OnPress != null)
                OnPress(command);
        }

        private void Update()
        {
            if (isBack && Input.GetKeyDown(KeyCode.Escape))
                Press();
        }
    }
}
