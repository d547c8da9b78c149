/*
 * Raises the static OnStartBack event from a UI action, if any handler is subscribed.
 */
using UnityEngine;

public class StartButtonBack : MonoBehaviour
{
	public void CloseStart()
	{
		if (OnStartBack != null)
			OnStartBack();
	}

	public delegate void CloseStartHandler();
	public static CloseStartHandler OnStartBack;
}
