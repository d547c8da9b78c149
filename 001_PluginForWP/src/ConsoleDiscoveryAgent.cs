/*
 * Exposes console discovery for a list of title IDs, with results typed as ConsoleServer; every
 * body is empty or constant, so getDiscoveredConsoles yields null and Update false.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using LanmeRo.Models;

namespace PluginForWP
{
    public class ConsoleDiscoveryAgent
    {
        public ConsoleDiscoveryAgent(ApplicationContext appContext)
        {

        }

        public void Cancel()
        {

        }

        public List<ConsoleServer> getDiscoveredConsoles()
        {
            return null;
        }

        public void Discover(int[] titleIDs)
        {

        }

        public bool Update()
        {
            return false;
        }

        private void OnDiscoverCompleted()
        {

        }
    }
}
