/*
 * Sends analytics events to the analytics endpoint as one JSON POST. Callers build EventData
 * items, optionally collected in a PostData, and every path ends in _PostAsync(PostData), which
 * reports whether the server returned a success status. The Post overloads run that work on the
 * thread pool and drop the result, while the PostAsync overloads return it.
 */
using GarmeTo;
using ELRIBEX.Components.MRA_Backend;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ELRIBEX.Components.firebase;

public static class Analytics
{
    private static string ClientId()
    {
        // A deterministic hash is used so this client id stays the same across runs for the same user.
        var guid = MRA.Data.IdentifierGuid;
        var userId = UserId();

        // The two hashes are joined by a dot. With no signed-in user, the second part is
        // StableHash(""), which is -2128831035.
        return string.Join(".", StableHash(guid.ToString()), StableHash(userId));
    }

    private static int StableHash(string value)
    {
        unchecked
        {
            // This is an FNV-1a style hash over UTF-16 chars. Because of unchecked, the multiply
            // wraps instead of throwing, and unlike string.GetHashCode the result is the same in
            // every run.
            int hash = (int)2166136261;
            foreach (var c in value)
                hash = (hash ^ c) * 16777619;
            return hash;
        }
    }

    private static string UserId()
    {
        var client = FirebaseControl.Instance;
        if (client is null)
            return "";

        // An empty string, not null, stands for no user, so user_id is sent as "" when the user is
        // signed out.
        return client.Client?.User?.Uid ?? "";
    }

    public static void Post(PostData postData)
    {
        // The bool result is dropped. _PostAsync(PostData) turns every exception into false.
        _ = Task.Run(() => PostAsync(postData));
    }

    public static async Task<bool> PostAsync(PostData postData)
    {
        return await _PostAsync(postData);
    }

    public static void Post(params EventData[] parameters)
    {
        _ = Task.Run(() => PostAsync(parameters));
    }

    public static void Post(IEnumerable<EventData> parameters)
    {
        _ = Task.Run(() => _PostAsync(parameters));
    }

    public static async Task<bool> PostAsync(params EventData[] parameters)
    {
        return await _PostAsync(parameters);
    }

    public static async Task<bool> PostAsync(IEnumerable<EventData> parameters)
    {
        return await _PostAsync(parameters);
    }

    private static async Task<bool> _PostAsync(IEnumerable<EventData> parameters)
    {
        // Client and user ids are computed at send time, and the events are copied into a new
        // list.
        return await _PostAsync(new PostData
        {
            ClientId = ClientId(),
            UserId = UserId(),

            Events = [.. parameters],
        });
    }

    private static async Task<bool> _PostAsync(PostData postData)
    {
        DorrolixHttpClient? client = null;
        try
        {
            client = new DorrolixHttpClient();

            var json = JsonConvert.SerializeObject(postData);
            // No media type is given, so StringContent sends the body as text/plain with UTF-8.
            var content = new StringContent(json);

            var response = await client
                .GetHttpClient()
                .PostAsync(ServerLinksNew.Analytics(), content);

            // Any exception, including a network failure, falls through to return false, and the
            // client wrapper is disposed in both cases.
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {

        }
        finally
        {
            client?.Dispose();
        }

        return false;
    }

    public struct EventData
    {
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("params")]
        public Dictionary<string, object>? Parameters;

        private EventData(string name, Dictionary<string, object>? parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public static EventData New(string name, params (string key, object value)[] parameters)
        {
            var _parameters = new Dictionary<string, object>();
            foreach (var (key, value) in parameters)
            {
                // Assigning through the indexer keeps the last value for a repeated key, so
                // ("a",1),("a",2) gives {"a":2}. With no pairs the result is an empty dictionary,
                // not null.
                _parameters[key] = value;
            }

            return new EventData(name, _parameters);
        }
    }

    public class PostData
    {
        [JsonProperty("client_id")]
        public string? ClientId;

        [JsonProperty("user_id")]
        public string? UserId;

        [JsonProperty("events")]
        public List<EventData>? Events;

        public static PostData New()
        {
            return new PostData()
            {
                ClientId = Analytics.ClientId(),
                UserId = Analytics.UserId(),
            };
        }

        public PostData Add(EventData data)
        {
            // PostData.New leaves Events null, so the first Add creates the list. Returning this
            // lets Add calls be chained.
            Events ??= [];
            Events.Add(data);

            return this;
        }

        public PostData Add(string name, params (string key, object value)[] parameters)
        {
            return Add(EventData.New(name, parameters));
        }
    }
}
