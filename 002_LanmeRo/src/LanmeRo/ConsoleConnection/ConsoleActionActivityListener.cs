/*
 * Carousel action listener that holds a console command. Gaining focus sends the change-action
 * command derived from it, and validation sends the command itself through WSManagerScript.
 */
using LanmeRo.Carousel;
using LanmeRo.Network;
using LightJSON;

namespace LanmeRo.ConsoleConnection
{
	public class ConsoleActionActivityListener : IActionActivityListener
	{
		private JSON _command;

		public ConsoleActionActivityListener(JSON command)
		{
			_command = command;
		}

		public void OnFocus()
		{

		}
		public void TriggerOnFocusActivity()
		{
			WSManagerScript.Instance.Send(JSONParseHelper.GetChangeActionCommand(_command));
		}

		public void OnValidationTriggered()
		{
			WSManagerScript.Instance.Send(_command);
		}
	}
}
