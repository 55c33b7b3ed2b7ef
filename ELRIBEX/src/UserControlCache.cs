/*
 * Keeps WPF controls by key for a fixed time counted from their creation. Expired entries are
 * dropped on lookup and also swept at most once a minute during GetOrCreate calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Controls;

public class UserControlCache
{
    private readonly TimeSpan _cacheDuration;
    private readonly ConcurrentDictionary<string, (UserControl Control, DateTime ExpiresAt)> _cache = new();
    private readonly object _cleanupLock = new();
    private DateTime _lastCleanup = DateTime.Now;
    private readonly TimeSpan _cleanupInterval = TimeSpan.FromMinutes(1);

    public UserControlCache(TimeSpan cacheDuration)
        => _cacheDuration = cacheDuration;

    public T GetOrCreate<T>(string key, Func<T> createControl) where T : UserControl
    {
        // Null or empty keys bypass the cache and return null without calling the factory.
        if (string.IsNullOrEmpty(key))
            return default!;

        var now = DateTime.Now;

        // The sweep runs inline on the calling thread; calls 30 and 70 seconds after construction
        // sweep only on the second.
        if ((now - _lastCleanup) > _cleanupInterval)
        {
            CleanupExpiredItems(now);
            _lastCleanup = now;
        }

        if (_cache.TryGetValue(key, out var cachedItem))
        {
            if (now < cachedItem.ExpiresAt)
                return cachedItem.Control as T;

            _cache.TryRemove(key, out _);
        }

        var newControl = createControl();
        // Overwrites any entry for the key; hits never extend the expiry.
        _cache[key] = (newControl, now.Add(_cacheDuration));
        return newControl;
    }

    private void CleanupExpiredItems(DateTime now)
    {
        var expiredKeys = new List<string>();
        foreach (var kvp in _cache)
        {
            if (now >= kvp.Value.ExpiresAt)
                expiredKeys.Add(kvp.Key);
        }

        foreach (var key in expiredKeys)
            _cache.TryRemove(key, out _);
    }

    public void ClearCache() => _cache.Clear();
    public int CacheSize => _cache.Count;
}
