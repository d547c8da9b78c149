/*
 * Sends an HttpRequest through BestHTTP and turns the completed request into an HttpResponse. The
 * JSON body is serialized to UTF-8 bytes, and the headers and method are copied onto a BestHTTP
 * request before it is sent. The completion callback then settles the returned promise once. It
 * rejects for transport failures, and for error statuses when the request asks for that. Otherwise
 * it resolves with status, headers and the parsed body.
 */
using System;
using System.Text;
using BestHTTP;
using LightJSON;
using UnityEngine;
using uPromise;
using HTTPRequest = BestHTTP.HTTPRequest;
using HTTPResponse = BestHTTP.HTTPResponse;
using HTTPMethods = BestHTTP.HTTPMethods;

public class HttpEngine_BestHTTP : IHttpEngine
{
	public Promise<HttpResponse> Execute (HttpRequest request)
	{
		var dfd = new Deferred<HttpResponse> ();

		byte[] postData = (request.PostData != null) ? Encoding.UTF8.GetBytes (JSON.Stringify (request.PostData)) : null;

		var bestRequest = new HTTPRequest (new Uri (request.Url), convertHttpMethod (request.Method), (finishedRequest, bestResponse) => {
			// Only the Finished state carries a server response; any other final state is logged
			// with its state name and rejects.
			if (finishedRequest.State == BestHTTP.HTTPRequestStates.Finished) {
				// With FailFromStatusCode false, an error status still resolves, so the caller can
				// read StatusCode and Body itself.
				if (bestResponse.IsSuccess == false && request.FailFromStatusCode) {
					Debug.LogError ("[HTTP] " + request.Method.ToString().ToUpper() + " " + request.Url + " (" + bestResponse.StatusCode + "): " + bestResponse.DataAsText);
					dfd.Reject ();
					return;
				}

				var response = new HttpResponse ();
				response.StatusCode = bestResponse.StatusCode;

				foreach (var header in bestResponse.Headers) {
					// Only the first value of each response header is kept.
					response.Headers.Add (header.Key, header.Value [0]);
				}

				// A null text leaves Body null instead of failing the parse.
				response.Body = (bestResponse.DataAsText != null) ? JSON.Parse (bestResponse.DataAsText) : null;

				dfd.Resolve (response);
			} else {
				Debug.LogError ("[HTTP] " + request.Method.ToString().ToUpper() + " " + request.Url + " (" + finishedRequest.State.ToString() + ")");
				dfd.Reject ();
			}
		});

		foreach (var header in request.Headers) {
			bestRequest.AddHeader (header.Key, header.Value);
		}

		if (postData != null) {
			bestRequest.RawData = postData;
			// The Content-Type header is added only when there is a body.
			bestRequest.AddHeader ("Content-Type", "application/json");
		}

		bestRequest.Send ();

		return dfd.Promise;
	}

	private HTTPMethods convertHttpMethod(HttpMethod method)
	{
		switch (method) {
		case HttpMethod.Get:
			return HTTPMethods.Get;
		case HttpMethod.Post:
			return HTTPMethods.Post;
		case HttpMethod.Put:
			return HTTPMethods.Put;
		case HttpMethod.Delete:
			return HTTPMethods.Delete;
		default:
			// Any method without a case here is sent as GET.
			return HTTPMethods.Get;
		}
	}
}
