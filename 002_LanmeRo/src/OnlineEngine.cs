/*
 * Sets up online access as a MonoBehaviour around the playground start. Before the start it reads
 * optional overrides from online-config.json, then creates the shared BestHTTP engine and
 * ServiceLocator and hands the build id to the initializer. After the start it builds every
 * service on that one engine and locator and publishes them in static fields.
 */
using System;
using System.IO;
using UnityEngine;
using uPromise;
using LightJSON;

public class OnlineEngine : MonoBehaviour {
	private const string APPLICATION_ID = "YOUR_APPLICATION_ID";
	private const string SPACE_ID = "YOUR_SPACE_ID";

	/// <summary>
	/// These static services stay null until OnPostPlaygroundStart has run; callers such as
	/// OnlineTest rely on that having happened.
	/// </summary>
	public static CarouselService Carousel;
	public static CustomizableItemDatabaseService CustomizableItemDatabase;
	public static DancerProfileService DancerProfile;
	public static SessionService Session;
	public static SongDatabaseService SongDatabase;
	public static TrackingService Tracking;
	public static UgcService Ugc;

	private IHttpEngine _httpEngine;
	private ServiceLocator _serviceLocator;

	private void Awake()
	{
		// Subscribed in Awake, so handlers hook up before the initializer starts, and removed
		// in OnDestroy.
		PlaygroundInitializer.OnPrePlaygroundStart += OnPrePlaygroundStart;
		PlaygroundInitializer.OnPostPlaygroundStart += OnPostPlaygroundStart;
	}

	private void OnDestroy()
	{
		PlaygroundInitializer.OnPrePlaygroundStart -= OnPrePlaygroundStart;
		PlaygroundInitializer.OnPostPlaygroundStart -= OnPostPlaygroundStart;
	}

	/// <summary>
	/// This must run before OnPostPlaygroundStart, because the services there are built from the
	/// engine and locator created here.
	/// </summary>
	private void OnPrePlaygroundStart(PlaygroundInitializer playgroundinitializer)
	{
		// Load the build ID (defaults to application version).
		string buildId = Application.version;

		// Load the online server name (defaults to "default").
		string onlineServer = "default";

		// Overrides are applied field by field as they are read, so an exception part way keeps
		// the ones already set and the defaults for the rest. The error is only logged.
		try {
			// An optional "online-config.json" in persistent data can override buildId,
			// onlineServer and the services' and push registration's addresses.
			string onlineConfigFile = Path.Combine(Application.persistentDataPath, "online-config.json");

			if (File.Exists(onlineConfigFile)) {
				string onlineConfigJson = File.ReadAllText(onlineConfigFile);
				var onlineConfig = JSON.Parse(onlineConfigJson);

				if (onlineConfig.HasField("buildId"))
				{
					buildId = onlineConfig.GetFieldAsString("buildId", String.Empty);	
				}

				if (onlineConfig.HasField("onlineServer"))
				{
					onlineServer = onlineConfig.GetFieldAsString("onlineServer", String.Empty);
				}

				if (onlineConfig.HasField("servicesUrl"))
				{
					// ServicesUrl is static and read when server info is first fetched, so setting
					// it here affects the locator created below.
					ServiceLocator.ServicesUrl = onlineConfig.GetFieldAsString("servicesUrl", String.Empty);
				}

				if (onlineConfig.HasField("registrationUrl"))
				{
					NotificationManager.RegistrationUrl = onlineConfig.GetFieldAsString("registrationUrl", String.Empty);
				}
			}
		} catch (System.Exception exception) {
			Debug.LogError("Failed to load online config: " + exception.Message);
		}

		// Create HTTP engine
		_httpEngine = new HttpEngine_BestHTTP();

		// Create service locator.
		_serviceLocator = new ServiceLocator(_httpEngine, APPLICATION_ID, SPACE_ID, buildId, onlineServer);

		// The initializer receives the final build id, default or overridden.
		playgroundinitializer.buildId = buildId;
	}

	/// <summary>
	/// Every service shares one engine and one locator, so the base URLs the locator finds are
	/// fetched once and reused by all of them.
	/// </summary>
	private void OnPostPlaygroundStart(PlaygroundInitializer playgroundinitializer)
	{
		Carousel = new CarouselService(_httpEngine,_serviceLocator);
		CustomizableItemDatabase = new CustomizableItemDatabaseService(_httpEngine, _serviceLocator);
		DancerProfile = new DancerProfileService(_httpEngine,_serviceLocator);
		// Session and Tracking also get the initializer; the other services need only the engine
		// and locator.
		Session = new SessionService(_httpEngine,_serviceLocator, playgroundinitializer);
		SongDatabase = new SongDatabaseService(_httpEngine,_serviceLocator);
		Tracking = new TrackingService(playgroundinitializer);
		Ugc = new UgcService(_httpEngine, _serviceLocator);
	}
}
