/*
 * Picks the PS4 discovery agent for the running platform: the Java-backed one on Android,
 * otherwise the stub that completes at once with no consoles.
 */
using UnityEngine;

namespace LanmeRo.Network.Sony
{
    public class DiscoveryAgentFactory
    {
        public static Network.ConsoleDiscoveryAgent BuildPlatformAgent()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return new ConsoleDiscoveryAgentAndroid();
                default:
                    return new ConsoleDiscoveryAgentStub();
            }
        }
    }
}
