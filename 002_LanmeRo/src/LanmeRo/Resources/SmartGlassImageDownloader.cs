/*
 * Fetches one image over the console's SmartGlass resource channel. The constructor starts the
 * request, and the finished handler stores the error and body and marks the download done. The
 * texture is decoded lazily on the first Texture read after completion.
 */
using ResourceRequest = LanmeRo.Network.SmartGlass.ResourceRequest;
using System;
using UnityEngine;

namespace LanmeRo.Resources
{
	public class SmartGlassImageDownloader : IDisposable, ImageDownloader
	{
		public SmartGlassImageDownloader(string hostIp, string uri)
		{
			_request = new ResourceRequest(hostIp, uri);
			_request.OnFinished += HandleFinishedRequest;
			_request.Start();
		}

		public void Dispose()
		{
			_request.Dispose();
			_request = null;
		}

		public bool IsDone { get { return _isDone; } }

		public Texture2D Texture
		{
			get
			{
				// The texture is decoded only once; an error or a missing body read leaves the
				// texture null.
				if (_error == null && _texture == null && _isDone)
				{
					// Only PNG and JPEG bodies are decoded; any other content type becomes an
					// error. Error reports such a failure only after Texture has been read.
					if (_request.ContentType == "image/png" || _request.ContentType == "image/jpeg")
					{
						// The 1x1 size is a placeholder, since LoadImage resizes the texture to
						// the decoded image.
						_texture = new Texture2D(1, 1, TextureFormat.RGBA32, false, true);

						if (!_texture.LoadImage(_bytes))
						{
							_error = "Failed to load image from received data";
						}
					}
					else
					{
						_error = "Invalid content type received (" + _request.ContentType + ")";
					}
				}

				return _texture;
			}
		}

		public string Error { get { return _error; } }
		public byte[] Bytes { get { return _bytes; } }

		private void HandleFinishedRequest(object sender, EventArgs e)
		{
			_error = _request.Error;
			_bytes = _request.Body;

			_isDone = true;
		}

		private ResourceRequest _request;
		private bool _isDone = false;
		private Texture2D _texture;
		private string _error;
		private byte[] _bytes;
	}
}
