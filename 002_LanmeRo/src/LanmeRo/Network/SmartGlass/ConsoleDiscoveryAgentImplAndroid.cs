/*
 * Wraps a Java discovery object for SmartGlass consoles on Android, built with the Android
 * application context. Discover starts a search with numeric title IDs. Update polls the Java side
 * and caches whether it finished, and GetDiscoveredConsoles turns each JSON string it hands back
 * into a ConsoleServer.
 */
using LanmeRo.Models;
using LightJSON;
using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class ConsoleDiscoveryAgentImplAndroid : ConsoleDiscoveryAgentImpl
    {
        private AndroidJavaObject _nativeClass = null;
        private bool _completed = false;

        public ConsoleDiscoveryAgentImplAndroid()
        {
            // The cast throws InvalidCastException unless the application context is running its
            // Android implementation.
            var applicationContext = ((ApplicationContextImplAndroid)ApplicationContext.Instance.Impl);
            _nativeClass = new AndroidJavaObject("com.valdemex.jd.phonescoring.smartglass.DiscoveryAgent", applicationContext.AppContextAndroid);
        }

        public void Dispose()
        {
            _nativeClass.Dispose();
            _nativeClass = null;
        }

        public void Discover(int[] titleIDs)
        {
            _completed = false;
            _nativeClass.Call("discover", titleIDs);
        }

        public void Cancel()
        {
            _nativeClass.Call("cancel");
        }

        public bool IsCompleted()
        {
            // Returns the value cached by the last Update, so it stays false until Update has run
            // after Discover.
            return _completed;
        }

        public System.Collections.Generic.List<ConsoleServer> GetDiscoveredConsoles()
        {
            AndroidJavaObject discoveredConsoles = _nativeClass.Call<AndroidJavaObject>("getDiscoveredConsoles");
            // A Java null can arrive as a wrapper whose raw pointer is zero, so both cases are
            // checked; the Java reference is released right after its strings are copied out.
            if (discoveredConsoles != null &&
                discoveredConsoles.GetRawObject() != System.IntPtr.Zero)
            {
                string[] discoveredConsolesArr = AndroidJNIHelper.ConvertFromJNIArray<string[]>(discoveredConsoles.GetRawObject());
                discoveredConsoles.Dispose();
                if (discoveredConsolesArr.Length > 0)
                {
                    var consolesArr = new System.Collections.Generic.List<ConsoleServer>();
                    foreach (var cons in discoveredConsolesArr)
                    {
                        // Each entry is parsed on its own. One that throws is logged and skipped
                        // while the rest are still returned, and absent host, name or titleId
                        // fields become empty strings.
                        try
                        {
                            var newConsole = new ConsoleServer();
                            newConsole.Type = ConsoleServer.ConsoleType.X1;

                            var consJSON = JSON.Parse(cons);
                            newConsole.IP = consJSON.GetFieldAsString("host", string.Empty);
                            newConsole.Name = consJSON.GetFieldAsString("name", string.Empty);
                            newConsole.TitleID = consJSON.GetFieldAsString("titleId", string.Empty);

                            consolesArr.Add(newConsole);
                        }
                        catch (System.Exception e)
                        {
                            Debug.Log("Failed to parse console JSON message. Error: " + e.ToString());
                        }
                    }

                    return consolesArr;
                }
            }

            // Null, not an empty list, signals that nothing was found.
            return null;
        }

        public void Update()
        {
            _completed = _nativeClass.Call<bool>("update");
        }
    }
}
