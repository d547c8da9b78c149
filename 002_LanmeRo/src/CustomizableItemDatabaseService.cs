/*
 * Downloads the customizable item list. The session is refreshed for credentials, then the
 * "/items" request is built, authorized and sent, and the promise resolves with the response body
 * or rejects on any failure.
 */
using LightJSON;
using uPromise;

public class CustomizableItemDatabaseService
{
	private readonly IHttpEngine _httpEngine;
	private readonly ServiceLocator _serviceLocator;

	public CustomizableItemDatabaseService (IHttpEngine httpEngine, ServiceLocator serviceLocator)
	{
		_httpEngine = httpEngine;
		_serviceLocator = serviceLocator;
	}

	public Promise<JSON> QueryCustomizableItemDatabase()
	{
		var dfd = new Deferred<JSON>();

		OnlineEngine.Session.Refresh().Then((credentials) => {
			_serviceLocator.BuildJmcsRequest("customizable-itemdb", 1, "/items").Then((request) => {
				// Method stays at the HttpRequest default, unlike the carousel call, which sets
				// POST.
				request.Headers["Authorization"] = credentials.AuthorizationHeader;

				return _httpEngine.Execute(request);
			}).Then((response) => {
				dfd.Resolve(response.Body);
			}).Fail(() => {
				dfd.Reject();
			});
		}).Fail(() => {
			dfd.Reject();
		});

		return dfd.Promise;
	}
}
