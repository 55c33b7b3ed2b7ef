using GarmeTo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ELRIBEX.Components.MRA_Backend
{
    /// <summary>Error codes of the MRA server (its "error_code" field; "ARTIST_NOT_FOUND" and the like map to Not_Found).</summary>
    public enum MRAErrorCodes
    {
        None,
        Unknown,
        Not_Found,
        Unauthorized,
        Not_Supporter,
        Bad_Request,
        Rate_Limited,
        Server_Error,
        Internet_Error,
    }

    /// <summary>The MRA server's reply envelope: { "success", "data", "error", "error_code" }.</summary>
    public class MRAAPIResponse
    {
        [JsonProperty("success")] public bool IsSuccess { get; set; }
        [JsonProperty("error")] public string ErrorMessage { get; set; }
        [JsonProperty("error_code")] public string ErrorCode { get; set; }
        [JsonProperty("data")] public JToken Data { get; set; }

        public MRAErrorCodes GetErrorCode() => MRA_API.ParseErrorCode(ErrorCode, IsSuccess);

        /// <summary>The payload as T, or default when there is none or it does not fit.</summary>
        public T GetData<T>()
        {
            try { return Data == null || Data.Type == JTokenType.Null ? default : Data.ToObject<T>(); }
            catch (Exception) { return default; }
        }
    }

    /// <summary>A reply of the MRA server with its payload already turned into T.</summary>
    public class MRAAPIResponse<T>
    {
        public bool IsSuccess { get; set; }
        public T Data { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }

        public MRAErrorCodes GetErrorCode() => MRA_API.ParseErrorCode(ErrorCode, IsSuccess);

        public static MRAAPIResponse<T> Success(T data) => new() { IsSuccess = true, Data = data };

        public static MRAAPIResponse<T> Error(MRAErrorCodes code, string message) =>
            new() { IsSuccess = false, ErrorCode = code.ToString(), ErrorMessage = message };
    }

    /// <summary>One page of a paged list; Next is the link to the following page (null on the last).</summary>
    public class Page<T>
    {
        [JsonProperty("items")] public System.Collections.Generic.List<T> Items { get; set; } = new();
        [JsonProperty("next")] public string Next { get; set; }
    }

    /// <summary>The client of the maker's MRA server (base address: <see cref="ServerLinksNew.BaseUrl"/>).</summary>
    public static partial class MRA_API
    {
        /// <summary>"NOT_FOUND", "artist_not_found", "Not_Found" → Not_Found; empty → None (or Unknown for a failed reply).</summary>
        public static MRAErrorCodes ParseErrorCode(string? code) => ParseErrorCode(code, true);

        public static MRAErrorCodes ParseErrorCode(string? code, bool isSuccess)
        {
            if (string.IsNullOrWhiteSpace(code))
                return isSuccess ? MRAErrorCodes.None : MRAErrorCodes.Unknown;
            if (Enum.TryParse<MRAErrorCodes>(code.Trim(), true, out var parsed) && !int.TryParse(code, out _))
                return parsed;
            var upper = code.ToUpperInvariant();
            if (upper.EndsWith("NOT_FOUND") || upper == "404") return MRAErrorCodes.Not_Found;
            if (upper.Contains("SUPPORTER") || upper.Contains("SUBSCRIPTION")) return MRAErrorCodes.Not_Supporter;
            if (upper.Contains("UNAUTHORIZED") || upper == "401" || upper == "403") return MRAErrorCodes.Unauthorized;
            if (upper.Contains("RATE") || upper == "429") return MRAErrorCodes.Rate_Limited;
            return MRAErrorCodes.Unknown;
        }

        /// <summary>
        /// GETs url (signed in: with the Firebase id token) and reads the reply envelope. Never throws: no connection
        /// gives Internet_Error, a reply that is not the envelope gives Server_Error (or the HTTP status's code).
        /// </summary>
        public static async Task<MRAAPIResponse<T>> GetAsync<T>(string url, Func<MRAAPIResponse, T> convert = null)
        {
            try
            {
                var resp = await (await url.GET().AttachMRAAuth()).SendAsync();
                // no reply at all (refused, unreachable, timed out) counts as no connection, like DNS failures
                if (resp.IsInternetError || (int)resp.StatusCode == 0)
                    return MRAAPIResponse<T>.Error(MRAErrorCodes.Internet_Error, "No connection to the MRA server.");
                var json = await resp.ReadAsync();
                MRAAPIResponse envelope = null;
                try { envelope = JsonConvert.DeserializeObject<MRAAPIResponse>(json ?? ""); } catch (JsonException) { }
                if (envelope == null)
                    return MRAAPIResponse<T>.Error(resp.IsSuccessStatusCode ? MRAErrorCodes.Server_Error : ParseErrorCode(((int)resp.StatusCode).ToString(), false),
                        $"MRA server replied {(int)resp.StatusCode}.");
                return new MRAAPIResponse<T>
                {
                    IsSuccess = envelope.IsSuccess,
                    ErrorCode = envelope.ErrorCode,
                    ErrorMessage = envelope.ErrorMessage,
                    Data = convert != null ? convert(envelope) : envelope.GetData<T>(),
                };
            }
            catch (Exception e)
            {
                Debugg.WriteLine($"[MRA_API] {url}: {e.Message}");
                return MRAAPIResponse<T>.Error(MRAErrorCodes.Unknown, e.Message);
            }
        }
    }
}

namespace ELRIBEX.Components.MRA_Backend
{
    /// <summary>Sources of plain lyrics (LyricsGetter.GetLyricsUnSynced).</summary>
    public enum LyricsAPI { Default, LewdHutao, LrcLib, MRA }

    /// <summary>Sources of synced lyrics (LyricsGetter.GetLyricsSynced).</summary>
    public enum SyncedLyricsAPI { LrcLib, MRA }
}
