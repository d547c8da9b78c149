/// <summary>
/// Names the four HTTP request methods a request can use.
/// </summary>
public enum HttpMethod
{
	Get,
	Post,
	Put,
	Delete
}
