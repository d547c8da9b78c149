// Stand-in for the NativeShare plugin (NativeShare): there is no share sheet, so the shared text is logged.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string text) { Debug.Log("[NativeShare] " + text); }
}
