/*
 * The Android application context. onInitialize creates a Java application context object and
 * initializes it with the configuration and the current Unity activity. It keeps that object in
 * AppContextAndroid, which connections pass along when they open. Suspend and resume only log, and
 * uninitialize calls the static uninitialize of the Java class.
 */
using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class ApplicationContextImplAndroid  : ApplicationContextImpl
    {
        public ApplicationContextImplAndroid() : base()
        {
            AppContextAndroid = null;
        }

        /// <summary>
        /// This is null until onInitialize has run. ClientConnectionImplAndroid.open passes it to
        /// the Java connection, so initialization must come first.
        /// </summary>
        public AndroidJavaObject AppContextAndroid { get; private set; }

        public void onInitialize(string configuration)
        {
            // The using blocks release the Java references to UnityPlayer and the activity once
            // initialize returns. AppContextAndroid stays held.
            using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var context = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                AppContextAndroid = new AndroidJavaObject("com.valdemex.jd.phonescoring.smartglass.ApplicationContext");
                AppContextAndroid.Call("initialize", configuration, context);
            }
        }

        public void onSuspend()
        {
            Debug.Log("Calling onSuspend()");
        }

        public void onResume()
        {
            Debug.Log("Calling onResume()");
        }

        public void onUninitialize()
        {
            Debug.Log("Calling onUninitialize()");
            AppContextAndroid.CallStatic("uninitialize");
        }
    }
}
