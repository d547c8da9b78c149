using UnityEngine;

namespace LanmeRo.Resources
{
	/// <summary>
	/// One image download in flight: poll IsDone, then read Error, or Texture and the raw Bytes.
	/// </summary>
	public interface ImageDownloader
	{
		bool IsDone { get; }
		Texture2D Texture { get; }
		string Error { get; }
		byte[] Bytes { get; }
	}
}
