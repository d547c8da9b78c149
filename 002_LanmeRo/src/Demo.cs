/*
 * Runs a one-time SDK round trip from a Unity scene. Start initializes the SDK and clears m_once.
 * The first later frame with space held or a touch present initializes again, configures the SDK
 * with fixed identifiers, logs in through a Facade session, then logs straight out, logging each
 * outcome.
 */
using UnityEngine;
using UbiServices;

public class Demo : MonoBehaviour {
	public Light myLight;
	/// <summary>
	/// Starts true, so the sequence in Update waits until Start has cleared it; Update sets it
	/// back, so the sequence fires at most once.
	/// </summary>
	public bool m_once = true;
		// Use this for initialization
	  void Start () {
			Debug.LogFormat ("Starting!!!");
			// initialize the SDK before using config and products
			ubiservices.initializeSdk();
			Debug.LogFormat("Starting Done (Initializing SDK OK)!!!");
			m_once = false;
		}
	
		// Update is called once per frame
	  void Update () {
			// Runs every frame regardless of m_once, so the light is on only while space is held.
			myLight.enabled = Input.GetKey ("space");

			// only once
			if (m_once == false) {
				if (Input.GetKey ("space") || Input.touches.Length > 0) 
				{ 
					Debug.LogFormat ("Starting...");
					// Set before the work, so holding the key on later frames does not repeat it.
					m_once = true;
					ubiservices.initializeSdk ();
					// temp hardcoding
					using (String appBuildId = new String ("US_SDK_EMPTY_APPBUILDID"))
						using (String applicationId = new String ("YOUR_APPLICATION_ID"))
							using (ApplicationId appId = new ApplicationId (applicationId))
								using (GameConfig config = new GameConfig (appId, appBuildId)) {
									// A failed configuration is only logged; the login below still
									// runs.
									if (ubiservices.configureSDK (config) == ConfigureResult.SUCCESS) {
										Debug.LogFormat ("Configuration DONE!!!");
									} else {
										Debug.LogFormat ("Configuration FAIL!!!");
									}

									using (Facade facade = new Facade ()) {
										// create session/login
										using (String userId = new String ("test.user@demo.example")) // unity test user
											using (String password = new String ("YOUR_PASSWORD")) // unity test user
												using (PlayerCredentials cred = new PlayerCredentials (userId, password)) {
													using (sdk_AsyncResult_Empty loginResult = facade.createSession (cred)) {
														// make sure it's complete
														if (loginResult.wait ())
															Debug.LogFormat ("Login Processing DONE!!!");
														if (loginResult.hasSucceeded ()) {
															Debug.LogFormat ("Login Result GOOD!!!");
														}
													}

													// delete (logout)
													using (sdk_AsyncResult_Empty logoutResult = facade.deleteSession ()) {
														// make sure it's complete
														if (logoutResult.wait ())
															Debug.LogFormat ("Logout Processing DONE!!!");
														if (logoutResult.hasSucceeded ()) {
															Debug.LogFormat ("Logout Result GOOD!!!");
														}
													}
												}
									}
								}

					Debug.LogFormat ("END!!!");
				}
			}
	}
}
