/*
 * Sends an HttpRequest with HttpWebRequest and reports the result through a promise. Headers,
 * method and an optional JSON body are set, and the body is written synchronously. The response is
 * then awaited without a callback: a coroutine on GlobalMonoBehaviour polls the async result every
 * frame. Server error statuses still resolve with their status, headers and body, while other
 * failures reject.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LightJSON;
using UnityEngine;
using uPromise;
using Exception = System.Exception;

public class HttpEngine_WebRequest : IHttpEngine
{
	public Promise<HttpResponse> Execute (HttpRequest request)
	{
		var dfd = new Deferred<HttpResponse> ();

		byte[] postData = (request.PostData != null) ? Encoding.UTF8.GetBytes (JSON.Stringify (request.PostData)) : null;

		Debug.Log("[HTTP] Starting " + request.Url);

		var httpWebRequest = (HttpWebRequest)WebRequest.Create(request.Url);

		foreach(var header in request.Headers)
		{
			// Authorization values are masked as "***" in the log; all other header values are
			// logged in full.
			Debug.Log("[HTTP] " + header.Key + ": " + (header.Key == "Authorization" ? "***" : header.Value));
			// The header is added in its single-string form "Key: Value".
			httpWebRequest.Headers.Add(header.Key + ": " + header.Value);
		}

		httpWebRequest.Method = request.Method.ToString().ToUpper();

		if (request.PostData != null) {
			// Length and type are set before GetRequestStream, which blocks until the body can be
			// written.
			httpWebRequest.ContentLength = postData.Length;
			httpWebRequest.ContentType = "application/json";
			Stream writer = httpWebRequest.GetRequestStream();
			writer.Write(postData, 0, postData.Length);
			writer.Close ();
		}

		httpWebRequest.KeepAlive = false;

		// No callback is given, so completion is seen only by the IsCompleted polling below.
		IAsyncResult asyncResult = httpWebRequest.BeginGetResponse(null,null);

		Singleton<GlobalMonoBehaviour>.Instance.StartCoroutine(WaitForRequest(dfd, httpWebRequest, asyncResult));

		return dfd.Promise;
	}

	private IEnumerator WaitForRequest(Deferred<HttpResponse> deferred, HttpWebRequest httpWebRequest, IAsyncResult asyncResult)
	{
		while (!asyncResult.IsCompleted)
		{
			yield return null;
		}

		var response = new HttpResponse();

		HttpWebResponse httpWebResponse = null;

		try
		{
			httpWebResponse = (HttpWebResponse)httpWebRequest.EndGetResponse(asyncResult);
		}
		catch (WebException we)
		{
			// A ProtocolError carries the server's reply, for example a 404, which is then read
			// like a success. Any other WebException rejects and ends the coroutine.
			if (we.Status == WebExceptionStatus.ProtocolError)
			{
				httpWebResponse = (HttpWebResponse)we.Response;
			}
			else
			{
				deferred.Reject();
				yield break;
			}
		}

		response.StatusCode = (int)httpWebResponse.StatusCode;

		foreach(string header in httpWebResponse.Headers.Keys)
		{
			// WebHeaderCollection.Get joins repeated header values into one comma-separated
			// string.
			response.Headers[header] = httpWebResponse.Headers.Get(header);
		}

		var responseReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);
		response.Body = JSON.Parse(responseReader.ReadToEnd());
		httpWebResponse.Close();

		// The promise resolves one second after the body has been read and the response closed.
		yield return new WaitForSeconds(1.0f);

		deferred.Resolve(response);
	}
}
