/*
 * Tests model setup, rewriting and release management against the hub that StandIns starts, with
 * each test using its own temporary data folder. Setup downloads and verifies a runtime and a
 * model for each profile and records the releases in releases.json. Rewriting then refuses to
 * start until the input, the install and the file hashes all pass their checks. Some tests call
 * the static rewrite and download methods directly, passing local delegates or a local
 * HttpListener instead of the engine or hub.
 */
using System.Net;
using System.Runtime.InteropServices;

namespace AITextRewriter.Tests;

public class LocalAiTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh folder and no install
    /// carries over to another test.
    /// </summary>
    private readonly string root = StandIns.TempFolder();
    private readonly LocalAi ai;

    public LocalAiTests()
    {
        // Reading Folder forces the lazy hub start, which also sets the mirror variable, so the
        // hub is running before this test downloads anything.
        _ = StandIns.Folder;
        ai = new LocalAi(root);
    }

    /// <summary>
    /// Collects every progress value that setup reports, in order, so callers can check that
    /// progress climbs to 100 or starts there.
    /// </summary>
    private async Task<List<int>> SetupAsync(ModelProfile profile = ModelProfile.Fast)
    {
        var reports = new List<int>();
        await ai.SetupAsync(profile, StandIns.Cpu, new Reporter(reports.Add), CancellationToken.None);
        return reports;
    }

    /// <summary>
    /// The Active! operator assumes setup has already recorded a release for this profile.
    /// </summary>
    private string ModelPath(ModelProfile profile) => ai.ModelPath(profile, ai.Releases(profile).Active!);

    /// <summary>
    /// Returns the message of whatever exception the action throws, so tests compare the text a
    /// user would see; it fails if nothing is thrown.
    /// </summary>
    private static async Task<string> ErrorAsync(Func<Task> action) => (await Assert.ThrowsAnyAsync<Exception>(action)).Message;

    [Fact]
    public async Task SetupInstallsVerifiedReleaseThenRewritesAndIsReusedAsync()
    {
        List<int> first = await SetupAsync();
        Assert.Equal(100, first[^1]);
        // The list is unchanged by sorting, so progress never went backwards.
        Assert.Equal(first.OrderBy(value => value), first);
        Assert.Equal((await LocalAi.CurrentReleaseAsync(ModelProfile.Fast, CancellationToken.None)).Sha256, ai.Releases(ModelProfile.Fast).Active!.Sha256);
        Assert.Equal("Ceci est un test.", await ai.RewriteAsync(RewriteMode.Translate, ModelProfile.Fast, StandIns.Cpu, "Ceci est un test.", "French", CancellationToken.None));
        // Nothing is downloaded again: progress is complete from the start.
        Assert.All(await SetupAsync(), value => Assert.Equal(100, value));
    }

    [Fact]
    public async Task RewriteChecksInputAndInstallBeforeStartingTheEngineAsync()
    {
        // Fixes the mode, profile and hardware so that each assertion below varies only the text
        // and the language.
        Task<string> Rewrite(string text, string language = "English")
            => ai.RewriteAsync(RewriteMode.Translate, ModelProfile.Fast, StandIns.Cpu, text, language, CancellationToken.None);
        // The checks run in a set order: blank text, then more than 12,000 characters, then an
        // unknown language, then a missing install. The last call passes the first three checks
        // and so reaches the install check on an empty folder.
        Assert.Equal("Enter or paste text first.", await ErrorAsync(() => Rewrite("  ")));
        Assert.Equal("Text is limited to 12,000 characters.", await ErrorAsync(() => Rewrite(new string('a', 12_001))));
        Assert.Equal("Choose a supported target language.", await ErrorAsync(() => Rewrite("Text", "Klingon")));
        Assert.Equal("Run Initial setup first.", await ErrorAsync(() => Rewrite("Text")));
    }

    [Fact]
    public async Task RewriteRefusesTamperedComponentsAndOutputOverTheLimitAsync()
    {
        await SetupAsync();
        // A byte-level worst case: 1,400 three-byte characters exceed the 2,048-token output limit.
        Assert.Equal("The engine reached its output limit. Select a shorter passage and retry; no text has been replaced.",
            await ErrorAsync(() => ai.RewriteAsync(RewriteMode.Correct, ModelProfile.Fast, StandIns.Cpu, new string('字', 1400), "English", CancellationToken.None)));
        // One appended byte changes both the size and the SHA-256 of the model, so the next
        // rewrite refuses the model instead of starting the engine.
        File.AppendAllText(ModelPath(ModelProfile.Fast), "x");
        Assert.Equal("The downloaded model did not pass size and SHA-256 verification. Active model unchanged.",
            await ErrorAsync(() => ai.RewriteAsync(RewriteMode.Correct, ModelProfile.Fast, StandIns.Cpu, "Text", "English", CancellationToken.None)));
        // The model is still altered at this point, yet the runtime message is the one that
        // appears, so the runtime is verified before the model.
        File.AppendAllText(Path.Combine(root, "components", "runtime", "llama-server.exe"), "x");
        Assert.StartsWith("Local runtime integrity verification failed.",
            await ErrorAsync(() => ai.RewriteAsync(RewriteMode.Correct, ModelProfile.Fast, StandIns.Cpu, "Text", "English", CancellationToken.None)));
    }

    [Fact]
    public async Task CorruptedDownloadIsDiscardedAndNotActivatedAsync()
    {
        LocalAi.Release release = await LocalAi.CurrentReleaseAsync(ModelProfile.Fast, CancellationToken.None);
        string partial = ai.ModelPath(ModelProfile.Fast, release) + ".part";
        Directory.CreateDirectory(Path.GetDirectoryName(partial)!);
        // The part file is 100 bytes short of the release size and holds zeros instead of the
        // hub's random model bytes, so the finished file cannot match the release SHA-256.
        File.WriteAllBytes(partial, new byte[release.Size - 100]);
        Assert.Equal("The downloaded model did not pass size and SHA-256 verification. Active model unchanged.", await ErrorAsync(() => SetupAsync()));
        // A failed download leaves no part file behind and no active release.
        Assert.False(File.Exists(partial));
        Assert.Null(ai.Releases(ModelProfile.Fast).Active);
    }

    [Fact]
    public async Task ServerThatIgnoresTheRangeIsRefusedAsync()
    {
        // A plain server that always answers with the whole file.
        int port = StandIns.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Answers a single request with 10 bytes and an ordinary response instead of the requested
        // range.
        _ = Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            context.Response.OutputStream.Write(new byte[10], 0, 10);
            context.Response.Close();
        });
        string path = Path.Combine(root, "file");
        // An existing 4-byte part file makes the download resume, and a reply holding the whole
        // file cannot be appended to it.
        File.WriteAllBytes(path + ".part", new byte[4]);
        Assert.Equal("Download server rejected ranged setup download.", await ErrorAsync(() =>
            LocalAi.DownloadAsync(new Uri($"http://127.0.0.1:{port}/file"), path, 10, new string('0', 64), "Integrity verification failed.", _ => { }, CancellationToken.None)));
        // After the refusal the stale part bytes are deleted instead of being kept.
        Assert.False(File.Exists(path + ".part"));
    }

    [Fact]
    public async Task ExperimentalProfileNeedsItsNvidiaCardAsync()
    {
        // StandIns.Cpu reports no video memory and integrated graphics, so Large12 is refused with
        // a UiException specifically.
        var error = await Assert.ThrowsAsync<UiException>(() => ai.SetupAsync(ModelProfile.Large12, StandIns.Cpu, new Reporter(_ => { }), CancellationToken.None));
        Assert.StartsWith("This experimental profile requires an NVIDIA GPU with 12 GB VRAM and 16 GB system RAM.", error.Message);
    }

    [Fact]
    public async Task DroppedQuotationIsReportedAndRefusedAsync()
    {
        var advisories = new List<RewriteAdvisory>();
        // An engine that answers the document with its quotation token removed.
        Task<string> Complete(string system, string user, CancellationToken token)
            => Task.FromResult(System.Text.RegularExpressions.Regex.Replace(System.Text.Json.JsonSerializer.Deserialize<string>(user)!, @"\[\[QUOTE_\d+\]\]", ""));
        Assert.StartsWith("The rewrite omitted a protected quotation.", await ErrorAsync(() =>
            LocalAi.RewriteTextAsync(RewriteMode.Correct, "She said “hello there” to me.", "English", Complete, CancellationToken.None, advisories.Add)));
        // Exactly one advisory is reported alongside the error.
        Assert.Equal([RewriteAdvisory.ProtectedQuotationChanged], advisories);
    }

    [Fact]
    public async Task LongTranslationIsTranslatedInBlocksWithContextAndRejoinedAsync()
    {
        // Two 1,001-character paragraphs, a blank line between them and a tail add up to 2,010
        // characters, which are processed as several blocks.
        string text = string.Join("\n\n", Enumerable.Repeat(new string('a', 1000) + ".", 2)) + " Tail.";
        var systems = new List<string>();
        Task<string> Echo(string system, string user, CancellationToken token)
        {
            systems.Add(system);
            return Task.FromResult(System.Text.Json.JsonSerializer.Deserialize<string>(user)!);
        }
        // Echoing each block back and rejoining the blocks must rebuild the text exactly,
        // including the blank line.
        Assert.Equal(text, await LocalAi.RewriteTextAsync(RewriteMode.Translate, text, "German", Echo, CancellationToken.None, null));
        // Only prompts starting with "You edit" are checked for the target language; other calls
        // through the same delegate are skipped.
        Assert.All(systems.Where(system => system.StartsWith("You edit")), system => Assert.Contains("Output language: German.", system));
        // At least one block receives the text before it as its "previous" context.
        Assert.Contains(systems, system => system.Contains("\"previous\":\"aaa"));
    }

    [Fact]
    public async Task UpdateIsFoundOnlyForNewWeightsAndCanBeRolledBackAsync()
    {
        await SetupAsync(ModelProfile.Balanced);
        LocalAi.Release installed = ai.Releases(ModelProfile.Balanced).Active!;
        // Right after setup, the hub's current release equals the installed one, so there is
        // nothing new to offer.
        Assert.Equal(installed, await LocalAi.CurrentReleaseAsync(ModelProfile.Balanced, CancellationToken.None));
        Assert.Equal("No previous model release is recorded.", await ErrorAsync(() => ai.RestorePreviousAsync(ModelProfile.Balanced, CancellationToken.None)));
        // New random bytes on the hub produce a different SHA-256, which makes it a new release.
        StandIns.ReplaceModel(ModelProfile.Balanced);
        LocalAi.Release available = await LocalAi.CurrentReleaseAsync(ModelProfile.Balanced, CancellationToken.None);
        Assert.NotEqual(installed.Sha256, available.Sha256);
        await ai.UpdateAsync(ModelProfile.Balanced, available, CancellationToken.None);
        // Releases returns a pair of active and previous. An update makes the new release active
        // and keeps the old one as previous, and restoring swaps the two back.
        Assert.Equal((available, installed), ai.Releases(ModelProfile.Balanced));
        await ai.RestorePreviousAsync(ModelProfile.Balanced, CancellationToken.None);
        Assert.Equal((installed, available), ai.Releases(ModelProfile.Balanced));
    }

    [Fact]
    public async Task UninstallRemovesOnlyTheActiveFileAndRefusesLinksAsync()
    {
        await SetupAsync();
        string model = ModelPath(ModelProfile.Fast);
        string elsewhere = Path.Combine(root, "elsewhere.gguf");
        File.Move(model, elsewhere);
        // The model is replaced by a symbolic link to the moved file; a return value of 0 from
        // libc means the link was created.
        Assert.Equal(0, symlink(elsewhere, model));
        // Uninstall throws on a link, and the target file still exists afterwards because it is
        // moved back below.
        Assert.Equal("Cannot remove a linked model file. Manage that file manually.", Assert.ThrowsAny<Exception>(() => ai.Uninstall(ModelProfile.Fast)).Message);
        File.Delete(model);
        File.Move(elsewhere, model);
        // Returns true when it removed a file and false on the second call, when nothing is left
        // to remove.
        Assert.True(ai.Uninstall(ModelProfile.Fast));
        Assert.False(ai.Uninstall(ModelProfile.Fast));
        // Uninstall removes the model only; the shared runtime stays in place.
        Assert.True(File.Exists(Path.Combine(root, "components", "runtime", "llama-server.exe")));
        // The record keeps the release, so setup downloads the same one again.
        LocalAi.Release release = ai.Releases(ModelProfile.Fast).Active!;
        await SetupAsync();
        Assert.Equal(release, ai.Releases(ModelProfile.Fast).Active);
        Assert.True(File.Exists(model));
    }

    [Theory]
    [InlineData("", "Empty model release record.")]
    [InlineData("{\"Models\":", "Invalid model release record; restore it before using this profile.")]
    [InlineData("{\"Models\":{\"Fast\":{}}}", "Missing active model release.")]
    [InlineData("{\"Models\":{\"Fast\":{\"Active\":{\"Revision\":\"main\",\"Size\":1,\"Sha256\":\"00\"}}}}", "Invalid model revision, size or SHA-256.")]
    public async Task InvalidReleaseRecordIsRefusedAsync(string record, string message)
    {
        File.WriteAllText(Path.Combine(root, "releases.json"), record);
        // Setup and rewrite both read the record and refuse with the same message.
        Assert.Equal(message, await ErrorAsync(() => SetupAsync()));
        Assert.Equal(message, await ErrorAsync(() => ai.RewriteAsync(RewriteMode.Correct, ModelProfile.Fast, StandIns.Cpu, "Text", "English", CancellationToken.None)));
    }

    /// <summary>
    /// The libc symlink function returns 0 on success and -1 on failure, with errno saved for
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int symlink(string target, string link);

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts callbacks to a captured context or the thread pool,
    /// this calls the action inline, so the list is complete when setup returns.
    /// </summary>
    private sealed class Reporter(Action<int> report) : IProgress<int>
    {
        public void Report(int value) => report(value);
    }
}
