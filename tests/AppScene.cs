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
        Scene.Build();
        PlayerLoop.RunFrame();
    }
}
