using LanmeRo.Misc;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
    /// <summary>
    /// Panel shown while the console has the input (disabled and simple screens, text recaps).
    /// </summary>
    public class WaitingScreenController : MonoBehaviour
    {
        public Text displayText;

        /// <summary>
        /// Shows the setup's displayText.
        /// </summary>
        public JSON Setup
        {
            set
            {
                displayText.text = StringProcessor.removeMarkers(value.GetFieldAsString("displayText", string.Empty));
            }
        }
    }
}
