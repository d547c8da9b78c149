/*
 * Reports the player's current activity to a connected console as a JSON message and relays
 * toolbar events through static delegates that other code assigns. Enabling or disabling this
 * component fires the enable or disable handler. Opening the photo screen records a statistics
 * session, sends the Photo activity and calls OnOpenPhoto. When the photo screen reports closing,
 * the Dancer activity is sent.
 */
using UnityEngine;
using LanmeRo.Network;
using LightJSON;

public class ActivityToolBarScreen : MonoBehaviour {

	/// <summary>
	/// The activity is sent as its number: Dancer is 0 and Photo is 1.
	/// </summary>
	public enum Activity
	{
		Activity_Dancer = 0,
		Activity_Photo,
		
		Activity_Max
	}
	
	public delegate void OpenPhotoHandler();
	public static OpenPhotoHandler OnOpenPhoto;
	
	public delegate void EnableToolBarHandler();
	public static EnableToolBarHandler OnEnableToolBarHandler;
	
	public delegate void DisableToolBarHandler();
	public static DisableToolBarHandler OnDisableToolBarHandler;
	
	
	// Use this for initialization
	void Awake() 
	{
		// Added in Awake and removed in OnDestroy, so ClosePhoto is called only while this object
		// exists.
		LanmeRo.Photo.PhotoScreen.OnClosePhotoScreen += ClosePhoto;
		
	}
	
	void OnDestroy()
	{
		LanmeRo.Photo.PhotoScreen.OnClosePhotoScreen -= ClosePhoto;
	}
	
	void OnEnable()
	{
		if(OnEnableToolBarHandler != null)
			OnEnableToolBarHandler();			
		else
			Debug.LogError("[ActivityToolBarScreen::OnEnable()] OnEnableToolBarHandler was null.");
		
	}
	
	void OnDisable()
	{
		if(OnDisableToolBarHandler != null)
			OnDisableToolBarHandler();
		else
			Debug.LogError("[ActivityToolBarScreen::OnDisable()] OnDisableToolBarHandler was null.");
		
	}
	
	public void OpenPhoto()
	{
		// With no handler set, no statistics or console message is sent either; only an error is
		// logged.
		if(OnOpenPhoto != null)
		{
			Statistics.LaunchPhotoboothSession("ToolbarButton");
			SendInfoToConsole((int)Activity.Activity_Photo);
			OnOpenPhoto();
		}
			
		else
			Debug.LogError("[ActivityToolBarScreen::OpenPhoto()] OnOpenPhoto was null."); 
	}
	
	public void ClosePhoto()
	{
		SendInfoToConsole((int)Activity.Activity_Dancer);
	}	
	
	void SendInfoToConsole(int _activityValue)
	{
		// While not connected, the activity is dropped, not queued.
		if(WSManagerScript.Instance.connectionState != WSManagerScript.ConnectionState.Connected)
			return;
		
		// The sent shape is
		// {"root":{"__class":"JD_PlayerActivity_PhoneCommandData","activity":n}}; closing the
		// photo screen sends activity 0.0.
		JSON playerActivityCommandData = new JSON (LightJSON.JSON.ValueType.OBJECT);

		playerActivityCommandData.SetField ("__class", "JD_PlayerActivity_PhoneCommandData");
		playerActivityCommandData.SetField ("activity", (double)_activityValue);

		JSON commandMessage = new JSON (LightJSON.JSON.ValueType.OBJECT);
		commandMessage.SetField ("root", playerActivityCommandData);

		WSManagerScript.Instance.Send (commandMessage);
	}
}
