/*
 * Builds authorized-ready HttpRequests for two endpoint families, finding their base URLs lazily.
 * A redirection call on ServicesUrl gives the environment, whose prefix is inserted into
 * ServicesUrl to make the first base. A query of that base's space entities then gives the entry
 * named by onlineServer, whose URL is the second base. Each base is cached after its first
 * success. After a failure it stays null, so the next build tries again.
 */
using System;
using LightJSON;
using uPromise;
using LanmeRo.Localization;

public class ServiceLocator
{
	/// <summary>
	/// The public services' address; the environment prefix goes before its host. The start and
	/// tests point it at the stand-in (online-config.json's "servicesUrl", read by OnlineEngine).
	/// </summary>
	public static string ServicesUrl = "https://public-services.example/";

	private IHttpEngine _httpEngine;

	private string _appId;
	private string _spaceId;
	private string _buildId;

	private string _onlineServer;

	/// <summary>
	/// Null means not yet resolved; the jmcs lookup also reads the ubiservices base, so it is
	/// always filled second.
	/// </summary>
	private string _ubiservicesBaseUrl;
	private string _jmcsBaseUrl;

	public ServiceLocator(IHttpEngine httpEngine, string appId, string spaceId, string buildId, string onlineServer)
	{
		_httpEngine = httpEngine;

		_appId = appId;
		_spaceId = spaceId;
		_buildId = buildId;
		_onlineServer = onlineServer;

		UnityEngine.Debug.Log("ServiceLocator config:");
		UnityEngine.Debug.Log("  AppId:        " + _appId);
		UnityEngine.Debug.Log("  SpaceId:      " + _spaceId);
		UnityEngine.Debug.Log("  BuildId:      " + _buildId);
		UnityEngine.Debug.Log("  OnlineServer: " + _onlineServer);
	}

	public Promise<HttpRequest> BuildUbiservicesRequest(int version, string route)
	{
		var dfd = new Deferred<HttpRequest>();

		RefreshServerInfo().Then(() => {
			// Route follows the version directly, so it starts with a slash: version 2 and
			// "/profiles" give base + "v2/profiles".
			string url = _ubiservicesBaseUrl + "v" + version + route;

			var request = new HttpRequest(url);
			request.Headers["Vallara-AppId"] = _appId;

			dfd.Resolve(request);
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}

	public Promise<HttpRequest> BuildJmcsRequest(string service, int version, string route)
	{
		var dfd = new Deferred<HttpRequest>();

		RefreshServerInfo().Then(() => {
			var systemLanguage = LocalizationManager.Instance.GetSystemLanguage();
			var systemCountry = LocalizationManager.Instance.GetSystemCountry();

			// Service "profile", version 2 and route "/profiles" give base +
			// "profile/v2/profiles".
			string url = _jmcsBaseUrl + service + "/v" + version + route;

			var request = new HttpRequest(url);
			request.Headers["Vallara-AppId"] = _appId;
			// Language "en" and country "US" give "en-US,en".
			request.Headers["Accept-Language"] = systemLanguage + "-" + systemCountry + "," + systemLanguage;
			request.Headers["X-SkuId"] = "jdcompanion-android";

			dfd.Resolve(request);
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}

	private Promise RefreshServerInfo()
	{
		// Runs strictly in order, because RefreshJmcsInfo builds its URL from _ubiservicesBaseUrl.
		return Promise.AllSequentially(
			() => RefreshUbiservicesInfo(),
			() => RefreshJmcsInfo()
		);
	}

	private Promise RefreshUbiservicesInfo()
	{
		// When the base is cached, an already-resolved promise lets callers chain the same way as
		// after a network call.
		if (_ubiservicesBaseUrl != null)
		{
			return PromiseFactory.StartNewDeferred((done) => {
				done.Resolve();
			});
		}

		var dfd = new Deferred();

		HttpRequest request = new HttpRequest(ServicesUrl + "v2/applications/" + _appId + "/redirection/" + _buildId);
		// With the BestHTTP engine an error status still resolves, so the body is checked and a
		// missing "env" falls back to Prod.
		request.FailFromStatusCode = false;

		_httpEngine.Execute(request).Then((response) => {
			string env = "Prod";
			if (response.Body.HasField("env"))
			{
				env = response.Body.GetFieldAsString("env", String.Empty);
			}

			string envPrefix = String.Empty;
			// An unrecognized env leaves the prefix empty, the same as Prod.
			switch (env) {
				case "Dev":
					envPrefix = "dev-";
					break;
				case "Uat":
					envPrefix = "uat-";
					break;
				case "Cert2":
					envPrefix = "cert2-";
					break;
				case "Prod":
					envPrefix = String.Empty;
					break;
			}

			_ubiservicesBaseUrl = ServicesUrl.Replace("://", "://" + envPrefix);

			UnityEngine.Debug.Log("US base URL: " + _ubiservicesBaseUrl);

			dfd.Resolve();
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}

	private Promise RefreshJmcsInfo()
	{
		if (_jmcsBaseUrl != null)
		{
			return PromiseFactory.StartNewDeferred((done) => {
				done.Resolve();
			});
		}

		var dfd = new Deferred();

		HttpRequest request = new HttpRequest(_ubiservicesBaseUrl + "v2/spaces/" + _spaceId + "/entities");
		request.Headers["Vallara-AppId"] = _appId;

		_httpEngine.Execute(request).Then((response) => {
			// The first entity whose name equals _onlineServer wins. When none matches, the
			// promise rejects and the base stays null.
			var entity = response.Body.GetFieldAsArray("entities").Find((candidate) => {
				return candidate.GetFieldAsString("name", String.Empty) == _onlineServer;
			});

			if (entity == null) {
				UnityEngine.Debug.LogError("No suitable entity found for space " + _spaceId + " and server name " + _onlineServer);
				dfd.Reject();
				return;
			}

			// A slash is appended so service names can be joined straight on.
			_jmcsBaseUrl = entity.GetFieldAsObject("obj").GetFieldAsString("url", String.Empty) + "/";

			UnityEngine.Debug.Log("JMCS base URL: " + _jmcsBaseUrl);

			dfd.Resolve();
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}
}
