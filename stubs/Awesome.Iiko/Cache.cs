// Stand-in for the maker's Awesome.Iiko.Cache: values kept as JSON files in folder/region, so they outlive
// a restart; files older than the clean interval are dropped. CachedQueue<T> is a first-in first-out
// queue over such a cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Serilog;

namespace Awesome.Iiko.Cache
{
    public interface ICache<T>
    {
        // Ключи в порядке возрастания, без устаревших.
        IReadOnlyList<string> Keys { get; }
        void Set(string key, T value);
        bool TryRemove(string key, out T value);
    }

    public interface ICachedQueue<T>
    {
        void Enqueue(T item);
        bool TryDequeue(out T item);
    }

    public class CacheBuilder
    {
        private string _folderPath;
        private string _regionName;
        private ILogger _logger;
        private TimeSpan _cleanInterval = TimeSpan.MaxValue;

        public CacheBuilder SetFolderPath(string folderPath)
        {
            _folderPath = folderPath;
            return this;
        }

        public CacheBuilder SetRegionName(string regionName)
        {
            _regionName = regionName;
            return this;
        }

        public CacheBuilder SetLogger(ILogger logger)
        {
            _logger = logger;
            return this;
        }

        public CacheBuilder SetCleanInterval(TimeSpan cleanInterval)
        {
            _cleanInterval = cleanInterval;
            return this;
        }

        public ICache<T> GetCache<T>() => new FileCache<T>(Path.Combine(_folderPath, _regionName), _cleanInterval, _logger);
    }

    internal sealed class FileCache<T> : ICache<T>
    {
        private readonly string _directory;
        private readonly TimeSpan _cleanInterval;
        private readonly ILogger _logger;

        public FileCache(string directory, TimeSpan cleanInterval, ILogger logger)
        {
            _directory = Directory.CreateDirectory(directory).FullName;
            _cleanInterval = cleanInterval;
            _logger = logger;
        }

        public IReadOnlyList<string> Keys
        {
            get
            {
                var keys = new List<string>();
                foreach (var file in Directory.GetFiles(_directory, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (DateTime.UtcNow - File.GetLastWriteTimeUtc(file) > _cleanInterval)
                    {
                        File.Delete(file);
                        _logger?.Warning("Cache {Directory}: {File} dropped as out of date", _directory, Path.GetFileName(file));
                        continue;
                    }
                    keys.Add(Path.GetFileNameWithoutExtension(file));
                }
                return keys;
            }
        }

        public void Set(string key, T value) => File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(value));

        public bool TryRemove(string key, out T value)
        {
            value = default;
            try
            {
                var path = PathOf(key);
                var json = File.ReadAllText(path);
                File.Delete(path);
                value = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                _logger?.Error(e, "Cache {Directory}: {Key} not read", _directory, key);
                return false;
            }
        }

        private string PathOf(string key) => Path.Combine(_directory, key + ".json");
    }

    public class CachedQueue<T> : ICachedQueue<T>
    {
        private readonly ICache<T> _cache;
        private long _lastKey;

        public CachedQueue(ICache<T> cache)
        {
            _cache = cache;
        }

        public void Enqueue(T item)
        {
            lock (_cache)
            {
                _lastKey = Math.Max(_lastKey + 1, DateTime.UtcNow.Ticks);
                _cache.Set(_lastKey.ToString("D19"), item);
            }
        }

        public bool TryDequeue(out T item)
        {
            lock (_cache)
            {
                foreach (var key in _cache.Keys)
                {
                    if (_cache.TryRemove(key, out item))
                        return true;
                }
                item = default;
                return false;
            }
        }
    }
}
