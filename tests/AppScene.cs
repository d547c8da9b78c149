using System.IO;
using UnityEngine;

// The app's scene as the start builds it, once for the whole test run, on a data folder of its own.
public static class AppScene
{
    private static bool _built;

    public static void Ensure()
    {
        if (_built)
            return;
        _built = true;
        Application.dataFolder = Path.Combine(Path.GetTempPath(), "lanmero-tests-" + System.Environment.ProcessId);
        // The online settings on the run's online stand-in, as the start writes them.
        var online = OnlineRun.StandIn.Url;
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "online-config.json"),
            "{\"servicesUrl\":\"" + online + "\",\"registrationUrl\":\"" + online + "profile/\"}");
        LanmeRo.Network.ConsoleDiscoveryAgentCustomJD.BroadcastAddress = System.Net.IPAddress.Loopback;
        Scene.Build();
        PlayerLoop.RunFrame();
    }
}
