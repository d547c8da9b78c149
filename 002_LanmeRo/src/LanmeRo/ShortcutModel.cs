namespace LanmeRo
{
    /// <summary>
    /// Whether the phone's shortcut buttons (navigation bar and shortcuts) may send their
    /// commands; the console switches it with ShortcutSetup_ConsoleCommandData.
    /// </summary>
    public static class ShortcutModel
    {
        public static bool enabled;
    }
}
