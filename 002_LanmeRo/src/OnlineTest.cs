/*
 * Logs in and, only after that succeeds, downloads the song database and logs it; it needs
 * OnlineEngine's services to exist already.
 */
using LightJSON;
using UnityEngine;
using uPromise;

public class OnlineTest : MonoBehaviour {
	public void DoStuff()
	{
		OnlineEngine.Session.Login()
			.Then(() => {
				Debug.Log("Login successful!");

				OnlineEngine.SongDatabase.QuerySongDatabase()
					.Then((db) => {
						Debug.Log("songbd: " + JSON.Stringify(db));
					}).Fail(() => {
						Debug.Log("Failed to download SongDB");
					});
			})
			.Fail(() => {
				Debug.Log("Login failed!");
			});
	}
}
