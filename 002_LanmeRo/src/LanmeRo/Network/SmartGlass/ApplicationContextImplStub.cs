/*
 * A context for platforms other than Android, where every lifecycle call does nothing and the
 * configuration is ignored.
 */
namespace LanmeRo.Network.SmartGlass
{
    public class ApplicationContextImplStub : ApplicationContextImpl
    {
        public void onInitialize(string configuration)
        {
        }

        public void onSuspend()
        {
        }

        public void onResume()
        {
        }

        public void onUninitialize()
        {
        }
    }
}
