/*
 * Singleton that spawns the full-screen panel and tracks the Player that last started loading.
 * Awake instantiates FullScreenPrefab under FullScreenContainer unless a FullScreenController
 * already exists. SetActivePlayer resets the previous player when another starts, and
 * OnPlayerDestroyed drops the reference so a destroyed player is not reset.
 */
using UnityEngine;

namespace LanmeRo
{
namespace MediaPlayer
{
public class MediaPlayerManager : MonoBehaviour 
{
	// External API
	public static MediaPlayerManager Instance;
	public GameObject FullScreenPrefab;
	public GameObject FullScreenContainer;

	// Internal references
	private Player _activePlayer;

	void Awake()
	{
		if(Instance != null)
			Debug.LogError("MediaPlayerManager should be instantiate once.");
		
		Instance = this;
		SpawnFullScreenGameObject();
	}

	private void SpawnFullScreenGameObject()
	{
		// Instantiate FullScreen screen gameobject only once
		if(FullScreenController.Instance == null)
		{
			GameObject fullScreenGameObject = Instantiate(FullScreenPrefab);
			fullScreenGameObject.transform.SetParent(FullScreenContainer.transform, false);
		}
	}

	public void SetActivePlayer(Player player)
	{
		// Stop previous active player
		if(_activePlayer != null && _activePlayer != player)
			_activePlayer.Reset();

		_activePlayer = player;
	}

	public void OnPlayerDestroyed(Player player)
	{
		if(_activePlayer == player)
			_activePlayer = null;
	}
}

}
}
