using System.Collections;

using LanmeRo.Models;

namespace LanmeRo.Resources
{
	/// <summary>
	/// Loads one resource as a coroutine; the loader polls IsDone, then takes Resource (null when
	/// the load failed).
	/// </summary>
	public interface ILoadingCoroutine
	{
		IEnumerator Exec(string uri, ConsoleServer resourceServer, bool useDiskCache);

		bool IsDone { get; }

		UnityEngine.Object Resource { get; }
	}
}
