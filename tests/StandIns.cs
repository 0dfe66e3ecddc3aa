using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using AITextRewriter.Stubs;

namespace AITextRewriter.Tests;

/// <summary>
/// Starts the hub stand-in once for the test run, on a folder laid out as stubs/start-hub.sh does,
/// and points LocalAi's downloads at it.
/// </summary>
internal static class StandIns
{
    private static readonly Lazy<string> Hub = new(Start);

    internal static string Folder => Hub.Value;

    internal static HardwareInfo Cpu { get; } = new("Test CPU", "Integrated or shared graphics", 0, 16_384);

    internal static string TempFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aitr-" + Guid.NewGuid().ToString("N"))).FullName;

    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Writes a model file of random bytes on the hub, which makes a new revision.
    /// </summary>
    internal static void ReplaceModel(ModelProfile profile) => WriteModel(Folder, profile);

    private static void WriteModel(string root, ModelProfile profile)
    {
        LocalAi.Model model = LocalAi.Catalogue[profile];
        string path = Path.Combine(root, model.Repository, model.File);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        byte[] bytes = new byte[65_536];
        new Random().NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
    }

    private static string Start()
    {
        string root = TempFolder();
        string release = Directory.CreateDirectory(Path.Combine(root, "ggml-org", "llama.cpp", "releases", "b6500")).FullName;
        using (ZipArchive zip = ZipFile.Open(Path.Combine(release, "llama-b6500-bin-win-cpu-x64.zip"), ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "llama-server.exe"), "llama-server.exe");
        }
        foreach (ModelProfile profile in LocalAi.Catalogue.Keys) WriteModel(root, profile);
        int port = FreePort();
        new HubServer(root, port).Start();
        Environment.SetEnvironmentVariable(LocalAi.MirrorVariable, $"http://127.0.0.1:{port}");
        return root;
    }
}
