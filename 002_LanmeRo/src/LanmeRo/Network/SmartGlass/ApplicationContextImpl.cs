namespace LanmeRo.Network.SmartGlass
{
    /// <summary>
    /// The platform side of ApplicationContext, told of each step of the app's life.
    /// </summary>
    public interface ApplicationContextImpl
    {
        void onInitialize(string configuration);

        void onSuspend();

        void onResume();

        void onUninitialize();
    }
}
