/*
 * Fills the press-A wizard screen. The localized title and instruction texts get the VALIDATE
 * placeholder replaced by the validate-button label of the given console type. Two textures are
 * loaded from Resources under "ConnectionWizard/", picked by game version. The OK button reports
 * back to ConnectionManager, which marks the step as seen and starts discovery again.
 */
using System.Collections.Generic;
using LanmeRo.ConsoleConnection;
using LanmeRo.Localization;
using LanmeRo.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanmeRo
{
	public class PressAContent : MonoBehaviour
	{
		public RawImage mainScreen;
		public RawImage deviceScreen;
		public Text launchTheGameText;

		public Text titleMainScreen;
		public Button btnOk;

		/// <summary>
		/// gameVersion must be a key of screensTexturesList (2015, 2016 or 2017); the dictionary
		/// indexer throws KeyNotFoundException for any other value. consoleType must likewise have
		/// an entry in ConsoleServer.ValidateButton.
		/// </summary>
		public void Init(int gameVersion, ConsoleServer.ConsoleType consoleType)
		{
			titleMainScreen.GetComponent<Text>().text = LocalizationManager.Instance.GetLocalizedString(12983, new Dictionary<string, string> { { "VALIDATE", ConsoleServer.ValidateButton[consoleType] } });
			// Resources.Load returns null when no asset exists at the path, and the as cast also
			// yields null for a non-texture asset; either way the image gets no texture.
			var mainScreenTexture = UnityEngine.Resources.Load("ConnectionWizard/" + screensTexturesList[gameVersion]._mainScreenTexture) as Texture2D;
			mainScreen.GetComponent<RawImage>().texture = mainScreenTexture;

			launchTheGameText.GetComponent<Text>().text = LocalizationManager.Instance.GetLocalizedString(12964, new Dictionary<string, string> { { "VALIDATE", ConsoleServer.ValidateButton[consoleType] } });
			var deviceScreenTexture = UnityEngine.Resources.Load("ConnectionWizard/" + screensTexturesList[gameVersion]._deviceScreenTexture) as Texture2D;
			deviceScreen.GetComponent<RawImage>().texture = deviceScreenTexture;

			btnOk.GetComponent<Button>().onClick.AddListener(()=>
			{
				ConnectionManager.Instance.OnPressAValidated();
			});
		}

		/// <summary>
		/// Maps each supported game version to the resource names of its main-screen and
		/// device-screen images.
		/// </summary>
		private static Dictionary<int, PressAScreensItem> screensTexturesList = new Dictionary<int, PressAScreensItem>
		{
			{2017, new PressAScreensItem("CW_PressAMainScreenJD2017", "CW_PressADeviceScreenJD2017") },
			{2016, new PressAScreensItem("CW_PressAMainScreenJD2016", "CW_PressADeviceScreenJD2016") },
			{2015, new PressAScreensItem("CW_PressAMainScreenJD2015", "CW_PressADeviceScreenJD2015") }
		};

		public struct PressAScreensItem
		{
			public PressAScreensItem(string mainScreenTexture, string deviceScreenTexture)
			{
				this._mainScreenTexture = mainScreenTexture;
				this._deviceScreenTexture = deviceScreenTexture;
			}

			public string _mainScreenTexture { get; private set; }
			public string _deviceScreenTexture { get; private set; }
		}
	}
}
