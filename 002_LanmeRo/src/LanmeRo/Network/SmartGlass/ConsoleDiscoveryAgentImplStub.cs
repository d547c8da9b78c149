/*
 * Discovery that finds nothing: it reports completion at once and never returns consoles, so the
 * SmartGlass agent completes on its first Update with no results.
 */
using System.Collections.Generic;

namespace LanmeRo.Network.SmartGlass
{
    public class ConsoleDiscoveryAgentImplStub : ConsoleDiscoveryAgentImpl
    {
        public void Discover(int[] titleIDs)
        {
        }

        public void Cancel()
        {
        }

        public bool IsCompleted()
        {
            return true;
        }

        public List<Models.ConsoleServer> GetDiscoveredConsoles()
        {
            return null;
        }

        public void Dispose()
        {
        }

        public void Update()
        {
        }
    }
}
