// Stand-in for the Unity engine's Application, SystemLanguage, Time, Screen,
// SleepTimeout, Resources, TextAsset, Debug (to stderr; stdout belongs to the app's screen) and
// PlayerPrefs (kept in a text file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Arabic = 1, Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22,
        Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34
    }

    public static class Application
    {
        /// <summary>Not an engine member: set by Quit for the start to see.</summary>
        public static bool QuitRequested { get; set; }

        public static void Quit() => QuitRequested = true;

        /// <summary>Read from the LANG environment variable on every call.</summary>
        public static SystemLanguage systemLanguage =>
            ((Environment.GetEnvironmentVariable("LANG") ?? "") + "  ").Substring(0, 2).ToLowerInvariant() switch
            {
                "fr" => SystemLanguage.French, "de" => SystemLanguage.German, "it" => SystemLanguage.Italian,
                "pt" => SystemLanguage.Portuguese, "es" => SystemLanguage.Spanish, "ar" => SystemLanguage.Arabic,
                "zh" => SystemLanguage.Chinese, "ja" => SystemLanguage.Japanese, "ko" => SystemLanguage.Korean,
                "ru" => SystemLanguage.Russian, _ => SystemLanguage.English,
            };

        /// <summary>$SNAPCRYPT_DATA if set, else the user's local application data folder + SnapCrypt
        /// (./SnapCrypt when there is none).</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SNAPCRYPT_DATA");
                return string.IsNullOrEmpty(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SnapCrypt")
                    : dir;
            }
        }
    }

    /// <summary>frameCount counts the frames; realtimeSinceStartup is the wall clock.</summary>
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void BeginFrame() => frameCount++;
        internal static void Reset() => frameCount = 0;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }

        public byte[] bytes { get; }
        public string text => new StreamReader(new MemoryStream(bytes)).ReadToEnd();
    }

    public static class Resources
    {
        /// <summary>Only text assets: reads &lt;app folder&gt;/Resources/&lt;path&gt;.txt, null when missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file)) return null;
            return (T)(Object)new TextAsset(File.ReadAllBytes(file));
        }

        public static void UnloadUnusedAssets() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    /// <summary>Every Set rewrites PlayerPrefs.txt (lines of key and value, escaped, tab apart).</summary>
    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Read()
        {
            var prefs = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                    if (line.Split('\t') is var f && f.Length == 2) prefs[Uri.UnescapeDataString(f[0])] = Uri.UnescapeDataString(f[1]);
            return prefs;
        }

        // Values are kept as "i:123" or "s:text".
        static void Set(string key, char type, string value)
        {
            lock (s_Lock)
            {
                var prefs = Read();
                prefs[key] = type + ":" + value;
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllLines(FilePath, prefs.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
            }
        }

        static string Get(string key, char type)
        {
            lock (s_Lock)
                return Read().TryGetValue(key, out string v) && v[0] == type ? v.Substring(2) : null;
        }

        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");
        public static void Save() { }
    }
}
