// Stand-in for MonkeyCache.FileStore: a file cache with expiry in the app's data folder on the stand-in
// device, one JSON file a key, under a folder named by Barrel.ApplicationId.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        private readonly string _folder;

        private Barrel(string folder) => _folder = folder;

        public static string ApplicationId { get; set; }

        /// <summary>
        /// Each read of Current builds a new Barrel in this stub, whereas MonkeyCache hands out one
        /// shared instance; entries still match up because every instance uses the same folder.
        /// </summary>
        public static IBarrel Current => new Barrel(Path.Combine(
            global::Android.App.Application.Context.ApplicationInfo.DataDir, "cache",
            ApplicationId ?? throw new InvalidOperationException("Barrel.ApplicationId must be set first."), "MonkeyCacheFS"));

        public bool Exists(string key) => File.Exists(PathOf(key));

        public bool IsExpired(string key) => Read(key).ExpiresAt < DateTime.UtcNow;

        public T Get<T>(string key) => Exists(key) ? JsonConvert.DeserializeObject<T>(Read(key).Contents) : default;

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            Directory.CreateDirectory(_folder);
            var entry = new Entry { ExpiresAt = DateTime.UtcNow + expireIn, Contents = JsonConvert.SerializeObject(data) };
            File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
        }

        private Entry Read(string key) => JsonConvert.DeserializeObject<Entry>(File.ReadAllText(PathOf(key)));

        private string PathOf(string key) =>
            Path.Combine(_folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".json");

        private class Entry
        {
            public DateTime ExpiresAt { get; set; }
            public string Contents { get; set; }
        }
    }
}
