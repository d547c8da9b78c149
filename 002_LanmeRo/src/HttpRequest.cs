/*
 * Holds one outgoing call: its target, method, optional JSON body, headers, and whether
 * HttpEngine_BestHTTP rejects on an error status (true by default).
 */
using System.Collections.Generic;
using LightJSON;

public class HttpRequest
{
	public string Url;
	public HttpMethod Method;
	public JSON PostData;
	public Dictionary<string, string> Headers = new Dictionary<string, string>();
	public bool FailFromStatusCode = true;

	public HttpRequest (string url)
	{
		Url = url;
	}
}
