// The start: plays the engine's part, as when the phone loads the app's scene, then runs the player loop until the app quits.
using System;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        Application.dataFolder = args.Length > 0 ? args[0] : "data";
        Debug.Log("Data folder: " + Application.dataFolder);
        Scene.Build();
        PlayerLoop.Run();
        return 0;
    }
}
