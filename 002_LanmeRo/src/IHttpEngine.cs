using uPromise;

/// <summary>
/// Sends one HttpRequest; the promise resolves with the response or is rejected when the request
/// fails.
/// </summary>
public interface IHttpEngine
{
	Promise<HttpResponse> Execute (HttpRequest request);
}
