// Stand-in for Xamarin.Essentials and Xamarin.Essentials.Interfaces: platform start-up, version tracking
// and preferences, which persist as a file in the app's data folder on the stand-in device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Essentials
{
    using Xamarin.Essentials.Implementation;

    public static class Platform
    {
        /// <summary>The stand-in's preferences and version tracking find the app through Application.Context, so there is nothing to keep.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }

        /// <summary>Completes pending permission requests; the stand-in device grants without asking, so none are pending.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }

    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";

        /// <summary>Adds the running version to the versions this device has run.</summary>
        public static void Track()
        {
            var context = global::Android.App.Application.Context;
            var version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            var preferences = new PreferencesImplementation();
            var versions = preferences.Get(VersionsKey, "").Split('|', StringSplitOptions.RemoveEmptyEntries);
            if (!versions.Contains(version))
            {
                preferences.Set(VersionsKey, string.Join('|', versions.Append(version)));
            }
        }
    }
}

namespace Xamarin.Essentials.Interfaces
{
    public interface IPreferences
    {
        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        void Set(string key, string value);
        void Set(string key, bool value);
        void Set(string key, int value);
    }
}

namespace Xamarin.Essentials.Implementation
{
    using Xamarin.Essentials.Interfaces;

    public class PreferencesImplementation : IPreferences
    {
        private static readonly object Sync = new();

        private static string FilePath => Path.Combine(
            global::Android.App.Application.Context.ApplicationInfo.DataDir, "shared_prefs", "xamarin.essentials.json");

        public string Get(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;
        /// <summary>
        /// With a stored value that is not "True" or "False", bool.Parse throws a FormatException.
        /// Xamarin.Essentials instead stores typed values in Android SharedPreferences, while this
        /// stub stores every value as a string in a JSON file.
        /// </summary>
        public bool Get(string key, bool defaultValue) => Read().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        public int Get(string key, int defaultValue) => Read().TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        public void Set(string key, string value) => Write(key, value);
        public void Set(string key, bool value) => Write(key, value.ToString());
        public void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        private static Dictionary<string, string> Read()
        {
            lock (Sync)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Every Set rewrites the whole file under the lock, and a null string removes the key.
        /// </summary>
        private static void Write(string key, string value)
        {
            lock (Sync)
            {
                var values = Read();
                if (value == null) values.Remove(key); else values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
