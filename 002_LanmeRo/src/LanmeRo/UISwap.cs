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
		public void ShowItem(int index)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(i == index);
			}
		}

		/// <summary>
		/// Hides or shows the swap itself, so the item last chosen comes back with it, also when a
		/// fade shows the swap's object again.
		/// </summary>
		public void Show(bool show)
		{
			gameObject.SetActive(show);
		}
	}
}
}
