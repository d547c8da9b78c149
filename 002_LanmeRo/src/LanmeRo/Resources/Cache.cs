/*
 * Keeps resources by URI in two tables: permanent entries, which hold a reference count taken on
 * add and released on remove, and temporary entries, which never touch the count.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanmeRo.Resources
{
    public class Cache
    {
        Dictionary<string, Resource> _permanentResources = new Dictionary<string, Resource>();
        Dictionary<string, Resource> _temporaryResources = new Dictionary<string, Resource>();

        // Helpers
        internal bool FindResource(string uri, out Resource resource)
        {
            // Permanent entries are checked first, so a URI present in both tables resolves to the
            // permanent resource.
            return _permanentResources.TryGetValue(uri, out resource) || _temporaryResources.TryGetValue(uri, out resource);
        }

        internal void AddResource(string uri, Resource resource, bool permanent)
        {
            if (permanent)
            {
                // Dictionary.Add throws on a duplicate URI, so the count is only incremented once
                // the entry is stored.
                _permanentResources.Add(uri, resource);
                resource.incRefCount();
            }
            else
            {
                _temporaryResources.Add(uri, resource);
            }
        }

        internal void RemoveResource(string uri)
        {
            // The ref count is released only for permanent entries, and a URI in neither table is
            // ignored.
            if (_permanentResources.ContainsKey(uri))
            {
                Resource resource = null;
                _permanentResources.TryGetValue(uri, out resource);
                resource.decRefCount();
                _permanentResources.Remove(uri);
            }
            else if (_temporaryResources.ContainsKey(uri))
            {
                _temporaryResources.Remove(uri);
            }
        }
    }
}
