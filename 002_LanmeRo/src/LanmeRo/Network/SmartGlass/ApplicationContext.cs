/*
 * A Unity singleton that owns the SmartGlass platform context and a pool of Client objects keyed
 * by host. On Awake the first instance becomes Instance and builds a JSON configuration listing
 * the allowed title IDs. It hands that configuration to a platform implementation chosen at
 * runtime: Android or a stub that does nothing. Pause, resume and quit are forwarded to that
 * implementation. Every frame Update calls update on each pooled client, which drives their state
 * machines, while createClient and disposeClient reference-count clients per host.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using LanmeRo.Models;

namespace LanmeRo.Network.SmartGlass
{
    public class ApplicationContext : MonoBehaviour
    {
        /// <summary>
        /// An entry exists from its first createClient until disposeClient brings its UsageCount
        /// back to zero.
        /// </summary>
        private Dictionary<string, Client> _clients = new Dictionary<string, Client>();
        private uint _requestID = 0;

        public static ApplicationContext Instance { get; private set; }
        public ApplicationContextImpl Impl { get; private set; }

        private void Awake()
        {
            // A second instance logs an error and calls Debug.Break. It neither replaces Instance
            // nor initializes anything.
            if (Instance == null)
            {
                Instance = this;
                onInitialize();
            }
            else
            {
                Debug.LogError("LanmeRo.Network.SmartGlass.ApplicationContext created twice!");
                Debug.Break();
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
                onSuspend();
            else
                onResume();
        }

        private void OnApplicationQuit()
        {
            onUninitialize();
        }

        private void Update()
        {
            foreach (KeyValuePair<string, Client> clientEntry in _clients)
            {
                clientEntry.Value.update();
            }
        }

        private void onInitialize()
        {
            // Each ID is parsed as a decimal int and written as "0x" plus eight uppercase hex
            // digits, so "255" becomes "0x000000FF". The results are joined with commas, and
            // int.Parse throws if an ID is not a decimal integer.
            string titleIdsString = string.Join(",", Array.ConvertAll(TitleIDValidator.GetPlatformTitleIDs(ConsoleServer.ConsoleType.X1), x => "0x" + int.Parse(x).ToString("X8")));
            // The hex values go into the array unquoted.
            string conf = "{\"name\":\"LanmeRo\",\"allowedTitleIds\":[ " + titleIdsString + " ] }";

            // Only Android gets a real implementation. Every other platform, the editor included,
            // gets the stub.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    Impl = new ApplicationContextImplAndroid();
                    break;
                default:
                    Impl = new ApplicationContextImplStub();
                    break;
            }

            Impl.onInitialize(conf);
        }

        private void onUninitialize()
        {
            Impl.onUninitialize();
        }

        private void onSuspend()
        {
            Impl.onSuspend();
        }

        private void onResume()
        {
            Impl.onResume();
        }

        /// <summary>
        /// A new client starts with UsageCount 0 and is incremented here like a reused one, so the
        /// first call for a host leaves it at 1. Each call should be matched by one disposeClient.
        /// </summary>
        public Client createClient(string host)
        {
            Client client = null;
            if (!_clients.TryGetValue(host, out client))
            {
                client = new Client(host);
                _clients.Add(host, client);
            }
            client.UsageCount++;
            return client;
        }

        /// <summary>
        /// Drops one user and removes the client from the pool, closed, when the count reaches
        /// zero; an unknown host or a zero count throws.
        /// </summary>
        public void disposeClient(string host)
        {
            Client client = null;
            if (_clients.TryGetValue(host, out client))
            {
                if (client.UsageCount > 0)
                {
                    client.UsageCount--;
                    if (client.UsageCount == 0)
                    {
                        // The pool no longer updates the client, so an open one is closed now;
                        // code 1001 is processed at once.
                        if (client.IsOpen)
                            client.closeAsync(1001, "CLOSE_GOING_AWAY");
                        // The entry is removed whether or not the client was open, so the pool's
                        // Update no longer drives it.
                        _clients.Remove(host);
                    }
                }
                else
                {
                    throw new UnityException("Invalid client's usage count (" + client.UsageCount + ") for host: " + host);
                }
            }
            else
            {
                throw new UnityException("Unknown client for host: " + host);
            }
            return;
        }

        internal uint GenerateRequestID()
        {
            // The value is returned and then incremented: the first call gives 0, the next gives
            // 1. As a uint it wraps to 0 after uint.MaxValue.
            return _requestID++;
        }
    }
}
