/*
 * Runs one loading coroutine at a time on its own GameObject for Loader. Load stores the request
 * and raises a flag, and the next Update starts the coroutine with StartCoroutine. Loader polls
 * Loader.IsDone, copies the result, then calls Reset so the worker can accept another job.
 */
using UnityEngine;

using LanmeRo.Models;

namespace LanmeRo.Resources
{
	public class LoadWorker : MonoBehaviour
	{
		public void Start()
		{
			Reset();
		}

		public void Update()
		{
			if (_triggerNewLoad)
			{
				// The flag is cleared after starting, so each Load starts exactly one coroutine.
				StartCoroutine(_loader.Exec(_resource.URI, _resourceServer, _useDiskCache));
				_triggerNewLoad = false;
			}
		}

		internal ILoadingCoroutine Loader { get { return _loader; } }
		internal Resource LoadingResource { get { return _resource; } }

		internal void Load(Resource resource, ConsoleServer resourceServer, ILoadingCoroutine loader, bool useDiskCache)
		{
			// A second Load before Reset is refused and logged, and the running load keeps going
			// unchanged.
			if (_resource == null)
			{
				_resource = resource;
				_loader = loader;
				_resourceServer = resourceServer;
				_useDiskCache = useDiskCache;

				_triggerNewLoad = true;
			}
			else
			{
				Debug.LogError("Launching new load task while the previous has not yet been finished!");
			}
		}

		internal void Reset()
		{
			_resource = null;
			_loader = null;

			_triggerNewLoad = false;
		}

		private Resource _resource = null;
		private ILoadingCoroutine _loader = null;
		private ConsoleServer _resourceServer = null;
		private bool _useDiskCache = false;

		private bool _triggerNewLoad = false;
	}
}
