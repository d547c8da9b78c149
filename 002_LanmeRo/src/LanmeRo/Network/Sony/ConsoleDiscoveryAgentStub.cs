/*
 * Discovery that finds no consoles: Discover raises the completion event at once and the other
 * members do nothing.
 */
using LanmeRo.Models;

namespace LanmeRo.Network.Sony
{
    public class ConsoleDiscoveryAgentStub : ConsoleDiscoveryAgent
    {

        #region INTERFACE

        public override void Dispose()
        {
        }

        public override void Discover()
        {
            RaiseOnCompletedEvent();
        }

        public override void Cancel()
        {
        }

        public override void Update()
        {
        }

        #endregion
    }
}
