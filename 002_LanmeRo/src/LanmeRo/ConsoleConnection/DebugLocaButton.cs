/*
 * Shows a button only in development builds that flips LocalizationManager's string-id display
 * flag and keeps the button label in step with that flag.
 */
using UnityEngine;
using LanmeRo.Localization;

namespace LanmeRo.ConsoleConnection
{
    ///<summary>
	/// Toggle the display of localization string ids. (Only in debug mode)
	///</summary>
	public class DebugLocaButton : MonoBehaviour
	{
		public UnityEngine.UI.Text buttonText;

		void Start() 
		{
			bool isDebugMode = UnityEngine.Debug.isDebugBuild;
			// Outside debug builds the object deactivates itself, so its label is never set and
			// the toggle cannot be used.
			gameObject.SetActive(isDebugMode);
			if (isDebugMode)
			{
				if (LocalizationManager.Instance.isDebugMode)
				{
					buttonText.text = "String Id Display On";
				}
				else
				{
					buttonText.text = "String Id Display Off";
				}
			}
		}

		public void ToggleDebugLocas()
		{
			LocalizationManager.Instance.isDebugMode = !LocalizationManager.Instance.isDebugMode;
			if (LocalizationManager.Instance.isDebugMode)
			{
				buttonText.GetComponent<UnityEngine.UI.Text>().text = "String Id Display On";
			}
			else
			{
				buttonText.GetComponent<UnityEngine.UI.Text>().text = "String Id Display Off";
			}
		}
    }
}
