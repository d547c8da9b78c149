/*
 * Fetches one carousel page as JSON. The session is refreshed for credentials, then a POST with
 * those credentials is built and sent, and the returned promise resolves with the parsed body or
 * rejects if any step fails.
 */
using LightJSON;
using uPromise;

public class CarouselService
{
	private readonly IHttpEngine _httpEngine;
	private readonly ServiceLocator _serviceLocator;

	public CarouselService (IHttpEngine httpEngine, ServiceLocator serviceLocator)
	{
		_httpEngine = httpEngine;
		_serviceLocator = serviceLocator;
	}

	public Promise<JSON> QueryCarousel(string url)
	{
		var dfd = new Deferred<JSON>();

		OnlineEngine.Session.Refresh().Then((credentials) => {
			// The url is appended after "/pages", so it should start with a slash: "/home" becomes
			// the route "/pages/home" under service "carousel", version 2.
			_serviceLocator.BuildJmcsRequest("carousel", 2, "/pages" + url).Then((request) => {
				request.Method = HttpMethod.Post;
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
