using UnityEngine;

namespace LanmeRo
{
namespace MediaPlayer
{
	/// <summary>
	/// Shows one of its children at a time; the items are the children in order.
	/// </summary>
	public class UISwap : MonoBehaviour
	{
		private int _shownItem;
		private bool _shown = true;

		public void ShowItem(int index)
		{
			_shownItem = index;
			Refresh();
		}

		/// <summary>
		/// Hiding hides every item; showing again brings back the item last chosen.
		/// </summary>
		public void Show(bool show)
		{
			_shown = show;
			Refresh();
		}

		private void Refresh()
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(_shown && i == _shownItem);
			}
		}
	}
}
}
