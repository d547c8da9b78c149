/*
 * Describes one shared asset: its URI, type, load state and loaded Unity object, plus two counters
 * that Manager and Loader change through internal members. RefCount counts holders from
 * NewResource and ReleaseResource, and LoadCount counts outstanding load requests. Manager
 * compares these counters with State and UnityResource to decide what work to do.
 */
using UnityEngine;

namespace LanmeRo.Resources
{
	public class Resource
	{
		public enum EType
		{
			Texture
		};

		public enum EState
		{
			Idle,
			Loading,
			Unloading,
			Error
		};

		internal Resource(string uri, EType type)
		{
			_uri = uri;
			_type = type;
		}

		public EState State { get { return _state; } internal set { _state = value; } }

		public string URI { get { return _uri; } }
		public EType Type { get { return _type; } }

		internal void incRefCount() { _refCount++; }
		internal void decRefCount() { _refCount--; }
		internal int RefCount { get { return _refCount; } }

		internal void incLoadCount() { _loadCount++; }
		internal void decLoadCount() { _loadCount--; }
		internal int LoadCount { get { return _loadCount; } }

		internal bool HasPendingOps { get { return _hasPendingOps; } set { _hasPendingOps = value; } }

		public Object UnityResource { get { return _unityResource; } internal set { _unityResource = value; } }

		private string _uri = null;
		private EType _type = default(EType);

		private int _refCount = 1; // initial reference counting of the resource (creation case)
		/// <summary>
		/// At zero with an asset present, Manager starts a delayed unload.
		/// </summary>
		private int _loadCount = 0;

		/// <summary>
		/// Set while Manager holds a queued op for this resource, so no second op is created.
		/// </summary>
		private bool _hasPendingOps = false;

		/// <summary>
		/// Defaults to Idle.
		/// </summary>
		private EState _state = default(EState);

		private Object _unityResource = null;
	}
}
