/*
 * Runs SmartGlass console discovery through a platform implementation: a native-backed one on
 * Android and an inert stub elsewhere. Discover clears earlier results and starts a search. Each
 * Update polls the implementation, adds only consoles not already listed, and raises completion
 * once per search.
 */
using LanmeRo.Models;
using LanmeRo.Network;
using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class ConsoleDiscoveryAgent : LanmeRo.Network.ConsoleDiscoveryAgent
    {
        private ConsoleDiscoveryAgentImpl _impl;
        private bool _isCompleted = false;

        public ConsoleDiscoveryAgent()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    _impl = new ConsoleDiscoveryAgentImplAndroid();
                    break;
                default:
                    _impl = new ConsoleDiscoveryAgentImplStub();
                    break;
            }
        }

        public override void Discover()
        {
            Consoles.Clear();
            _isCompleted = false;
            // SmartGlass discovery requires a list of integers with title IDs
            _impl.Discover(System.Array.ConvertAll(TitleIDValidator.GetPlatformTitleIDs(ConsoleServer.ConsoleType.X1), x => int.Parse(x)));
        }

        public override void Cancel()
        {
            _impl.Cancel();
        }

        public override void Update()
        {
            _impl.Update();

            var discovered = _impl.GetDiscoveredConsoles();
            // The batch event fires whenever the implementation returns a non-empty list, even if
            // every entry was already known and the list it raises ends up empty.
            if (discovered != null &&
                discovered.Count > 0)
            {
                // Process titleIds, remove already existing consoles!
                discovered.RemoveAll(console => ConsoleAlreadyInTheList(console, Consoles));


                var filteredConsoles = new System.Collections.Generic.List<ConsoleServer>();
                foreach (var console in discovered)
                {
                    // A title ID of "0" and any ID outside the platform list are both cleared to
                    // empty, so only recognized titles remain.
                    console.TitleID = console.TitleID.Equals("0") ? string.Empty : console.TitleID;
                    if (System.Array.IndexOf(TitleIDValidator.GetPlatformTitleIDs(ConsoleServer.ConsoleType.X1), console.TitleID) < 0)
                    {
                        console.TitleID = string.Empty;
                    }
                    // Also drops duplicates within the same batch, so two reports of one console
                    // add a single entry.
                    if (ConsoleAlreadyInTheList(console, filteredConsoles))
                    {
                        continue;
                    }
                    filteredConsoles.Add(console);
                }

                Consoles.AddRange(filteredConsoles);

                RaiseOnConsoleDiscoveredEvent(new OnConsoleDiscoveredArgs(filteredConsoles));
            }

            // _isCompleted stops the completion event from repeating on later updates; Discover
            // resets it.
            if (_impl.IsCompleted() &&
                !_isCompleted)
            {
                RaiseOnCompletedEvent();
                _isCompleted = true;
            }
        }

        public override void Dispose()
        {
            _impl.Dispose();
            _impl = null;
        }
    }
}
