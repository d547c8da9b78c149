/*
 * Switches the UISwap between its full-screen item, index 0, and its exit item, index 1.
 */
using UnityEngine;

namespace LanmeRo
{
namespace MediaPlayer
{
	public class UIFullScreenButton : UISwap
	{
		private enum SwapIndex {
			FullScreen,
			ExitFullScreen
		}

		public void ShowFullScreen()
		{
			ShowItem((int)SwapIndex.FullScreen);
		}

		public void ShowExitFullScreen()
		{
			ShowItem((int)SwapIndex.ExitFullScreen);
		}
	}

}
}
