/*
 * Reads and writes the player's dancer profile through the profile service, version 2.
 * RequestProfile refreshes the session and asks for the player's own profile id plus every id in
 * OtherProfileIds. It then picks one entry from the returned array and wraps it with the
 * credentials in a PlayerProfile. UploadProfile refreshes the session and POSTs the given JSON.
 * Either call rejects if the refresh, the request build or the HTTP call fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightJSON;
using uPromise;

public class DancerProfileService
{
    public class PlayerProfile
    {
		/// <summary>
		/// Credentials are kept with the data, so callers get the profile id and auth header from
		/// the same refresh that fetched it.
		/// </summary>
		public SessionService.PlayerCredentials Credentials;
		public JSON Data;
    }

	private readonly IHttpEngine _httpEngine;
	private readonly ServiceLocator _serviceLocator;

	public DancerProfileService (IHttpEngine httpEngine, ServiceLocator serviceLocator)
	{
		_httpEngine = httpEngine;
		_serviceLocator = serviceLocator;
	}

	public Promise<PlayerProfile> RequestProfile()
	{
		var dfd = new Deferred<PlayerProfile>();

		OnlineEngine.Session.Refresh().Then((credentials) => {
			// A new list copies the ids, so adding the player's own id does not change
			// credentials.OtherProfileIds. With other ids "x","y" and own id "A", the query is
			// "profileIds=x,y,A".
			var profileIds = new List<string>(credentials.OtherProfileIds);
			profileIds.Add(credentials.ProfileId);

			_serviceLocator.BuildJmcsRequest("profile", 2, "/profiles?profileIds=" + String.Join(",", profileIds.ToArray())).Then((request) => {
				request.Headers["Authorization"] = credentials.AuthorizationHeader;

				return _httpEngine.Execute(request);
			}).Then((response) => {
				var profiles = response.Body.AsArray();

				// Selection falls back in three steps: own id and existing, then any existing
				// entry, then own id even if not existing. A missing "isExisting" counts as true.
				// For own id "A" and entries {B, existing} and {A, not existing}, step one finds
				// nothing and step two picks B.
				var profile = profiles.FirstOrDefault(p => (
					p.GetFieldAsString("profileId", String.Empty) == credentials.ProfileId &&
					p.GetFieldAsBool("isExisting", true) == true
				));
				if (profile == null)
				{
					profile = profiles.FirstOrDefault(p => (
						p.GetFieldAsBool("isExisting", true) == true
					));
				}
				if (profile == null)
				{
					profile = profiles.FirstOrDefault(p => (
						p.GetFieldAsString("profileId", String.Empty) == credentials.ProfileId							
					));
				}
				// Only an empty array, or one where no entry passes any of the three steps, gets
				// here. The caller then sees a rejection rather than a null profile.
				if (profile == null)
				{
					dfd.Reject();
					return;
				}

				// We always need to set the profileId, even if the profile has not been configured.
				profile.SetField("profileId", credentials.ProfileId);

				// Whichever entry was chosen now carries the player's own profileId, because the
				// SetField above overwrites it. In the example, B's data is returned labelled "A".
				var playerProfile = new PlayerProfile();
				playerProfile.Credentials = credentials;
				playerProfile.Data = profile;

				dfd.Resolve(playerProfile);
			}).Fail(() => {
				dfd.Reject();
			});
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}

	/// <summary>
	/// profileData becomes the POST body; the engine serializes it to JSON. The response body is
	/// ignored and success only resolves the promise.
	/// </summary>
	public Promise UploadProfile(JSON profileData)
	{
		var dfd = new Deferred();

		OnlineEngine.Session.Refresh().Then((credentials) => {
			_serviceLocator.BuildJmcsRequest("profile", 2, "/profiles").Then((request) => {
				request.Method = HttpMethod.Post;
				request.Headers["Authorization"] = credentials.AuthorizationHeader;
				request.PostData = profileData;

				return _httpEngine.Execute(request);
			}).Then((response) => {
				dfd.Resolve();
			}).Fail(() => {
				dfd.Reject();
			});
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}
}
