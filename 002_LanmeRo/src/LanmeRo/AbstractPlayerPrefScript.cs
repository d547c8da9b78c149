using UnityEngine;
using LightJSON;
using LanmeRo.Network;

namespace LanmeRo
{
    /// <summary>
    /// Base for widgets that copy console-sent values from PlayerPrefs. Subclasses override
    /// UpdatePrefs, which runs at Start and on each setup or profile message.
    /// </summary>
    public class AbstractPlayerPrefScript : MonoBehaviour
    {
        public Component customComponent;

        void Start()
        {
            // We need to check the preferences at startup
            // to setup the components if the values were set by a previous run
            UpdatePrefs();
        }

        protected virtual void UpdatePrefs(JSON setupJsonObject = null)
        {
            // nothing here
        }

        /// <summary>
        /// Subscribes in OnEnable and unsubscribes in OnDisable, so each handler is registered at
        /// most once and disabled objects receive nothing.
        /// </summary>
        void OnEnable()
        {
            // To make sure we handle the WSManager event once (thinking of all the objects loading
            // during the WS connection), we remove this object from the observer list each time it's disabled.
            WSManagerScript.Instance.OnSetupMessageReceived += UpdatePrefs;
            WSManagerScript.Instance.OnProfileMessageReceived += UpdatePrefs;
        }

        void OnDisable()
        {
            // To make sure we handle the WSManager event once (thinking of all the objects loading
            // during the WS connection), we remove this object from the observer list each time it's disabled.
            WSManagerScript.Instance.OnSetupMessageReceived -= UpdatePrefs;
            WSManagerScript.Instance.OnProfileMessageReceived -= UpdatePrefs;
        }
    }
}
