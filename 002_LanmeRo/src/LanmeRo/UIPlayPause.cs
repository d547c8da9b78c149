/*
 * Switches the UISwap to the play item, index 0, or the pause item, index 1.
 */
using UnityEngine;

namespace LanmeRo
{
namespace MediaPlayer
{
	public class UIPlayPause : UISwap
	{
		private enum SwapIndex {
			Play,
			Pause
		}

		public void ShowPlay()
		{
			ShowItem((int)SwapIndex.Play);
		}

		public void ShowPause()
		{
			ShowItem((int)SwapIndex.Pause); 
		}
	}

}
}
