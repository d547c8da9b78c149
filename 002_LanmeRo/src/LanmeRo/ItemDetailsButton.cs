/*
 * Flips the details button between its open (index 0) and close (index 1) views through UISwap's
 * ShowItem.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using LanmeRo.MediaPlayer;

namespace LanmeRo
{

namespace JDTV
{
	public class ItemDetailsButton : UISwap
	{
		private enum SwapIndex
		{
			Open = 0,
			Close
		}

		public void ShowOpen()
		{
			ShowItem((int)SwapIndex.Open);
		}

		public void ShowClose()
		{
			ShowItem((int)SwapIndex.Close);
		}
	}
}

}
