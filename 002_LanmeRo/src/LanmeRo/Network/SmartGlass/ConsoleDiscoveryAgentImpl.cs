using System.Collections.Generic;

using LanmeRo.Models;

namespace LanmeRo.Network.SmartGlass
{
    /// <summary>
    /// The platform side of the SmartGlass ConsoleDiscoveryAgent.
    /// </summary>
    public interface ConsoleDiscoveryAgentImpl
    {
        void Discover(int[] titleIDs);

        void Cancel();

        bool IsCompleted();

        List<ConsoleServer> GetDiscoveredConsoles();

        void Dispose();

        void Update();
    }
}
