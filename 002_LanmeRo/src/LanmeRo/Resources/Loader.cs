/*
 * Queues resource loads and delayed unloads, and runs the loads on a fixed pool of LoadWorker
 * components; Manager calls Update on it every frame. LoadResource marks a resource Loading and
 * queues it, and ProcessLoading hands queued loads to idle workers in arrival order. Once a
 * worker's coroutine reports done, the worker's asset is copied into the resource, which is set to
 * Idle, or to Error when that asset is null. UnloadResource marks a resource Unloading, and
 * ProcessUnloading frees the asset only after nothing has requested it for UNLOAD_DELAY updates.
 * No load can start until workers are added with AddWorker.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using LanmeRo.Models;

namespace LanmeRo.Resources
{
	internal class Loader
	{
		internal void LoadResource(Resource resource)
		{
			resource.State = Resource.EState.Loading;
			ILoadingCoroutine loadingCoroutine = _loaderFactory.NewLoadingCoroutineFromType(resource.Type, resource.URI);

			LoadingResourceData loadInfo = new LoadingResourceData();
			{
				loadInfo._resource = resource;
				loadInfo._loadingCoroutine = loadingCoroutine;
				// Every load queued here asks for the disk cache.
				loadInfo._useDiskCache = true;
			}

			_pendingLoading.Enqueue(loadInfo);
		}

		internal void UnloadResource(Resource resource)
		{
			resource.State = Resource.EState.Unloading;

			UnloadingResourceData unloadInfo = new UnloadingResourceData();
			{
				unloadInfo._resource = resource;
				unloadInfo._unloadDelay = UNLOAD_DELAY;
			}

			_pendingUnloading.Add(unloadInfo);
		}

		internal void AddWorker(LoadWorker loadWorker)
		{
			_idleLoadWorkers.Enqueue(loadWorker);
		}

		internal void Update()
		{
			ProcessLoading();
			ProcessUnloading();
		}

		internal ConsoleServer ResourceServer { get { return _resourceServer; } set { _resourceServer = value; } }

		private void ProcessLoading()
		{
			// Process ongoing loadings
			List<LoadWorker> endedLoadWorkers = _busyLoadWorkers.Where((worker) => worker.Loader.IsDone).ToList();

			// The finished workers are gathered into a separate list first so they can be moved
			// out of _busyLoadWorkers without changing it during enumeration.
			foreach (LoadWorker loadWorker in endedLoadWorkers)
			{
				loadWorker.LoadingResource.UnityResource = loadWorker.Loader.Resource;

				if (loadWorker.LoadingResource.UnityResource != null)
					loadWorker.LoadingResource.State = Resource.EState.Idle;
				else
					loadWorker.LoadingResource.State = Resource.EState.Error;

				// Reset clears the worker's resource, which lets its next Load be accepted.
				loadWorker.Reset();

				_busyLoadWorkers.Remove(loadWorker);
				_idleLoadWorkers.Enqueue(loadWorker);
			}

			endedLoadWorkers.Clear();

			// Start next pending loading if load worker available
			while (_pendingLoading.Count > 0 && _idleLoadWorkers.Count > 0)
			{
				// Workers freed above are reused in the same call; for example, with 4 workers and
				// 6 queued loads, 4 start now and 2 wait until a worker finishes.
				LoadingResourceData loadInfo = _pendingLoading.Dequeue();
				LoadWorker loadWorker = _idleLoadWorkers.Dequeue();

				loadWorker.Load(loadInfo._resource, _resourceServer, loadInfo._loadingCoroutine, loadInfo._useDiskCache);

				_busyLoadWorkers.Add(loadWorker);
			}
		}

		private void ProcessUnloading()
		{
			foreach (UnloadingResourceData unloadInfo in _pendingUnloading)
			{
				// The delay counts down only while nothing requests the resource; with
				// UNLOAD_DELAY at 100 and one call per frame, the asset is freed on the 100th such
				// update.
				if (unloadInfo._resource.LoadCount == 0)
				{
					unloadInfo._unloadDelay--;

					if (unloadInfo._unloadDelay <= 0)
					{
						if (unloadInfo._resource.URI.StartsWith("local://"))
						{
							UnityEngine.Resources.UnloadAsset(unloadInfo._resource.UnityResource);
						}
						else
						{
							UnityEngine.Object.Destroy(unloadInfo._resource.UnityResource);
						}

						unloadInfo._resource.UnityResource = null;
						unloadInfo._resource.State = Resource.EState.Idle;
					}
				}
				else
				{
					// A new load request cancels the unload: the asset is kept and the resource
					// returns to Idle, so Manager can serve it at once.
					unloadInfo._resource.State = Resource.EState.Idle;
				}
			}

			// Entries that were cancelled or completed are dropped; those still counting down stay
			// for the next update.
			_pendingUnloading.RemoveAll((item) => (item._resource.LoadCount != 0 || item._unloadDelay <= 0));
		}

		/// <summary>
		/// Counted in Update calls, not in seconds.
		/// </summary>
		private const int UNLOAD_DELAY = 100;

		private class LoadingResourceData
		{
			public Resource _resource = null;
			public ILoadingCoroutine _loadingCoroutine = null;
			public bool _useDiskCache = false;
		}

		private class UnloadingResourceData
		{
			public Resource _resource = null;
			public int _unloadDelay = 0;
		}

		private LoadingCoroutineFactory _loaderFactory = new LoadingCoroutineFactory();

		private ConsoleServer _resourceServer = null;

		private Queue<LoadingResourceData> _pendingLoading = new Queue<LoadingResourceData>();
		private List<UnloadingResourceData> _pendingUnloading = new List<UnloadingResourceData>();

		private Queue<LoadWorker> _idleLoadWorkers = new Queue<LoadWorker>();
		private List<LoadWorker> _busyLoadWorkers = new List<LoadWorker>();
	}
}
