// Stand-in for Firebase Storage: objects are files in a local folder, served to HttpClient over 127.0.0.1.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Firebase.Storage
{
    public class FirebaseStorageOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }
        /// <summary>
        /// This stub never reads it; in the real library it decides whether cancelling an upload
        /// throws.
        /// </summary>
        public bool ThrowOnCancel { get; set; }
    }

    public class FirebaseStorageException : Exception
    {
        public FirebaseStorageException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A bucket is the folder ELRIBEX_STORAGE_DIR/bucket (default under local app data).
    /// </summary>
    public class FirebaseStorage
    {
        internal static string Root => Environment.GetEnvironmentVariable("ELRIBEX_STORAGE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ELRIBEX", "storage");

        public FirebaseStorage(string bucket, FirebaseStorageOptions options)
        {
            Bucket = bucket;
            Options = options;
        }

        internal string Bucket { get; }
        internal FirebaseStorageOptions Options { get; }

        public FirebaseStorageReference Child(string name) => new FirebaseStorageReference(this, [Bucket]).Child(name);
    }

    public class FirebaseStorageReference
    {
        private readonly FirebaseStorage storage;
        private readonly string[] segments;

        internal FirebaseStorageReference(FirebaseStorage storage, string[] segments)
        {
            this.storage = storage;
            this.segments = segments;
        }

        public FirebaseStorageReference Child(string name)
        {
            var parts = (name ?? string.Empty).Split('/', '\\', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Any(p => p == "." || p == ".." || p.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                throw new ArgumentException($"Invalid storage path segment '{name}'", nameof(name));

            return new(storage, [.. segments, .. parts]);
        }

        private string FilePath => Path.Combine([FirebaseStorage.Root, .. segments]);

        /// <summary>Every call needs a token from the options' factory, as the real service does.</summary>
        private async Task Authorize()
        {
            string token;
            try
            {
                // Here a missing factory or an empty token throws. The real library then sends the
                // request without an authorization header and leaves the decision to the bucket's
                // rules.
                token = storage.Options?.AuthTokenAsyncFactory is { } factory ? await factory() : null;
            }
            catch (Exception ex)
            {
                throw new FirebaseStorageException("Not authorized: getting the auth token failed", ex);
            }

            if (string.IsNullOrEmpty(token))
                throw new FirebaseStorageException("Not authorized: no auth token", new HttpRequestException("Unauthorized", null, HttpStatusCode.Unauthorized));
        }

        private static FirebaseStorageException NotFound(string path) =>
            new($"Object not found: {path}", new HttpRequestException("Not Found", null, HttpStatusCode.NotFound));

        private string ObjectName => string.Join('/', segments);

        public async Task<string> GetDownloadUrlAsync()
        {
            await Authorize();
            if (!File.Exists(FilePath))
                throw NotFound(ObjectName);

            // The real library returns an https download address from the Firebase Storage
            // service; this stub returns a loopback address served by FileServer.
            return FileServer.UrlFor(segments);
        }

        /// <summary>
        /// This stub copies the stream to a local file. The real PutAsync uploads over HTTP and
        /// returns an awaitable task that reports progress.
        /// </summary>
        public async Task PutAsync(Stream stream)
        {
            await Authorize();
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // Written beside the target first, so a failed upload leaves the old object whole.
            var temp = path + ".part";
            using (var file = File.Create(temp))
                await stream.CopyToAsync(file);
            File.Move(temp, path, true);
        }

        public async Task DeleteAsync()
        {
            await Authorize();
            if (!File.Exists(FilePath))
                throw NotFound(ObjectName);

            File.Delete(FilePath);
        }
    }

    /// <summary>
    /// HttpClient cannot read file:// addresses, so download URLs point at this small GET-only
    /// server on 127.0.0.1; a random key in each URL keeps other local programs out.
    /// </summary>
    internal static class FileServer
    {
        private static readonly string key = Guid.NewGuid().ToString("N");
        private static readonly Lazy<int> port = new(Start);

        internal static string UrlFor(string[] segments) =>
            $"http://127.0.0.1:{port.Value}/{key}/{string.Join('/', segments.Select(Uri.EscapeDataString))}";

        private static int Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var request = (await reader.ReadLineAsync() ?? string.Empty).Split(' ');
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }

                    var parts = request.Length > 1 ? request[1].Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries) : [];
                    var names = parts.Skip(1).Select(Uri.UnescapeDataString).ToArray();
                    var path = names.Length > 0 ? Path.GetFullPath(Path.Combine([FirebaseStorage.Root, .. names])) : null;
                    var rootPrefix = Path.GetFullPath(FirebaseStorage.Root) + Path.DirectorySeparatorChar;

                    byte[] body = null;
                    if (request[0] == "GET" && parts.Length > 0 && parts[0] == key && path is not null
                        && path.StartsWith(rootPrefix, StringComparison.Ordinal) && File.Exists(path))
                        body = await File.ReadAllBytesAsync(path);

                    var head = body is null
                        ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                        : $"HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                    if (body is not null)
                        await stream.WriteAsync(body);
                }
                catch (IOException)
                {
                    // The client went away; nothing to answer.
                }
            }
        }
    }
}
