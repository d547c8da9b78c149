using System;
using System.Net.Sockets;
using System.Collections.Generic;

using LanmeRo.Models;
using LanmeRo.Localization;

using LightJSON;

namespace LanmeRo.Network
{
    //Use this class to find consoles on the network.
    public abstract class ConsoleDiscoveryAgent : IDisposable
    {
        // Events

        public EventHandler                         OnCompleted;
        public EventHandler<OnConsoleDiscoveredArgs> OnConsoleDiscovered;

        public ConsoleDiscoveryAgent()
        {
            Consoles = new List<ConsoleServer>();
        }

        /// <summary>
        /// Holds each console at most once per IP address. Subclasses fill it during a discovery
        /// session.
        /// </summary>
        public List<ConsoleServer> Consoles { get; private set; }

        //Start discovering consoles on the network
        public abstract void Discover();

        //Stop discovering consoles on the network
        public abstract void Cancel();

        //Update
        public abstract void Update();

        //Dispose any open resources of this object. See IDisposable
        public abstract void Dispose();
        
        // Event triggers

        protected void RaiseOnCompletedEvent(EventArgs args = null)
        {
            // args defaults to null, so OnCompleted handlers may receive null instead of
            // EventArgs.Empty.
            if (OnCompleted != null)
            {
                OnCompleted(this, args);
            }
        }

        
        protected void RaiseOnConsoleDiscoveredEvent(OnConsoleDiscoveredArgs args)
        {

            if (OnConsoleDiscovered != null)
            {
                OnConsoleDiscovered(this, args);
            }
        }
        
        /// <summary>
        /// Matches on the IP string only, so two replies from one address count as one console
        /// whatever their name or platform. An empty list gives false.
        /// </summary>
        protected static bool ConsoleAlreadyInTheList(ConsoleServer newConsole, List<ConsoleServer> list)
        {
            bool result = false;

            foreach (ConsoleServer c in list)
            {
                if (newConsole.IP == c.IP)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
