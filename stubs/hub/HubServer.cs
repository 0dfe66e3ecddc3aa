// Stand-in for the model hub (Hugging Face) and the runtime's release page (GitHub releases of
// llama.cpp): serves a folder on 127.0.0.1, with every revision, size and SHA-256 computed from its
// files, so a replaced file is a new revision with new weights.
// Layout: FOLDER/OWNER/REPO/FILE for model repositories, FOLDER/OWNER/REPO/releases/TAG/ASSET for
// release assets. Usage: mono hub.exe FOLDER PORT
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace AITextRewriter.Stubs;

internal sealed class HubServer(string folder, int port) : IDisposable
{
    private readonly HttpListener listener = new();

    private static void Main(string[] args)
    {
        using var hub = new HubServer(Path.GetFullPath(args[0]), int.Parse(args[1]));
        hub.Start();
        Console.WriteLine($"Hub stand-in serving {args[0]} on http://127.0.0.1:{args[1]}");
        Thread.Sleep(Timeout.Infinite);
    }

    internal void Start()
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Answer(listener.GetContext()); }
                catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or IOException) { }
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose() => listener.Close();

    private void Answer(HttpListenerContext context)
    {
        string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        using HttpListenerResponse response = context.Response;
        if (parts.Length == 4 && parts[0] == "api" && parts[1] == "models")
        {
            // The model API: the revision is a hash over every file's name and SHA-256.
            string repository = Path.Combine(folder, parts[2], parts[3]);
            if (!Directory.Exists(repository)) { response.StatusCode = 404; return; }
            var siblings = Directory.GetFiles(repository, "*", SearchOption.AllDirectories).OrderBy(path => path, StringComparer.Ordinal)
                .Select(path => new { rfilename = path[(repository.Length + 1)..].Replace('\\', '/'), size = new FileInfo(path).Length, sha = Sha256(path) })
                .Select(file => new { file.rfilename, file.size, lfs = new { sha256 = file.sha, file.size } }).ToArray();
            using var sha1 = SHA1.Create();
            string revision = Hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", siblings.Select(file => file.rfilename + " " + file.lfs.sha256)))));
            Json(response, new { id = parts[2] + "/" + parts[3], sha = revision, siblings });
        }
        else if (parts.Length == 6 && parts[0] == "repos" && parts[3] == "releases" && parts[4] == "tags")
        {
            // The release API by tag: each asset with its size and a "sha256:" digest.
            string release = Path.Combine(folder, parts[1], parts[2], "releases", parts[5]);
            if (!Directory.Exists(release)) { response.StatusCode = 404; return; }
            string host = $"http://127.0.0.1:{port}/{parts[1]}/{parts[2]}/releases/download/{parts[5]}/";
            Json(response, new
            {
                tag_name = parts[5],
                assets = Directory.GetFiles(release).Select(path => new { name = Path.GetFileName(path), size = new FileInfo(path).Length, digest = "sha256:" + Sha256(path), browser_download_url = host + Path.GetFileName(path) }).ToArray()
            });
        }
        else if (parts.Length == 6 && parts[2] == "releases" && parts[3] == "download") Send(context, Path.Combine(folder, parts[0], parts[1], "releases", parts[4], parts[5]));
        // A download at a revision serves the file as the folder holds it now.
        else if (parts.Length >= 5 && parts[2] == "resolve") Send(context, Path.Combine(folder, parts[0], parts[1], Path.Combine(parts.Skip(4).ToArray())));
        else response.StatusCode = 404;
    }

    private static void Send(HttpListenerContext context, string path)
    {
        HttpListenerResponse response = context.Response;
        if (!File.Exists(path) || path.Contains("..")) { response.StatusCode = 404; return; }
        using FileStream file = File.OpenRead(path);
        string? range = context.Request.Headers["Range"];
        long start = range is not null && range.StartsWith("bytes=") && range.EndsWith("-") ? long.Parse(range[6..^1]) : 0;
        if (range is not null)
        {
            response.StatusCode = 206;
            response.Headers["Content-Range"] = $"bytes {start}-{file.Length - 1}/{file.Length}";
        }
        file.Position = start;
        response.ContentLength64 = file.Length - start;
        file.CopyTo(response.OutputStream);
    }

    private static void Json(HttpListenerResponse response, object value)
    {
        byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(value));
        response.ContentType = "application/json";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }

    private static string Sha256(string path)
    {
        using var sha = SHA256.Create();
        using FileStream file = File.OpenRead(path);
        return Hex(sha.ComputeHash(file));
    }

    private static string Hex(byte[] hash) => BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
}
