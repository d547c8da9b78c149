namespace LanmeRo.Localization
{
    /// <summary>
    /// Named ids of StringDatabase strings.
    /// </summary>
    public static class IDTag
    {
        /// <summary>
        /// Shown when the console answers a photo upload with 507 (no room left for it).
        /// </summary>
        public const int PHOTO_TOAST_NOTENOUGHROOM = 13791;
    }
}
