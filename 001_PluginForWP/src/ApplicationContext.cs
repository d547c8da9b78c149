/*
 * Groups lifecycle calls, a popup and device queries; the bodies do nothing except
 * GetClientResolution returning null and IsWifiEnabled returning false.
 */
namespace PluginForWP
{
    public class ApplicationContext
    {
        public void Initialize(string configuration)
        {

        }

        public void Uninitialize()
        {

        }

        public static void ShowPopup(string message)
        {

        }

        public object GetClientResolution()
        {
            return null;
        }

        public static bool IsWifiEnabled()
        {
            return false;
        }
    }
}
