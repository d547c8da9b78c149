// Stand-in for the Unity engine's bridge to the phone's Java side (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable, AndroidJNIHelper): the few Java members the app reaches off a phone answer with local equivalents or a log line; any other class or member throws, as a missing one would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        // Keyed by Java class name + "." + member (method or field); the object is the one called on.
        private static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> _members = new Dictionary<string, Func<AndroidJavaObject, object[], object>>
        {
            { "com.unity3d.player.UnityPlayer.currentActivity", (o, a) => new AndroidJavaObject("android.app.Activity") },
            { "android.app.Activity.runOnUiThread", (o, a) => { ((AndroidJavaRunnable)a[0])(); return null; } },
            { "android.app.Activity.startActivity", (o, a) => Log("startActivity " + a[0]) },
            { "android.app.Activity.moveTaskToBack", (o, a) => { Log("moveTaskToBack"); return true; } },
            { "android.widget.Toast.LENGTH_SHORT", (o, a) => 0 },
            { "android.widget.Toast.makeText", (o, a) => new AndroidJavaObject("android.widget.Toast", a[1]) },
            { "android.widget.Toast.show", (o, a) => Log("Toast " + o._value) },
            { "android.content.Intent.ACTION_SEND", (o, a) => "android.intent.action.SEND" },
            { "android.content.Intent.EXTRA_STREAM", (o, a) => "android.intent.extra.STREAM" },
            { "android.content.Intent.setAction", Describe },
            { "android.content.Intent.putExtra", Describe },
            { "android.content.Intent.setType", Describe },
            { "android.content.Intent.createChooser", (o, a) => a[0] },
            { "android.net.Uri.parse", (o, a) => new AndroidJavaObject("android.net.Uri", a[0]) },
            { "android.os.Environment.DIRECTORY_PICTURES", (o, a) => "Pictures" },
            { "android.os.Environment.getExternalStoragePublicDirectory", (o, a) => new AndroidJavaObject("java.io.File", Path.Combine(Application.dataFolder, (string)a[0])) },
            { "java.io.File.getAbsolutePath", (o, a) => o._value },
            { "com.valdemex.jd.refreshgallery.Gallery.refresh", (o, a) => Log("Gallery.refresh " + a[1]) },
            { "com.valdemex.jd.locale.LocaleInfo.getLanguage", (o, a) => Language() },
            { "com.valdemex.jd.locale.LocaleInfo.getCountry", (o, a) => Country() },
            { "java.util.Locale.getDefault", (o, a) => new AndroidJavaObject("java.util.Locale") },
            { "java.util.Locale.getLanguage", (o, a) => Language() },
            { "java.util.TimeZone.getDefault", (o, a) => new AndroidJavaObject("java.util.TimeZone") },
            { "java.util.TimeZone.getID", (o, a) => TimeZoneInfo.Local.Id },
        };

        private readonly string _className;
        private object _value;

        /// <summary>
        /// Only the first argument is kept, as the object's value, where Unity passes all of them
        /// to the Java constructor; a class missing from the table throws a plain Exception, where
        /// Unity throws AndroidJavaException.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (!_members.Keys.Any(k => k.StartsWith(className + ".")))
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            _className = className;
            _value = args.Length > 0 ? args[0] : null;
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        /// <summary>
        /// Static and instance calls share one lookup, so they are not told apart, unlike Unity,
        /// which calls a static member of the class.
        /// </summary>
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        public T Get<T>(string fieldName) { return (T)Invoke(fieldName, new object[0]); }
        public T GetStatic<T>(string fieldName) { return (T)Invoke(fieldName, new object[0]); }

        // No JNI reference stands behind these objects.
        public IntPtr GetRawObject() { return IntPtr.Zero; }

        /// <summary>
        /// Releases nothing here; Unity's Dispose frees the Java reference.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() { return _value == null ? _className : _value.ToString(); }

        /// <summary>
        /// A missing member also throws a plain Exception rather than AndroidJavaException.
        /// </summary>
        private object Invoke(string member, object[] args)
        {
            Func<AndroidJavaObject, object[], object> answer;
            if (!_members.TryGetValue(_className + "." + member, out answer))
                throw new Exception("java.lang.NoSuchMethodError: " + _className + "." + member);
            return answer(this, args);
        }

        private static object Log(string message)
        {
            Debug.Log("[Java] " + message);
            return null;
        }

        // An intent keeps a readable account of its action, extras and type for the log.
        private static object Describe(AndroidJavaObject intent, object[] args)
        {
            intent._value = (intent._value + " " + string.Join(" ", args)).Trim();
            return intent;
        }

        // The machine's culture; with none set (the C locale) it reads as en-US.
        private static string Language()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            return culture.Name == "" ? "en" : culture.TwoLetterISOLanguageName;
        }

        private static string Country()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (culture.Name == "")
                return "US";
            return culture.Name.Contains("-") ? new RegionInfo(culture.Name).TwoLetterISORegionName : "";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public static class AndroidJNIHelper
    {
        /// <summary>
        /// Always throws, where Unity converts the JNI array to a C# array.
        /// </summary>
        public static T ConvertFromJNIArray<T>(IntPtr array)
        {
            throw new Exception("No JNI array in the stand-in");
        }
    }
}
