/*
 * Downloads an image with Unity's WWW, which starts on construction; each property forwards to the
 * WWW object.
 */
using System;
using UnityEngine;

namespace LanmeRo.Resources
{
	public class WWWImageDownloader : IDisposable, ImageDownloader
	{
		public WWWImageDownloader(string url)
		{
			_www = new WWW(url);
		}

		public void Dispose()
		{
			_www.Dispose();
			_www = null;
		}

		public bool IsDone { get { return _www.isDone; } }
		public Texture2D Texture { get { return _www.texture; } }
		public string Error { get { return _www.error; } }
		public byte[] Bytes { get { return _www.bytes; } }

		private WWW _www = null;
	}
}
