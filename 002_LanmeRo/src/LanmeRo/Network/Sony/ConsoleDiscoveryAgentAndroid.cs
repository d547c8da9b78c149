/*
 * Discovers PS4 consoles on Android through a Java discovery object bound to the current Unity
 * activity. Discover starts the native search, and Update polls it until it reports completion. It
 * then copies every found console into Consoles, raises one discovered event with the whole list,
 * and raises completion.
 */
using LanmeRo.Models;
using UnityEngine;

namespace LanmeRo.Network.Sony
{
    public class ConsoleDiscoveryAgentAndroid : ConsoleDiscoveryAgent
    {
        AndroidJavaObject _nativeClass;
        /// <summary>
        /// Starts true so that Update calls made before Discover never read results or raise
        /// events.
        /// </summary>
        private bool _isCompleted = true;

        public ConsoleDiscoveryAgentAndroid()
        {  
            _nativeClass = new AndroidJavaObject("com.valdemex.jd.phonescoring.sony.DiscoveryAgent");

            // Set up context
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                _nativeClass.Call("setContext", currentActivity);
            }

        }

        public override void Dispose()
        {
            _nativeClass.Dispose();
        }

        public override void Discover()
        {
            Debug.Log("Sony.ConsoleDiscoveryAgentAndroid: start searching for console(s)...");
            Consoles.Clear();
            _isCompleted = false;
            // The string array is wrapped in an object array so it reaches Java as one argument
            // instead of being spread into separate arguments.
            _nativeClass.Call("discover", new object[] { TitleIDValidator.GetPlatformTitleIDs(ConsoleServer.ConsoleType.PS4) });
        }

        public override void Cancel()
        {
            Debug.LogError("ConsoleDiscoveryAgentSony: cancel not implemented");
        }

        public override void Update()
        {
            _nativeClass.Call("update");
            // Results are read only once, at the first update that sees the Java side completed.
            if (!_isCompleted && _nativeClass.Call<bool>("isCompleted"))
            {
                var consoleCount = _nativeClass.Call<int>("getDiscoveredConsoleCount");
                for (int i = 0; i < consoleCount; i++)
                {
                    var discoveredConsole = _nativeClass.Call<AndroidJavaObject>("getDiscoveredConsole", i);
                    ConsoleServer readyConsole = new ConsoleServer();
                    readyConsole.IP = discoveredConsole.Get<string>("ip");
                    readyConsole.Name = discoveredConsole.Get<string>("name");
                    readyConsole.TitleID = discoveredConsole.Get<string>("titleId");
                    readyConsole.Type = ConsoleServer.ConsoleType.PS4;
                    // Every PS4 console gets the fixed port 1025.
                    readyConsole.Port = "1025";
                    Consoles.Add(readyConsole);

                    // Each Java console object is released right after its fields are copied.
                    discoveredConsole.Dispose();
                }

                RaiseOnConsoleDiscoveredEvent(new OnConsoleDiscoveredArgs(Consoles));

                _isCompleted = true;
                RaiseOnCompletedEvent();
            }
        }

    }
}
