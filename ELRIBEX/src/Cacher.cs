/*
 * Memoizes the results of sync and async delegates in one process-wide dictionary, keyed by the
 * delegate's method and its arguments or by a key the caller gives. Every public overload passes
 * into CoreAsync or CoreSync. These first try a lock-free hit path; on a miss they insert an empty
 * placeholder entry and compute under that entry's one-slot semaphore, so concurrent callers for
 * one key run the delegate once. A CachePolicy sets the expiry when a value is stored and, for
 * sliding policies, on each hit. Each stored value adds an estimated size to a shared counter, and
 * going over the item or memory limit queues a background cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Wraps two expiry functions: one evaluated when an entry is created or a value is stored, and an
/// optional one whose result replaces the expiry on each cache hit.
/// </summary>
public sealed class CachePolicy
{
    private readonly Func<DateTime> _getExpiry;
    private readonly Func<DateTime>? _onAccess;

    private CachePolicy(Func<DateTime> getExpiry, Func<DateTime>? onAccess = null)
    {
        _getExpiry = getExpiry;
        _onAccess = onAccess;
    }

    /// <summary>
    /// An expiry of DateTime.MaxValue keeps a stored value valid until it is removed or evicted.
    /// </summary>
    public static readonly CachePolicy Permanent = new((Func<DateTime>)(() => DateTime.MaxValue));

    /// <summary>
    /// The duration counts from each InitialExpiry call, so with Fixed(10 min) a value stored 5
    /// minutes after its placeholder was created expires 10 minutes after being stored.
    /// </summary>
    public static CachePolicy Fixed(TimeSpan duration) =>
        new(() => DateTime.UtcNow.Add(duration));

    /// <summary>
    /// Each hit moves the expiry to now plus window, so with a 30-second window a value stays alive
    /// as long as it is read at least every 30 seconds.
    /// </summary>
    public static CachePolicy Sliding(TimeSpan window) =>
        new(() => DateTime.UtcNow.Add(window),
            onAccess: () => DateTime.UtcNow.Add(window));

    public static CachePolicy Custom(Func<DateTime> getExpiry, Func<DateTime>? onAccess = null)
        => new(getExpiry, onAccess);

    internal DateTime InitialExpiry() => _getExpiry();
    /// <summary>
    /// Returns null when no access function was given, which leaves the expiry unchanged on a hit.
    /// </summary>
    internal DateTime? SlideExpiry() => _onAccess?.Invoke();
}

public static class Cacher
{
    private const int MaxItems = 500;
    private const long MaxMemoryBytes = 100 * 1024 * 1024; // 100 MB
    private const int CleanupBatch = 50;

    /// <summary>
    /// Shared by every overload and by the string-key API; an entry with a null Value is a
    /// placeholder whose computation is running or has thrown.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CacheEntry> _cache = new();
    /// <summary>
    /// Kept as a sum of per-entry SizeBytes values from EstimateSize, so removing an entry can
    /// subtract exactly what it added.
    /// </summary>
    private static long _estimatedMemoryUsage;
    /// <summary>
    /// Set to 1 while a queued cleanup runs and 0 otherwise, so at most one cleanup is queued at a
    /// time.
    /// </summary>
    private static int _cleanupInProgress;

    private sealed class CacheEntry
    {
        public object? Value;
        public DateTime Expiration;
        public DateTime LastAccess;
        public long SizeBytes;
        /// <summary>
        /// Serializes computation for this key; callers that wait on it check the value again after
        /// acquiring it.
        /// </summary>
        public readonly SemaphoreSlim Lock;

        public CacheEntry(DateTime expiration)
        {
            Expiration = expiration;
            LastAccess = DateTime.UtcNow;
            Lock = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// A placeholder with a null Value and an expired value both count as absent.
        /// </summary>
        public bool HasValidValue => Value != null && Expiration > DateTime.UtcNow;
    }


    /// <summary>
    /// The policy of the current call, not the one in force when the value was stored, decides
    /// whether a hit slides the expiry.
    /// </summary>
    public static Task<T> Cached<T, A1, A2>(Func<A1, A2, Task<T>> func, A1 a1, A2 a2)
        => CoreAsync(BuildKey(func, a1, a2), () => func(a1, a2), CachePolicy.Permanent);

    public static Task<T> Cached<T, A1, A2>(Func<A1, A2, Task<T>> func, CachePolicy policy, A1 a1, A2 a2)
        => CoreAsync(BuildKey(func, a1, a2), () => func(a1, a2), policy);


    public static Task<T> Cached<T, A1>(Func<A1, Task<T>> func, A1 a1)
        => CoreAsync(BuildKey(func, a1), () => func(a1), CachePolicy.Permanent);

    public static Task<T> Cached<T, A1>(Func<A1, Task<T>> func, CachePolicy policy, A1 a1)
        => CoreAsync(BuildKey(func, a1), () => func(a1), policy);


    public static Task<T> Cached<T>(Func<Task<T>> func)
        => CoreAsync(BuildKey(func), func, CachePolicy.Permanent);

    public static Task<T> Cached<T>(Func<Task<T>> func, CachePolicy policy)
        => CoreAsync(BuildKey(func), func, policy);


    public static T Cached<T, A1, A2>(Func<A1, A2, T> func, A1 a1, A2 a2)
        => CoreSync(BuildKey(func, a1, a2), () => func(a1, a2), CachePolicy.Permanent);

    public static T Cached<T, A1, A2>(Func<A1, A2, T> func, CachePolicy policy, A1 a1, A2 a2)
        => CoreSync(BuildKey(func, a1, a2), () => func(a1, a2), policy);


    public static T Cached<T, A1>(Func<A1, T> func, A1 a1)
        => CoreSync(BuildKey(func, a1), () => func(a1), CachePolicy.Permanent);

    public static T Cached<T, A1>(Func<A1, T> func, CachePolicy policy, A1 a1)
        => CoreSync(BuildKey(func, a1), () => func(a1), policy);


    public static T Cached<T>(Func<T> func)
        => CoreSync(BuildKey(func), func, CachePolicy.Permanent);

    public static T Cached<T>(Func<T> func, CachePolicy policy)
        => CoreSync(BuildKey(func), func, policy);


    /// <summary>
    /// args only feed the key and func is called with none, so the caller must pass the values func
    /// closes over for distinct inputs to get distinct keys.
    /// </summary>
    public static Task<T> CachedAsync<T>(Func<Task<T>> func, params object[] args)
        => CoreAsync(BuildKey(func, args), func, CachePolicy.Permanent);

    public static Task<T> CachedAsync<T>(Func<Task<T>> func, CachePolicy policy, params object[] args)
        => CoreAsync(BuildKey(func, args), func, policy);


    public static T CachedSync<T>(Func<T> func, params object[] args)
        => CoreSync(BuildKey(func, args), func, CachePolicy.Permanent);

    public static T CachedSync<T>(Func<T> func, CachePolicy policy, params object[] args)
        => CoreSync(BuildKey(func, args), func, policy);


    /// <summary>
    /// The key is used as given and shares the dictionary with generated keys.
    /// </summary>
    public static Task<T> Cached<T>(string key, Func<Task<T>> func, CachePolicy? policy = null)
        => CoreAsync(key, func, policy ?? CachePolicy.Permanent);

    /// <summary>
    /// Refreshes LastAccess for LRU ordering but never slides the expiry; the cast throws if the
    /// stored value is not a T.
    /// </summary>
    public static bool TryGetCached<T>(string key, [NotNullWhen(true)] out T value)
    {
        if (_cache.TryGetValue(key, out var entry) && entry.HasValidValue)
        {
            entry.LastAccess = DateTime.UtcNow;
            value = (T)entry.Value!;
            return true;
        }

        value = default;
        return false;
    }


    /// <summary>
    /// The locks are left undisposed, so a thread still waiting on one finishes normally.
    /// </summary>
    public static void Clear()
    {
        // Going through RemoveKey subtracts each size, and the Clear and counter reset that follow
        // also drop entries added in the meantime.
        foreach (var key in _cache.Keys.ToList())
            RemoveKey(key);

        _cache.Clear();
        Interlocked.Exchange(ref _estimatedMemoryUsage, 0);
    }

    /// <summary>
    /// Matches an entry only when func refers to the same method and the args give the same
    /// ToString values as when the entry was stored.
    /// </summary>
    public static bool Remove(Delegate func, params object[] args)
        => RemoveKey(BuildKey(func, args));

    public static void ClearWhere(Predicate<string> match)
    {
        foreach (var key in _cache.Keys.Where(k => match(k)).ToList())
            RemoveKey(key);
    }

    public static CacheStats GetStats()
    {
        return new CacheStats
        {
            ItemCount = _cache.Count,
            EstimatedMemoryBytes = _estimatedMemoryUsage,
            MemoryLimitBytes = MaxMemoryBytes,
            ItemLimit = MaxItems
        };
    }


    private static async Task<T> CoreAsync<T>(string key, Func<Task<T>> invoke, CachePolicy policy)
    {
        // No semaphore is taken when a valid value is already present.
        if (_cache.TryGetValue(key, out var quick) && quick.HasValidValue)
        {
            quick.LastAccess = DateTime.UtcNow;
            if (policy.SlideExpiry() is DateTime extended)
                quick.Expiration = extended;

            return (T)quick.Value!;
        }

        // Inserts a placeholder with no value; its initial expiry is overwritten once a value is
        // stored.
        var entry = _cache.GetOrAdd(key,
            _ => new CacheEntry(policy.InitialExpiry()));

        await entry.Lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Another caller may have stored the value while this one waited, so the check is
            // repeated before computing.
            if (entry.HasValidValue)
            {
                entry.LastAccess = DateTime.UtcNow;

                if (policy.SlideExpiry() is DateTime extended)
                    entry.Expiration = extended;

                return (T)entry.Value!;
            }

            // If invoke throws, the exception propagates after the lock is released and the
            // placeholder stays without a value, so the next call computes again.
            var result = await invoke().ConfigureAwait(false);

            // Null and blank-string results are returned but not kept; removing the key means
            // every such call computes again.
            if (IsInvalidResult(result))
            {
                RemoveKey(key);
                return result;
            }

            entry.Value = result;
            // A replaced expired value's size is subtracted, so the memory estimate follows the
            // stored values.
            var size = EstimateSize(result);
            entry.Expiration = policy.InitialExpiry();
            entry.LastAccess = DateTime.UtcNow;

            // Remove, Clear or cleanup may have dropped the entry while it was computing. GetOrAdd
            // puts it back if the key is free; if another entry now owns the key, the result is
            // returned without being counted.
            if (!ReferenceEquals(_cache.GetOrAdd(key, entry), entry))
                return result;
            // Adds the new size minus the previous one; for example, replacing a 1024-byte
            // estimate with "abc" (30) adds -994.
            Interlocked.Add(ref _estimatedMemoryUsage, size - Interlocked.Exchange(ref entry.SizeBytes, size));
            ScheduleCleanup();
            return result;
        }
        finally
        {
            entry.Lock.Release();
        }
    }


    /// <summary>
    /// Follows the same steps as CoreAsync but blocks the thread on the semaphore and runs invoke
    /// synchronously.
    /// </summary>
    private static T CoreSync<T>(string key, Func<T> invoke, CachePolicy policy)
    {
        if (_cache.TryGetValue(key, out var quick) && quick.HasValidValue)
        {
            quick.LastAccess = DateTime.UtcNow;
            if (policy.SlideExpiry() is DateTime extended)
                quick.Expiration = extended;

            return (T)quick.Value!;
        }

        var entry = _cache.GetOrAdd(key,
            _ => new CacheEntry(policy.InitialExpiry()));

        entry.Lock.Wait();
        try
        {
            if (entry.HasValidValue)
            {
                entry.LastAccess = DateTime.UtcNow;

                if (policy.SlideExpiry() is DateTime extended)
                    entry.Expiration = extended;

                return (T)entry.Value!;
            }

            var result = invoke();

            if (IsInvalidResult(result))
            {
                RemoveKey(key);
                return result;
            }

            entry.Value = result;
            var size = EstimateSize(result);
            entry.Expiration = policy.InitialExpiry();
            entry.LastAccess = DateTime.UtcNow;

            if (!ReferenceEquals(_cache.GetOrAdd(key, entry), entry))
                return result;
            Interlocked.Add(ref _estimatedMemoryUsage, size - Interlocked.Exchange(ref entry.SizeBytes, size));
            ScheduleCleanup();
            return result;
        }
        finally
        {
            entry.Lock.Release();
        }
    }


    private static bool RemoveKey(string key)
    {
        if (_cache.TryRemove(key, out var removed))
        {
            // Exchanging SizeBytes to 0 subtracts the size once, so an entry later put back by a
            // running computation is counted again from 0.
            Interlocked.Add(ref _estimatedMemoryUsage, -Interlocked.Exchange(ref removed.SizeBytes, 0));
            return true;
        }
        return false;
    }

    private static void ScheduleCleanup()
    {
        // Cleanup is queued only when there are more than 500 entries or more than 100 MB
        // estimated.
        if (_cache.Count <= MaxItems && _estimatedMemoryUsage <= MaxMemoryBytes)
            return;

        // Only the caller that flips the flag from 0 to 1 queues work, and the flag is reset in
        // the finally so a failed cleanup does not block later ones.
        if (Interlocked.CompareExchange(ref _cleanupInProgress, 1, 0) != 0)
            return;

        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                RunCleanup();
            }
            finally
            {
                Interlocked.Exchange(ref _cleanupInProgress, 0);
            }
        });
    }

    private static void RunCleanup()
    {
        // remove expired
        var now = DateTime.UtcNow;

        // Only expired entries holding a value go, so a key whose computation is still running
        // keeps its entry.
        foreach (var key in _cache
            .Where(kv => kv.Value.Value != null && kv.Value.Expiration <= now)
            .Select(kv => kv.Key)
            .ToList())
        {
            RemoveKey(key);
        }

        if (_cache.Count <= MaxItems && _estimatedMemoryUsage <= MaxMemoryBytes)
            return;

        // LRU eviction
        foreach (var key in _cache
            .OrderBy(kv => kv.Value.LastAccess)
            .Take(CleanupBatch)
            .Select(kv => kv.Key)
            .ToList())
        {
            if (_cache.Count <= MaxItems && _estimatedMemoryUsage <= MaxMemoryBytes)
                break;

            RemoveKey(key);
        }
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsInvalidResult<T>(T? result)
    {
        // For non-nullable value types this check never matches, so a default such as 0 is cached.
        if (result is null) return true;

        if (result is string s && string.IsNullOrWhiteSpace(s))
            return true;

        return false;
    }

    private static long EstimateSize(object? obj)
    {
        // Rough byte counts with 24 bytes of overhead: "abc" gives 3*2+24=30, a 10-byte array 34,
        // an int[4] 4*8+24=56, and any other object 1024.
        return obj switch
        {
            string s => s.Length * 2 + 24, // UTF‑16
            byte[] b => b.Length + 24,
            Array arr => arr.Length * 8 + 24,

            _ => 1024
        };
    }

    /// <summary>
    /// Produces "TypeFullName.Method|arg1|arg2" with "null" for null args, so arguments with the
    /// same ToString result, such as distinct objects without an override, share a key.
    /// </summary>
    private static string BuildKey(Delegate func, params object[] args)
    {
        var sb = new StringBuilder(256);
        sb.Append(func.Method.DeclaringType?.FullName ?? "Unknown");
        sb.Append('.');
        sb.Append(func.Method.Name);

        foreach (var arg in args)
        {
            sb.Append('|');
            sb.Append(arg?.ToString() ?? "null");
        }

        return sb.ToString();
    }
    public sealed class CacheStats
    {
        public int ItemCount { get; init; }
        public long EstimatedMemoryBytes { get; init; }
        public long MemoryLimitBytes { get; init; }
        public int ItemLimit { get; init; }
    }
}
