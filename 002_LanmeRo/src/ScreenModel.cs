/// <summary>
/// Screen size in canvas units, set by UIManagerScript when it starts.
/// </summary>
public static class ScreenModel
{
    public static float width;
    public static float height;
}
