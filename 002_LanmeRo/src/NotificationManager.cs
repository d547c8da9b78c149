using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UTNotifications;

/// <summary>
/// Receives the push registration id from UTNotifications, forwards it to the backend with device,
/// locale and time zone details, and records notification taps.
/// </summary>
internal class NotificationManager : MonoBehaviour {
    private const string BADGE_RESET_SENT = "badgeResetSent";

    /// <summary>
    /// The registration server's address; the start and tests point it at the stand-in
    /// (online-config.json's "registrationUrl", read by OnlineEngine).
    /// </summary>
    public static string RegistrationUrl = "https://gamecfg-mob.example/profile/";

    public NotificationManager() {
    }

    /// <summary>
    /// Only GooglePlay and iOS ids are sent; any other provider logs an error and returns before a
    /// request is made.
    /// </summary>
    private void OnSendRegistrationId(string providerName, string registrationId) {
        Debug.Log(string.Concat(string.Concat(string.Concat("### OnSendRegistrationId ", providerName), ", "), registrationId));
        var deviceId = UbimobileToolkit.instance.valdemexDeviceUniqueId();
        var url = RegistrationUrl + "?action=register";
        url = string.Concat(url, "&productid=632");
        url = string.Concat(string.Concat(url, "&deviceuid="), deviceId);
        url = string.Concat(string.Concat(url, "&forwarded_for="), Network.player.ipAddress);
        // In debug builds the device id is also written to a file, overwriting that file each
        // time.
        if(Debug.isDebugBuild) {
            WriteToFile(string.Concat("udid: ", deviceId));
        }
        // The Java class handles are disposed in finally blocks, so they are released even if a
        // Java call throws.
        var localeClass = new AndroidJavaClass("java.util.Locale");
        try  {
            var language = localeClass.CallStatic<AndroidJavaObject>("getDefault", new object[0]).Call<string>("getLanguage", new object[0]);
            Debug.Log(string.Concat("lang:", language));
            url = string.Concat(string.Concat(url, "&lang="), language);
        }
        finally {
            if(localeClass != null) {
                ((IDisposable)localeClass).Dispose();
            }
        }
        var timeZoneClass = new AndroidJavaClass("java.util.TimeZone");
        try  {
            var timeZone = timeZoneClass.CallStatic<AndroidJavaObject>("getDefault", new object[0]).Call<string>("getID", new object[0]);
            Debug.Log(string.Concat("timezone:", timeZone));
            url = string.Concat(string.Concat(url, "&timezone="), timeZone);
        }
        finally {
            if(timeZoneClass != null) {
                ((IDisposable)timeZoneClass).Dispose();
            }
        }
        // The query parameter name depends on the provider: gcm_regid for GooglePlay, devicetoken
        // for iOS.
        if(providerName == "GooglePlay") {
            url = string.Concat(string.Concat(url, "&gcm_regid="), registrationId);
        } else if(providerName == "iOS") {
            url = string.Concat(string.Concat(url, "&devicetoken="), registrationId);
        } else {
            Debug.LogError("TODO: PNs for Amazon");
            return;
        }
        var request = new WWW(url);
        Debug.Log(string.Concat(string.Concat("Sending UDID ", deviceId), " to Houston!"));
        this.StartCoroutine(this.WaitForHoustonRegistration(request));
    }

    /// <summary>
    /// Yields until the request finishes; a non-null error means the registration failed, and there
    /// is no retry.
    /// </summary>
    private IEnumerator WaitForHoustonRegistration(WWW www) {
        yield return www;
        if(www.error != null) {
            Debug.LogError(string.Concat(string.Concat("Failed to register device to Houston for PN (", www.error), ")"));
        } else {
            Debug.Log("Device registered for PN!!!");
        }
        www.Dispose();
    }

    private void OnNotificationClicked(ReceivedNotification notification) {
        Debug.Log(string.Concat("### Notification clicked! text: ", notification.text));
        Statistics.PushNotificationLaunch(notification.id, notification.title);
    }

    /// <summary>
    /// Handlers are attached before Initialize so that a registration id raised during
    /// initialisation is not missed.
    /// </summary>
    private void Start() {
        Manager.Instance.OnSendRegistrationId += new Manager.OnSendRegistrationIdHandler(this.OnSendRegistrationId);
        Manager.Instance.OnNotificationClicked += new Manager.OnNotificationClickedHandler(this.OnNotificationClicked);
        var initialized = Manager.Instance.Initialize(false, 0, false);
        Debug.Log(string.Concat("### Notification initialize -> ", initialized));
    }

    /// <summary>
    /// Detaches the same handlers that Start attached, so the manager does not call back into a
    /// destroyed object.
    /// </summary>
    private void OnDestroy() {
        Manager.Instance.OnSendRegistrationId -= new Manager.OnSendRegistrationIdHandler(this.OnSendRegistrationId);
        Manager.Instance.OnNotificationClicked -= new Manager.OnNotificationClickedHandler(this.OnNotificationClicked);
    }

    public static void WriteToFile(string data) {
        // File.CreateText truncates, so the file only ever holds the latest line.
        var writer = File.CreateText(string.Concat(Application.persistentDataPath, "/deviceIDs.txt"));
        writer.WriteLine(data);
        writer.Close();
    }
}
