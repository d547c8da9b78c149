// The start: plays the engine's part, as when the phone loads the app's scene, then runs the player loop until the app quits.
using System;
using System.IO;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        Application.dataFolder = args.Length > 0 ? args[0] : "data";
        Debug.Log("Data folder: " + Application.dataFolder);
        // The console stand-in listens on this machine: discovery is sent there, not to the broadcast address.
        LanmeRo.Network.ConsoleDiscoveryAgentCustomJD.BroadcastAddress = System.Net.IPAddress.Loopback;
        // The online services' stand-in (stubs/OnlineStandIn) at the second argument's address: OnlineEngine reads the app's online settings here.
        var online = args.Length > 1 ? args[1] : "http://127.0.0.1:8090/";
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "online-config.json"),
            "{\"servicesUrl\":\"" + online + "\",\"registrationUrl\":\"" + online + "profile/\"}");
        Scene.Build();
        PlayerLoop.Run();
        return 0;
    }
}
