/*
 * Shows a short Android toast with the given text. It gets Unity's current activity and posts the
 * toast's creation and display onto that activity's UI thread.
 */
using UnityEngine;
namespace LanmeRo {
    public class Toast {
        public static void ShowToast(string text) {
            using(var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                var activityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
                var toastClass = new AndroidJavaClass("android.widget.Toast");
                // The toast is built inside the runnable, so makeText runs on the UI thread rather
                // than on the caller's thread.
                activityContext.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    var toast = toastClass.CallStatic<AndroidJavaObject>("makeText", activityContext, text, toastClass.GetStatic<int>("LENGTH_SHORT"));
                    toast.Call("show");
                }));
            }
        }
    }
}
