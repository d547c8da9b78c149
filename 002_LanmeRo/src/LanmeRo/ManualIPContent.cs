using System.Net;
using LanmeRo.ConsoleConnection;
using LanmeRo.Models;
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
	/// <summary>
	/// Wizard screen where the player types the console's IP address and picks its platform and
	/// game in the dropdowns, which start on the ones the wizard already knows.
	/// </summary>
	public class ManualIPContent : MonoBehaviour
	{
		public Dropdown platformDropdown;
		public Dropdown gameDropdown;
		public InputField ipInputField;
		public Button btnOk;

		/// <summary>
		/// A null type or a version of 0 (unknown) leaves the first entry chosen.
		/// </summary>
		public void Init(ConsoleServer.ConsoleType? consoleType, int version)
		{
			platformDropdown.ClearOptions();
			platformDropdown.AddOptions(UIBuilderScript.platformList.ConvertAll(p => p._dropdownName));
			platformDropdown.value = System.Math.Max(0, UIBuilderScript.platformList.FindIndex(p => p._type == consoleType));

			gameDropdown.ClearOptions();
			gameDropdown.AddOptions(UIBuilderScript.gameList.ConvertAll(g => g._dropdownName));
			gameDropdown.value = System.Math.Max(0, UIBuilderScript.gameList.FindIndex(g => g._gameVersion == version));

			btnOk.onClick.AddListener(Connect);
		}

		/// <summary>
		/// Text that is not a dotted IPv4 address is handed on as null, which ConnectManually
		/// ignores.
		/// </summary>
		private void Connect()
		{
			string text = ipInputField.text.Trim();
			IPAddress address;
			string ip = (text.Split('.').Length == 4 && IPAddress.TryParse(text, out address)) ? text : null;

			ConnectionManager.Instance.ConnectManually(UIBuilderScript.platformList[platformDropdown.value]._type,
				UIBuilderScript.gameList[gameDropdown.value]._gameVersion, ip);
		}
	}
}
