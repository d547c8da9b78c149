// Stand-in for the Unity engine's Application, PlayerPrefs, Resources and Input: plain desktop versions; the start and tests set the data folder and feed the input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        private static string _dataFolder = Path.Combine(Environment.CurrentDirectory, "data");

        // The one data folder that the start (or a test) sets; the app's folders are under it.
        public static string dataFolder
        {
            get { return _dataFolder; }
            set { _dataFolder = Path.GetFullPath(value); PlayerPrefs.Reload(); }
        }

        /// <summary>
        /// A settable field here, LinuxPlayer unless set, where Unity reports the platform it runs
        /// on; isEditor is always false.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get { return false; } }
        public static string version = "1.0";
        public static int targetFrameRate = 30;
        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.Name.StartsWith("zh"))
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                var english = new CultureInfo(culture.TwoLetterISOLanguageName).EnglishName.Split(' ')[0];
                return Enum.TryParse(english, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static NetworkReachability internetReachability
        {
            get
            {
                return NetworkInterface.GetIsNetworkAvailable() || NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up)
                    ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        /// <summary>
        /// Only logs the URL; Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            PlayerLoop.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            PlayerLoop.QuitRequested = true;
        }

        // The renderer is not here: the screenshot is a blank PNG of the screen's size, under persistentDataPath as on a phone.
        public static void CaptureScreenshot(string filename)
        {
            var path = Path.Combine(persistentDataPath, filename.TrimStart('/'));
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false).EncodeToPNG());
        }

        private static string Folder(string name)
        {
            var path = Path.Combine(_dataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a JSON file under dataFolder, read on first use and written only by Save
        /// (which Quit calls); Unity keeps them in a platform store such as the registry or a
        /// plist.
        /// </summary>
        private static Dictionary<string, JsonElement> _values;

        private static string FilePath { get { return Path.Combine(Application.dataFolder, "PlayerPrefs.json"); } }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return _values;
            }
        }

        internal static void Reload() { _values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetFloat(string key, float value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.dataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    // The app's art is not in the tree: every asset loads as a blank placeholder of the asked type.
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Texture2D)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// Always returns a fresh blank asset, never null, so a missing path cannot be told apart
        /// as it can in Unity, where Load gives null; a load without a type gives a Texture2D.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(Sprite))
                return new Sprite { name = Path.GetFileName(path) };
            return new Texture2D(4, 4) { name = Path.GetFileName(path) };
        }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323 }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    public struct AccelerationEvent
    {
        public Vector3 acceleration;
        public float deltaTime;
    }

    // The phone's screen and sensors are a device: the start or a test feeds keys, touches and acceleration, each seen during the next frame.
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly List<KeyCode> PendingDown = new List<KeyCode>();
        private static readonly List<AccelerationEvent> PendingAcceleration = new List<AccelerationEvent>();
        private static Touch[] _touches = new Touch[0];
        private static AccelerationEvent[] _accelerationEvents = new AccelerationEvent[0];

        /// <summary>
        /// Settable fields here, where Unity's are read-only; NextFrame overwrites acceleration
        /// with the last value fed during the frame.
        /// </summary>
        public static Vector3 acceleration;
        public static DeviceOrientation deviceOrientation = DeviceOrientation.Portrait;

        public static void PressKey(KeyCode key) { lock (PendingDown) PendingDown.Add(key); }
        public static void ReleaseKey(KeyCode key) { lock (PendingDown) Held.Remove(key); }
        public static void SetTouches(params Touch[] touches) { _touches = touches; }
        public static void AddAcceleration(Vector3 value)
        {
            lock (PendingAcceleration)
                PendingAcceleration.Add(new AccelerationEvent { acceleration = value, deltaTime = Time.deltaTime });
        }

        internal static void NextFrame()
        {
            lock (PendingDown)
            {
                Down.Clear();
                Down.UnionWith(PendingDown);
                Held.UnionWith(PendingDown);
                PendingDown.Clear();
            }
            lock (PendingAcceleration)
            {
                _accelerationEvents = PendingAcceleration.ToArray();
                PendingAcceleration.Clear();
                if (_accelerationEvents.Length > 0)
                    acceleration = _accelerationEvents[_accelerationEvents.Length - 1].acceleration;
            }
        }

        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        /// <summary>
        /// Names are parsed as KeyCode members, case ignored; an unknown name gives false rather
        /// than Unity's ArgumentException, and Unity's spaced names such as "left shift" are not
        /// recognised.
        /// </summary>
        public static bool GetKey(string name) { return Enum.TryParse(name, true, out KeyCode key) && GetKey(key); }
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
        public static bool GetMouseButton(int button) { return Held.Contains(KeyCode.Mouse0 + button); }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch[] touches { get { return _touches; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static AccelerationEvent[] accelerationEvents { get { return _accelerationEvents; } }
    }
}
