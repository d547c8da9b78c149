/*
 * Carousel item listener that, on focus, sends the console a change-item command built from the
 * item's row and item index.
 */
using LanmeRo.Carousel;
using LanmeRo.Network;

namespace LanmeRo.ConsoleConnection
{
	public class ConsoleItemActivityListener : IActivityListener
	{
		private int _rowIndex;
		private int _itemIndex;

		public ConsoleItemActivityListener(int rowIndex, int itemIndex)
		{
			_rowIndex = rowIndex;
			_itemIndex = itemIndex;
		}

		public void OnFocus()
		{

		}
		public void TriggerOnFocusActivity()
		{
			WSManagerScript.Instance.Send(JSONParseHelper.GetChangeItemCommand(_rowIndex, _itemIndex));
		}
	}
}
