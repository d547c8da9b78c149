/*
 * Drives an error popup: title reads and writes the message Text, and setConfirmationHandler shows
 * yes and no buttons that call the handler with true or false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace LanmeRo
{
	public class ErrorPopupController : MonoBehaviour
	{
		public GameObject yesButton;
		public GameObject noButton;
		public Text errorText;

		public string title
		{
			get
			{
				return errorText.text;
			}
			set
			{
				errorText.text = value;
			}
		}

		public void setConfirmationHandler(UnityAction<bool> confirmationHandler)
		{
			yesButton.SetActive(true);
			noButton.SetActive(true);

			yesButton.GetComponent<Button>().onClick.AddListener(delegate()
			{
					confirmationHandler(true);
			});
			noButton.GetComponent<Button>().onClick.AddListener(delegate()
			{
					confirmationHandler(false);
			});
		}
	}
}
