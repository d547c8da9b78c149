/*
 * Sends an HttpRequest through Unity's WWW and reports the result through a promise. The request
 * is started at once, and a coroutine on the shared GlobalMonoBehaviour waits for it. The
 * coroutine rejects when WWW reports an error, or resolves with the response headers and the body
 * parsed as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LightJSON;
using UnityEngine;
using uPromise;
using Exception = System.Exception;

public class HttpEngine_WWW : IHttpEngine
{
	public Promise<HttpResponse> Execute (HttpRequest request)
	{
		var dfd = new Deferred<HttpResponse> ();

		byte[] postData = (request.PostData != null) ? Encoding.UTF8.GetBytes (JSON.Stringify (request.PostData)) : null;

		// WWW picks the verb from postData: a POST when it is non-null, otherwise a GET.
		// request.Method is not read.
		var www = new WWW(request.Url, postData, request.Headers);

		// This class is not a MonoBehaviour, so the coroutine runs on the global instance.
		Singleton<GlobalMonoBehaviour>.Instance.StartCoroutine(ExecuteWWWRequest(dfd, www));

		return dfd.Promise;
	}

	private IEnumerator ExecuteWWWRequest(Deferred<HttpResponse> deferred, WWW www)
	{
		yield return www;

		Debug.Log("HTTP request finished: " + www.url);

		if (www.error != null) {
			Debug.Log("HTTP request failed (" + www.error + ")");
			deferred.Reject();
		} else {
			Debug.Log("HTTP request succeeded!");

			var response = new HttpResponse();
			response.Headers = www.responseHeaders;
			response.Body = JSON.Parse(www.text);

			deferred.Resolve(response);
		}
	}
}
