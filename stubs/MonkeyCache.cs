// Stand-in for MonkeyCache: the cache interface.
using System;

namespace MonkeyCache
{
    public interface IBarrel
    {
        bool Exists(string key);
        bool IsExpired(string key);
        T Get<T>(string key);
        void Add<T>(string key, T data, TimeSpan expireIn);
    }
}
