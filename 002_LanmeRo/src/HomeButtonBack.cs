/*
 * Raises the static OnHomeBack event from a UI action, if any handler is subscribed.
 */
using UnityEngine;

public class HomeButtonBack : MonoBehaviour
{
	public void CloseHome()
	{
		if (OnHomeBack != null)
			OnHomeBack();
	}

	public delegate void CloseHomeHandler();
	public static CloseHomeHandler OnHomeBack;
}
