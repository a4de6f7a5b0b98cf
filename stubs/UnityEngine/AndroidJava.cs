// Stand-in for the Android device behind Unity's AndroidJavaObject/Class/Proxy bridge. The phone is not
// rebuilt: the few Java objects the game asks for (the activity and its data dir, intents, chooser,
// FileProvider uri, java.io.File, Html.fromHtml, SoundPool, package features) answer plainly, and what the
// device was asked to do (a share, an e-mail, a sound) is recorded in AndroidDevice.Requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public static class AndroidDevice
    {
        /// <summary>What the device was asked to do, one line each, e.g. "startActivity ..." or "SoundPool.play 1".</summary>
        public static readonly List<string> Requests = new List<string>();
        public static event Action<string> OnRequest;
        internal static void Record(string s) { Requests.Add(s); Debug.Log("[device] " + s); OnRequest?.Invoke(s); }
        internal static AndroidJavaObject activity;
        /// <summary>System features the device has, e.g. "android.software.leanback" on a TV; a restart keeps them.</summary>
        public static readonly HashSet<string> Features = new HashSet<string>();
        internal static int nextSoundId = 1;
        public static void Reset() { Requests.Clear(); activity = null; nextSoundId = 1; }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly object[] ctorArgs;
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        internal string text;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            ctorArgs = args ?? new object[0];
            if (className == "java.io.File") text = (string)ctorArgs[0];
            if (className == "android.content.Intent" && ctorArgs.Length > 0) fields["action"] = ctorArgs[0];
            if (className == "android.media.SoundPool") AndroidDevice.Record("new SoundPool " + ctorArgs[0] + " streams");
        }
        /// <summary>
        /// Releases nothing here, where Unity's Dispose frees the JNI reference to the Java object.
        /// </summary>
        public void Dispose() { }
        public override string ToString() { return text ?? className; }

        /// <summary>
        /// Fields live in a C# dictionary, so an unknown field gives default(T), where Unity throws
        /// an AndroidJavaException.
        /// </summary>
        public T Get<T>(string field) { object v; return fields.TryGetValue(field, out v) ? (T)v : default(T); }
        public void Set<T>(string field, T val) { fields[field] = val; }
        public void Call(string method, params object[] args) { invoke(method, args); }
        public T Call<T>(string method, params object[] args) { return (T)invoke(method, args); }

        AndroidJavaProxy listener;

        string describe()
        {
            var parts = new List<string>();
            foreach (var kv in fields) parts.Add(kv.Key + "=" + (kv.Value is string[] a ? string.Join(",", a) : kv.Value));
            return className + "{" + string.Join("; ", parts) + "}";
        }

        object invoke(string m, object[] a)
        {
            switch (className + "." + m)
            {
                case "android.content.Intent.setType": fields["type"] = a[0]; return this;
                case "android.content.Intent.putExtra": fields[(string)a[0]] = a[1]; return this;
                case "android.content.Intent.addFlags": fields["flags"] = a[0]; return this;
                case "android.app.Activity.startActivity": AndroidDevice.Record("startActivity " + ((AndroidJavaObject)a[0]).describe()); return null;
                // Runs the runnable at once on the calling thread, where Android queues it for the
                // UI thread.
                case "android.app.Activity.runOnUiThread": ((AndroidJavaRunnable)a[0])(); return null;
                case "android.app.Activity.getApplicationInfo":
                    var info = new AndroidJavaObject("android.content.pm.ApplicationInfo");
                    info.fields["dataDir"] = Path.Combine(Application.persistentDataPath, "device-data");
                    Directory.CreateDirectory((string)info.fields["dataDir"]);
                    return info;
                case "android.app.Activity.getAssets": return new AndroidJavaObject("android.content.res.AssetManager");
                case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                case "android.content.pm.PackageManager.hasSystemFeature": return AndroidDevice.Features.Contains((string)a[0]);
                case "android.content.res.AssetManager.openFd":
                    return new AndroidJavaObject("android.content.res.AssetFileDescriptor") { text = (string)a[0] };
                case "android.content.res.AssetFileDescriptor.close": AndroidDevice.Record("close " + text); return null;
                case "java.io.File.toString": return text;
                case "android.media.SoundPool.setOnLoadCompleteListener": listener = (AndroidJavaProxy)a[0]; return null;
                case "android.media.SoundPool.load":
                    int id = AndroidDevice.nextSoundId++;
                    AndroidDevice.Record("SoundPool.load " + a[0] + " -> " + id);
                    // The load-complete listener is called before load returns the id, where
                    // Android loads asynchronously and calls back later.
                    listener?.Invoke("onLoadComplete", new object[] { this, id, 0 });
                    return id;
                // Every play answers stream id 1, where Android gives a new stream id for each
                // play and 0 on failure.
                case "android.media.SoundPool.play": AndroidDevice.Record("SoundPool.play " + a[0]); return 1;
                case "android.media.SoundPool.unload": AndroidDevice.Record("SoundPool.unload " + a[0]); return true;
            }
            if (m == "toString") return ToString();
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + m);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string field)
        {
            if (className == "com.unity3d.player.UnityPlayer" && field == "currentActivity")
            {
                if (AndroidDevice.activity == null) AndroidDevice.activity = new AndroidJavaObject("android.app.Activity");
                return (T)(object)AndroidDevice.activity;
            }
            // Any other static field gives default(T), where Unity reads the Java field or throws.
            return default(T);
        }

        public T CallStatic<T>(string method, params object[] a)
        {
            switch (className + "." + method)
            {
                case "android.content.Intent.createChooser":
                    var chooser = new AndroidJavaObject("android.content.Intent", "android.intent.action.CHOOSER");
                    chooser.fields["title"] = a[1];
                    chooser.fields["intent"] = a[0].ToString();
                    var inner = (AndroidJavaObject)a[0];
                    // The wrapped intent's fields are copied onto the chooser, where Android keeps
                    // the wrapped intent as a single extra.
                    foreach (var kv in inner.fields) chooser.fields[kv.Key] = kv.Value;
                    return (T)(object)chooser;
                case "android.support.v4.content.FileProvider.getUriForFile":
                    return (T)(object)new AndroidJavaObject("android.net.Uri") { text = "content://" + a[1] + "/" + Path.GetFileName(a[2].ToString()) };
                case "android.text.Html.fromHtml":
                    return (T)(object)new AndroidJavaObject("android.text.Spanned") { text = (string)a[0] };
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + method);
        }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
        /// <summary>The device calls a Java interface method on the C# object by name.</summary>
        public virtual object Invoke(string methodName, object[] args)
        {
            var m = GetType().GetMethod(methodName);
            return m == null ? null : m.Invoke(this, args);
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }
}
