/*
 * Scene singleton that shares loaded assets by URI through reference and load counting.
 * NewResource finds or creates the cached Resource. LoadResource, UnloadResource and
 * ReleaseResource adjust its counters and queue at most one pending op per resource, which gathers
 * the load callbacks. Each Update first advances Loader, then ProcessPendingOps compares each
 * resource's counters with its asset and state to decide whether to load, unload, fire callbacks
 * or drop it from the cache. Awake must run before use, since it clears the disk cache folder and
 * creates the load workers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using LanmeRo.Models;

namespace LanmeRo.Resources
{
	public class Manager : MonoBehaviour
	{
		public GameObject _resourceLoadWorkerPrefab = null;

		public static Manager Get() { return _instance; }

		public Resource NewResource(string uri, Resource.EType type, bool permanent = false)
		{
			Resource resource = null;

			// On a cache hit the caller gets the same shared Resource, with one more reference.
			if (_resourceCache.FindResource(uri, out resource))
			{
				if (resource.Type != type)
				{
					Debug.LogError("Resource type mismatch: requested " + uri + " with type " + type + " but in cache it exists with type " + resource.Type);

					// A type mismatch returns null rather than a second resource under the same
					// URI.
					resource = null;
				}
				else
				{
					resource.incRefCount();
				}
			}
			else
			{
				// A new Resource starts with a reference count of 1, so no increment is needed
				// here.
				resource = new Resource(uri, type);
				_resourceCache.AddResource(uri, resource, permanent);
			}

			return resource;
		}

		public void ReleaseResource(Resource resource)
		{
			resource.decRefCount();

			// An op is queued only when the last reference goes, so the resource can later be
			// removed from the cache.
			if (resource.RefCount == 0 && !resource.HasPendingOps)
			{
				resource.HasPendingOps = true;
				_pendingOps.Add(new PendingOpData { _resource = resource, _onLoadedCbChain = null });
			}
		}

		public void LoadResource(Resource resource, OnResourceLoaded onLoadedCb)
		{
			resource.incLoadCount();

			if (!resource.HasPendingOps)
			{
				resource.HasPendingOps = true;
				_pendingOps.Add(new PendingOpData { _resource = resource, _onLoadedCbChain = onLoadedCb });
			}
			else
			{
				// A request made while an op is already queued adds its callback to that op, so
				// one completion serves every caller.
				var resourcePendingOps = _pendingOps.Where((item) => item._resource == resource).ToList();

				foreach (PendingOpData op in resourcePendingOps)
					op._onLoadedCbChain += onLoadedCb;
			}
		}

		public void UnloadResource(Resource resource, OnResourceLoaded onLoadedCb)
		{
			resource.decLoadCount();

			if (!resource.HasPendingOps)
			{
				resource.HasPendingOps = true;
				_pendingOps.Add(new PendingOpData { _resource = resource, _onLoadedCbChain = null });
			}
			else
			{
				// Removing the callback means a caller that unloads before the load finishes is
				// not called back.
				var resourcePendingOps = _pendingOps.Where((item) => item._resource == resource).ToList();

				foreach (PendingOpData op in resourcePendingOps)
					op._onLoadedCbChain -= onLoadedCb;
			}
		}

		public ConsoleServer ResourceServer { get { return _resourceLoader.ResourceServer; } set { _resourceLoader.ResourceServer = value; } }

		public void Awake()
		{
			if (_instance == null)
			{
				_instance = this;

				// This is the same folder the image loader writes cached files to.
				string cachePath = Application.temporaryCachePath + "/resources";

				if (Directory.Exists(cachePath))
					Directory.Delete(cachePath, true);

				// Four workers are created from the prefab, which must carry a LoadWorker
				// component.
				for (int i = 0; i < _loadWorkersCount; ++i)
				{
					GameObject worker = Instantiate(_resourceLoadWorkerPrefab);
					worker.transform.SetParent(gameObject.transform);
					_loadWorkers.Add(worker);

					LoadWorker loadWorker = worker.GetComponent<LoadWorker>();
					_resourceLoader.AddWorker(loadWorker);
				}
			}
			else
			{
				// A second instance logs an error and creates no workers.
				Debug.LogError("LanmeRo.Resources.Manager created twice!");
			}
		}

		public void Update()
		{
			// The loader runs first, so loads finished this frame are already Idle or Error when
			// the pending ops are examined.
			_resourceLoader.Update();
			ProcessPendingOps();
		}

		private void ProcessPendingOps()
		{
			// Loading and Unloading states are skipped, so their op stays queued until the
			// resource returns to Idle or Error.
			// A copy is walked, since a loaded callback may queue ops for other resources.
			foreach (PendingOpData opData in _pendingOps.ToArray())
			{
				Resource resource = opData._resource;

				switch (resource.State)
				{
					case Resource.EState.Idle:
						// Wanted but not loaded: a load starts and the op stays queued until the
						// state leaves Loading.
						if (resource.LoadCount > 0 && resource.UnityResource == null)
						{
							_resourceLoader.LoadResource(resource);
						}
						else if (resource.LoadCount == 0 && resource.UnityResource != null)
						{
							// Loaded but no longer wanted: a delayed unload starts and the op
							// waits for it.
							_resourceLoader.UnloadResource(resource);
						}
						else if (resource.LoadCount > 0 && resource.UnityResource != null)
						{
							// Wanted and present: every gathered callback runs once and the op
							// finishes.
							if (opData._onLoadedCbChain != null)
								opData._onLoadedCbChain(resource);

							resource.HasPendingOps = false;
							opData._resource = null;
						}
						else if (resource.RefCount == 0)
						{
							resource.HasPendingOps = false;
							opData._resource = null;

							_resourceCache.RemoveResource(resource.URI);
						}
						else
						{
							resource.HasPendingOps = false;
							opData._resource = null;
						}

						break;

					case Resource.EState.Error:
						// Callbacks also fire on a failed load, so callers must check State
						// themselves.
						if (resource.LoadCount > 0)
						{
							if (opData._onLoadedCbChain != null)
								opData._onLoadedCbChain(resource);

							resource.HasPendingOps = false;
							opData._resource = null;
						}
						else if (resource.LoadCount == 0)
						{
							_resourceLoader.UnloadResource(resource);
						}

						break;
				}
			}

			// Finished ops were marked by clearing _resource inside the loop.
			_pendingOps.RemoveAll((item) => item._resource == null);
		}

		private static Manager _instance = null;

		private Cache _resourceCache = new Cache();
		private Loader _resourceLoader = new Loader();

		private class PendingOpData
		{
			public Resource _resource;
			public OnResourceLoaded _onLoadedCbChain = null;
		}

		private List<PendingOpData> _pendingOps = new List<PendingOpData>();

		private List<GameObject> _loadWorkers = new List<GameObject>();

		private const int _loadWorkersCount = 4;
	}
}
