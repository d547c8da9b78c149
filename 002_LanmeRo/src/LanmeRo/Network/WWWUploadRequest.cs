/*
 * Posts a WWWForm to a URI in a coroutine and reports through the callback whether it worked, the
 * error text and the response's "LOCATION" header.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LanmeRo.Network{
	public class WWWUploadRequest : UploadRequest
	{
		public void Init(string filePath, string uri, WWWForm formData)
		{
			this.Init(uri,formData);
		}

		public override void Post()
		{
			StartCoroutine(UploadCoroutine());
		}

		public IEnumerator UploadCoroutine()
		{
			WWW upload = new WWW(this._uri, this._formData);
			yield return upload;


			// errorMessage is stored even when no callback is set.
			this.errorMessage = upload.error;
			if(this.callback != null)
			{
				bool success = (upload.error == null);
				string postLocation = String.Empty;
				// TryGetValue writes null into postLocation when the header is absent, replacing
				// the String.Empty set above.
				upload.responseHeaders.TryGetValue("LOCATION", out postLocation);
				this.callback(success,errorMessage,postLocation);
			}
			upload.Dispose();
		}
	}
}
