using System.Collections.Generic;
using LightJSON;

public class HttpResponse
{
	public int StatusCode;
	public Dictionary<string, string> Headers = new Dictionary<string, string>();
	/// <summary>
	/// The response body parsed as JSON.
	/// </summary>
	public JSON Body;
}
