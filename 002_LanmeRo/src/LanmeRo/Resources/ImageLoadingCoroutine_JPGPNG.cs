using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;

using LanmeRo.Models;

namespace LanmeRo.Resources
{
	/// <summary>
	/// Loads one texture from a local asset, the disk cache, the console or the web, then sets
	/// IsDone for the loader to poll.
	/// </summary>
	public class ImageLoadingCoroutine_JPGPNG : ILoadingCoroutine
	{
		public IEnumerator Exec(string uri, ConsoleServer resourceServer, bool useDiskCache)
		{
			Regex protocolMatcher = new Regex(@"^(\w+)://");
			Match match = protocolMatcher.Match(uri);

			if (!match.Success)
			{
				// A URI with no scheme is treated as a path on the console: Xbox One servers go
				// through the smartglass scheme, every other server through plain HTTP at its IP
				// and port.
				if (resourceServer.Type == ConsoleServer.ConsoleType.X1)
					uri = SMARTGLASS_PROTOCOL + uri;
				else
					uri = "http://" + resourceServer.IP + ":" + resourceServer.Port + uri;
			}

			if (uri.StartsWith(LOCAL_PROTOCOL))
			{
				// A local URI names an asset under a Resources folder; a missing asset leaves the
				// texture null, which the loader reports as an error.
				string relativePath = uri.Substring(LOCAL_PROTOCOL.Length);
				_texture = UnityEngine.Resources.Load(relativePath) as Texture2D;

				_isDone = true;

				yield break;
			}
			
			// The cache file name is the whole URI with '/', '\', ':' and '?' replaced by '_', so
			// each distinct URI maps to one flat file name.
			// It lies in the resources folder, which Manager empties at start.
			string localPath = System.IO.Path.Combine(Application.temporaryCachePath, "resources", uri.Replace('/', '_').Replace('\\', '_').Replace(':', '_').Replace('?', '_'));

			if (useDiskCache && File.Exists(localPath))
			{
				WWW discLoader = new WWW("file:///" + localPath);
				yield return discLoader;

				// On a disk read error the texture stays null and the resource ends in the Error
				// state.
				if (discLoader.error == null)
					_texture = discLoader.texture;
			}
			else
			{
				ImageDownloader downloader = null;

				if (uri.StartsWith(SMARTGLASS_PROTOCOL))
					downloader = new SmartGlassImageDownloader(resourceServer.IP, uri.Substring(SMARTGLASS_PROTOCOL.Length));
				else
					downloader = new WWWImageDownloader(uri);

				while (!downloader.IsDone)
					yield return null;

				if (downloader.Error == null)
				{
					_texture = downloader.Texture;

					if (useDiskCache)
					{
						byte[] bytes = downloader.Bytes;

						// The file write runs on a pool thread; the coroutine polls _isDone so the
						// load is reported finished only after the write ends. A failed write
						// leaves the image loaded but not cached.
						ThreadPool.QueueUserWorkItem((state) =>
						{
							ImageLoadingCoroutine_JPGPNG loader = state as ImageLoadingCoroutine_JPGPNG;

							try
							{
								Directory.CreateDirectory(Path.GetDirectoryName(localPath));
								File.WriteAllBytes(localPath, bytes);
							}
							catch (System.Exception e)
							{
								Debug.Log("Failed to cache image. Error: " + e.Message + ", URI: '" + uri + "'");
							}

							loader._isDone = true;
						}, this);

						while (!_isDone)
							yield return null;
					}
				}
				else
				{
					Debug.Log("Failed to download image. Error: " + downloader.Error + ", URI: '" + uri + "'");
				}
			}

			_isDone = true;

			yield return null;
		}

		public bool IsDone { get { return _isDone; } }
		public UnityEngine.Object Resource { get { return _texture; } }

		private static string SMARTGLASS_PROTOCOL = "smartglass://";
		private static string LOCAL_PROTOCOL = "local://";

		private Texture2D _texture = null;
		private bool _isDone = false;
	}
}
