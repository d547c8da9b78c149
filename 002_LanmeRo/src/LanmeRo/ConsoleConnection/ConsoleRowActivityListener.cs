/*
 * Carousel row listener that, on focus, sends the console a change-row command for its row index.
 */
using LanmeRo.Carousel;
using LanmeRo.Network;
using UnityEngine;

namespace LanmeRo.ConsoleConnection
{
	public class ConsoleRowActivityListener : IActivityListener
	{
		private int _rowIndex;

		public ConsoleRowActivityListener(int rowIndex)
		{
			_rowIndex = rowIndex;
		}

		public void OnFocus()
		{

		}
		public void TriggerOnFocusActivity()
		{
			WSManagerScript.Instance.Send(JSONParseHelper.GetChangeRowCommand(_rowIndex));
		}
	}
}
