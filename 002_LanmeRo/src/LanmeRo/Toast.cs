using System;
using UnityEngine;
namespace LanmeRo {
    public class Toast {
        public Toast() {
        }

        /// <summary>
        /// Shows a short native Android toast; it relies on the Android Java bridge.
        /// </summary>
        public static void ShowToast(string text) {
            var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            try  {
                var activityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
                var toastClass = new AndroidJavaClass("android.widget.Toast");
                // makeText and show must run on the Android UI thread, so the toast is built
                // inside a runnable posted there.
                activityContext.Call("runOnUiThread", new object[1] { new AndroidJavaRunnable(() => {
                    var toast = toastClass.CallStatic<AndroidJavaObject>("makeText", new object[3] { activityContext, text, toastClass.GetStatic<int>("LENGTH_SHORT") });
                    toast.Call("show", new object[0]);
                }) });
            }
            finally {
                if(playerClass != null) {
                    ((IDisposable)playerClass).Dispose();
                }
            }
        }
    }
}
