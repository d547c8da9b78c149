/*
 * Registers the device for push notifications and logs notification clicks. Start hooks the plugin
 * Manager's registration and click events and then initializes it, and OnDestroy unhooks them.
 * When a registration id arrives, a query URL is built on RegistrationUrl from the device id, IP
 * address, and the Java default language and time zone, plus the id under a provider-specific key.
 * A coroutine then waits for that request and logs the outcome.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UTNotifications;

internal class NotificationManager : MonoBehaviour {
    private const string BADGE_RESET_SENT = "badgeResetSent";

    /// <summary>
    /// The registration server's address; the start and tests point it at the stand-in
    /// (online-config.json's "registrationUrl", read by OnlineEngine).
    /// </summary>
    public static string RegistrationUrl = "https://gamecfg-mob.example/profile/";

    /// <summary>
    /// Parameters are appended in a fixed order: action, productid, deviceuid, forwarded_for, lang,
    /// timezone, then the token. For example, language "en" and time zone "Europe/Paris" add
    /// "&amp;lang=en&amp;timezone=Europe/Paris".
    /// </summary>
    private void OnSendRegistrationId(string providerName, string registrationId) {
        Debug.Log("### OnSendRegistrationId " + providerName + ", " + registrationId);
        var deviceId = UbimobileToolkit.instance.valdemexDeviceUniqueId();
        var url = RegistrationUrl + "?action=register";
        url += "&productid=632";
        url += "&deviceuid=" + deviceId;
        url += "&forwarded_for=" + Network.player.ipAddress;
        // In debug builds the device id is also written to a file in persistent data. WriteToFile
        // uses File.CreateText, which overwrites the file, so only the latest id is kept.
        if(Debug.isDebugBuild) {
            WriteToFile("udid: " + deviceId);
        }
        // The Java class handles are disposed by using blocks, so they are released even if a
        // Java call throws.
        using(var localeClass = new AndroidJavaClass("java.util.Locale")) {
            var language = localeClass.CallStatic<AndroidJavaObject>("getDefault").Call<string>("getLanguage");
            Debug.Log("lang:" + language);
            url += "&lang=" + language;
        }
        using(var timeZoneClass = new AndroidJavaClass("java.util.TimeZone")) {
            var timeZone = timeZoneClass.CallStatic<AndroidJavaObject>("getDefault").Call<string>("getID");
            Debug.Log("timezone:" + timeZone);
            url += "&timezone=" + timeZone;
        }
        // Only the GooglePlay and iOS providers map to a token key. Any other provider returns
        // before a request is created.
        if(providerName == "GooglePlay") {
            url += "&gcm_regid=" + registrationId;
        } else if(providerName == "iOS") {
            url += "&devicetoken=" + registrationId;
        } else {
            Debug.LogError("TODO: PNs for Amazon");
            return;
        }
        var request = new WWW(url);
        Debug.Log("Sending UDID " + deviceId + " to Houston!");
        // The WWW request starts when it is constructed, and the coroutine only waits for it to
        // finish.
        this.StartCoroutine(this.WaitForHoustonRegistration(request));
    }

    private IEnumerator WaitForHoustonRegistration(WWW www) {
        yield return www;
        if(www.error != null) {
            Debug.LogError("Failed to register device to Houston for PN (" + www.error + ")");
        } else {
            Debug.Log("Device registered for PN!!!");
        }
        // The request is disposed after either branch, once its result has been logged.
        www.Dispose();
    }

    private void OnNotificationClicked(ReceivedNotification notification) {
        Debug.Log("### Notification clicked! text: " + notification.text);
        Statistics.PushNotificationLaunch(notification.id, notification.title);
    }

    private void Start() {
        Manager.Instance.OnSendRegistrationId += this.OnSendRegistrationId;
        Manager.Instance.OnNotificationClicked += this.OnNotificationClicked;
        // Both handlers are subscribed before Initialize runs, so they are already attached by the
        // time the plugin starts.
        var initialized = Manager.Instance.Initialize(false, 0, false);
        Debug.Log("### Notification initialize -> " + initialized);
    }

    private void OnDestroy() {
        Manager.Instance.OnSendRegistrationId -= this.OnSendRegistrationId;
        Manager.Instance.OnNotificationClicked -= this.OnNotificationClicked;
    }

    public static void WriteToFile(string data) {
        var writer = File.CreateText(Application.persistentDataPath + "/deviceIDs.txt");
        writer.WriteLine(data);
        writer.Close();
    }
}
