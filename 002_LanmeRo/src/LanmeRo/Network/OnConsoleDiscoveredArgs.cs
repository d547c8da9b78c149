using System;
using System.Collections.Generic;

using LanmeRo.Models;

namespace LanmeRo.Network
{
    /// <summary>
    /// The consoles that one discovery step has just found.
    /// </summary>
    public class OnConsoleDiscoveredArgs : EventArgs
    {
        internal OnConsoleDiscoveredArgs(List<ConsoleServer> consoles)
        {
            Consoles = consoles;
        }

        public List<ConsoleServer> Consoles { get; private set; }
    }
}
