/*
 * Installs a pinned llama.cpp server build and one hash-checked model file per profile under the
 * data root, records them in releases.json, and runs each rewrite by starting that server on a
 * loopback port. SetupAsync, UpdateAsync and RestorePreviousAsync read and write the record
 * through LoadRecord and SaveRecord. All downloads go through DownloadAsync, which fills a .part
 * file and moves it into place only after its size and SHA-256 match. RewriteAsync re-hashes the
 * server and model against the record, starts an Engine, and hands its chat call to
 * RewriteTextAsync. That method protects quotations, rewrites each segment through RewritePolicy
 * and restores the quotations. Every remote host is built by Site, so the mirror variable
 * redirects all of them.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AITextRewriter;

/// <summary>
/// Installs llama.cpp's server and one pinned model per profile under the data root, and rewrites
/// text through that local engine. Messages are catalogue keys, so UiText.Error translates them.
/// </summary>
public sealed class LocalAi(string dataRoot)
{
    /// <summary>
    /// Set to http://127.0.0.1:PORT, this sends every hub, release-API and download request there.
    /// </summary>
    public const string MirrorVariable = "AITEXTREWRITER_MIRROR";
    // One fixed runtime release, so the engine's behaviour changes only with the program.
    private const string RuntimeTag = "b6500";
    /// <summary>
    /// Maximum characters RewriteAsync accepts; MainForm also uses it as the input box's MaxLength,
    /// so the box and this check share one limit.
    /// </summary>
    internal const int InputLimit = 12_000;
    // Half the 4,096-token context, leaving the other half for the instruction and the segment.
    private const int OutputTokens = 2048;
    /// <summary>
    /// Named as the target when detection gives no known language, so the instruction asks the
    /// model to keep whatever language the text already has.
    /// </summary>
    private const string SourceLanguage = "the language of the source document";
    /// <summary>
    /// Offering only RewritePolicy.Languages plus Other lets RewritePolicy.KnownLanguage match the
    /// reply; when that yields null, the target falls back to SourceLanguage.
    /// </summary>
    private static readonly string DetectInstruction = "Name the language of the JSON-encoded document in the user message. Answer with exactly one of: "
        + string.Join(", ", RewritePolicy.Languages) + ", or Other. No other words.";
    /// <summary>
    /// One shared client serves the hub, the release API, downloads and the local engine, so its
    /// ten-minute timeout also bounds each engine completion; CompleteAsync turns that timeout into
    /// a TimeoutException.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();

    /// <summary>
    /// Repository and File locate the GGUF on the hub. VramGb and RamGb are in GB and are compared
    /// in SetupAsync against megabyte readings, but only for Experimental profiles.
    /// </summary>
    internal sealed record Model(string Label, string Repository, string File, double DownloadGb, int VramGb, int RamGb, bool Experimental);

    /// <summary>
    /// A pinned model version. Revision must be a 40-digit hex commit and is also the folder name
    /// under components/models; Size and Sha256 are what the downloaded file must match.
    /// </summary>
    internal sealed record Release(string Revision, long Size, string Sha256);

    /// <summary>
    /// What setup installed: the tag, whether the CUDA build was chosen, and the hash of
    /// llama-server.exe that RewriteAsync re-checks before every run.
    /// </summary>
    internal sealed record RuntimeRelease(string Tag, bool Cuda, string ServerSha256);

    /// <summary>
    /// Active is the release rewrites use; Previous is written only by Activate, so UpdateAsync and
    /// RestorePreviousAsync can swap the two.
    /// </summary>
    internal sealed class ModelReleases
    {
        public Release? Active { get; set; }
        public Release? Previous { get; set; }
    }

    /// <summary>
    /// Persisted as releases.json. Runtime stays null until a runtime install completes, and a
    /// profile gets a Models entry only when its setup or an update finishes.
    /// </summary>
    internal sealed class ReleaseRecord
    {
        public RuntimeRelease? Runtime { get; set; }
        public Dictionary<ModelProfile, ModelReleases> Models { get; set; } = [];
    }

    /// <summary>
    /// MainForm fills its profile list from Values and casts the selected index back to
    /// ModelProfile, so the entries follow the enum's order.
    /// </summary>
    internal static readonly IReadOnlyDictionary<ModelProfile, Model> Catalogue = new Dictionary<ModelProfile, Model>
    {
        [ModelProfile.Fast] = new("Fast · 360M · CPU", "bartowski/SmolLM2-360M-Instruct-GGUF", "SmolLM2-360M-Instruct-Q8_0.gguf", 0.39, 0, 4, false),
        [ModelProfile.Balanced] = new("Balanced · 4B · 6 GB VRAM", "Qwen/Qwen3-4B-GGUF", "Qwen3-4B-Q4_K_M.gguf", 2.50, 6, 8, false),
        [ModelProfile.Quality] = new("Quality · 4B Q8 · 8 GB VRAM", "Qwen/Qwen3-4B-GGUF", "Qwen3-4B-Q8_0.gguf", 4.28, 8, 12, false),
        [ModelProfile.Large12] = new("8B Q6 · 12 GB VRAM · experimental", "Qwen/Qwen3-8B-GGUF", "Qwen3-8B-Q6_K.gguf", 6.73, 12, 16, true),
        [ModelProfile.Large16] = new("14B Q6 · 16 GB VRAM · experimental", "Qwen/Qwen3-14B-GGUF", "Qwen3-14B-Q6_K.gguf", 12.1, 16, 24, true),
        [ModelProfile.Large24] = new("32B Q4 · 24 GB VRAM · experimental", "Qwen/Qwen3-32B-GGUF", "Qwen3-32B-Q4_K_M.gguf", 19.8, 24, 32, true),
        [ModelProfile.Large32] = new("32B Q6 · 32 GB VRAM · experimental", "Qwen/Qwen3-32B-GGUF", "Qwen3-32B-Q6_K.gguf", 26.9, 32, 48, true),
    };

    /// <summary>
    /// Portable mode keeps everything in a data folder beside the executable; otherwise the root is
    /// a folder under the user's local application data.
    /// </summary>
    public static string DataRoot(string baseDirectory, bool portable) => portable
        ? Path.Combine(baseDirectory, "data")
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AITextRewriter");

    /// <summary>
    /// Runtime, models and temporary download archives live under components, while the release
    /// record sits directly in the data root.
    /// </summary>
    private string Components => Path.Combine(dataRoot, "components");
    private string RuntimeFolder => Path.Combine(Components, "runtime");
    private string ServerPath => Path.Combine(RuntimeFolder, "llama-server.exe");
    private string RecordPath => Path.Combine(dataRoot, "releases.json");

    /// <summary>
    /// Each revision gets its own folder, so an update downloads beside the active file instead of
    /// over it.
    /// </summary>
    internal string ModelPath(ModelProfile profile, Release release) => Path.Combine(Components, "models", release.Revision, Catalogue[profile].File);

    /// <summary>
    /// Installs whatever this profile lacks. The runtime is installed when it is missing, from
    /// another tag, built for the other GPU mode, or no longer matches its hash; the model when its
    /// file fails size or hash. Progress is a percentage of the bytes involved.
    /// </summary>
    public async Task SetupAsync(ModelProfile profile, HardwareInfo hardware, IProgress<int> progress, CancellationToken token)
    {
        Model model = Catalogue[profile];
        // Megabyte readings are compared with GB times 1000; for example, the 12 GB profile needs
        // DedicatedVramMb of at least 12,000 and SystemRamMb of at least 16,000. Non-experimental
        // profiles skip this check.
        if (model.Experimental && (!hardware.Nvidia || hardware.DedicatedVramMb < model.VramGb * 1000L || hardware.SystemRamMb < model.RamGb * 1000L))
        {
            throw new UiException(UiText.Format("This experimental profile requires an NVIDIA GPU with {0} GB VRAM and {1} GB system RAM. Choose a smaller profile. Shared RAM is not dedicated VRAM.", model.VramGb, model.RamGb));
        }
        ReleaseRecord record = LoadRecord();
        // What is installed and intact is skipped; a recorded release is reused, never replaced here.
        bool runtimeIntact = record.Runtime is { Tag: RuntimeTag } runtime && runtime.Cuda == hardware.Nvidia
            && File.Exists(ServerPath) && await Sha256Async(ServerPath, token) == runtime.ServerSha256;
        // An intact runtime needs no release-API request, and its empty asset list adds nothing to
        // the byte total.
        var assets = runtimeIntact ? [] : await RuntimeAssetsAsync(hardware.Nvidia, token);
        // A recorded active release is reinstalled as recorded even if the hub has moved on; only
        // a profile with no record asks the hub for its current revision.
        Release release = ActiveRelease(record, profile) ?? await CurrentReleaseAsync(profile, token);
        string modelPath = ModelPath(profile, release);
        bool modelIntact = await IntactAsync(modelPath, release, token);
        // The total is the runtime archives plus the full model size unless the model is intact.
        // With everything intact the total is 0 and Advance reports 100 rather than dividing by
        // zero. done*100 is computed in long, so multi-gigabyte totals do not overflow.
        long total = assets.Sum(asset => asset.Size) + (modelIntact ? 0 : release.Size), done = 0;
        void Advance(long bytes) { done += bytes; progress.Report(total == 0 ? 100 : (int)(done * 100 / total)); }
        Advance(0);
        if (!runtimeIntact)
        {
            // Archives are extracted into a .new folder and swapped in only once llama-server.exe
            // is there, so a failed or cancelled install leaves the current runtime folder alone.
            // A staging folder left by an earlier attempt is removed first.
            string staging = RuntimeFolder + ".new";
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            foreach (var asset in assets)
            {
                string archive = Path.Combine(Components, "downloads", asset.Name);
                await DownloadAsync(asset.Url, archive, asset.Size, asset.Sha256, "Integrity verification failed.", Advance, token);
                // For CUDA, both archives are extracted into the same staging folder; each archive
                // is deleted only after its extraction succeeded.
                try { ZipFile.ExtractToDirectory(archive, staging); }
                catch (Exception ex) when (ex is InvalidDataException or IOException) { throw new InvalidDataException("Runtime extraction failed.", ex); }
                File.Delete(archive);
            }
            if (!File.Exists(Path.Combine(staging, "llama-server.exe"))) throw new InvalidDataException("Runtime extraction failed.");
            // The record is updated only after the move, and with the hash of the moved file, so
            // later RewriteAsync checks compare against exactly what is in place.
            if (Directory.Exists(RuntimeFolder)) Directory.Delete(RuntimeFolder, true);
            Directory.Move(staging, RuntimeFolder);
            record.Runtime = new RuntimeRelease(RuntimeTag, hardware.Nvidia, await Sha256Async(ServerPath, token));
            SaveRecord(record);
        }
        if (!modelIntact)
        {
            // A failed download throws here, before Models is touched, so the record keeps
            // whatever model it named before.
            await DownloadAsync(ModelUri(profile, release), modelPath, release.Size, release.Sha256,
                "The downloaded model did not pass size and SHA-256 verification. Active model unchanged.", Advance, token);
        }
        // Setup sets only Active; a Previous left by an update stays recorded.
        if (!record.Models.TryGetValue(profile, out ModelReleases? releases)) record.Models[profile] = releases = new ModelReleases();
        releases.Active = release;
        SaveRecord(record);
        progress.Report(100);
    }

    /// <summary>
    /// Rejects bad input, then requires that setup ran and that the server and model still hash to
    /// their recorded values. Each call starts a fresh engine for this request alone. The using
    /// statement disposes it, which stops the process, whether the rewrite returns or throws.
    /// </summary>
    public async Task<string> RewriteAsync(RewriteMode mode, ModelProfile profile, HardwareInfo hardware, string text, string language,
        CancellationToken token, Action<RewriteAdvisory>? reportAdvisory = null)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException("Enter or paste text first.");
        if (text.Length > InputLimit) throw new ArgumentException("Text is limited to 12,000 characters.");
        // The language argument is used only by Translate; the other modes ignore it.
        if (mode == RewriteMode.Translate && !RewritePolicy.Languages.Contains(language)) throw new ArgumentException("Choose a supported target language.");
        ReleaseRecord record = LoadRecord();
        Release? release = ActiveRelease(record, profile);
        string? modelPath = release is null ? null : ModelPath(profile, release);
        // modelPath is null only when release is null, which this same condition rejects, so the
        // later null-forgiving uses are safe to dereference.
        if (record.Runtime is null || release is null || !File.Exists(ServerPath) || !File.Exists(modelPath))
        {
            throw new InvalidOperationException("Run Initial setup first.");
        }
        if (await Sha256Async(ServerPath, token) != record.Runtime.ServerSha256)
        {
            throw new InvalidDataException("Local runtime integrity verification failed. Run Initial setup to repair components; your original text is unchanged.");
        }
        if (!await IntactAsync(modelPath!, release, token))
        {
            throw new InvalidDataException("The downloaded model did not pass size and SHA-256 verification. Active model unchanged.");
        }
        using Engine engine = await Engine.StartAsync(ServerPath, modelPath!, hardware.Nvidia, token);
        // engine.CompleteAsync is passed as a delegate, so RewriteTextAsync depends only on a
        // system-plus-user chat call and not on the engine.
        return await RewriteTextAsync(mode, text, language, engine.CompleteAsync, token, reportAdvisory);
    }

    /// <summary>
    /// The text pipeline behind RewriteAsync, given the engine's chat call (system, user message).
    /// </summary>
    internal static async Task<string> RewriteTextAsync(RewriteMode mode, string text, string language,
        Func<string, string, CancellationToken, Task<string>> complete, CancellationToken token, Action<RewriteAdvisory>? reportAdvisory)
    {
        // A short sample is enough to name a language and keeps the question cheap.
        Task<string> Detect(string sample, CancellationToken detectToken)
            => complete(DetectInstruction, RewritePolicy.AsData(sample.Length > 400 ? sample[..400] : sample), detectToken);
        (string source, Dictionary<string, string> quotes) = RewritePolicy.ProtectQuotes(text);
        // Only Translate changes the language; the other modes keep the source's, as the engine names it.
        string target = mode == RewriteMode.Translate ? language : RewritePolicy.KnownLanguage(await Detect(text, token)) ?? SourceLanguage;
        // Segments are cut from the text after ProtectQuotes has replaced quotations with keys;
        // below, each segment is scanned for the keys it contains.
        IReadOnlyList<string> segments = RewritePolicy.Segments(source);
        // The same base instruction serves every segment; only Translate extends it per segment.
        string baseInstruction = RewritePolicy.Instruction(mode, target, quotes.Count > 0);
        var output = new StringBuilder();
        int at = 0;
        for (int index = 0; index < segments.Count; index++)
        {
            string segment = segments[index];
            string instruction = baseInstruction;
            // Each block is sent to the engine on its own, so with several segments Translate adds
            // neighbouring source text as reference; a single segment needs none.
            if (mode == RewriteMode.Translate && segments.Count > 1)
            {
                instruction += " Adjacent source context, for reference only and never to be output: " + RewritePolicy.TranslationReference(segments, index);
            }
            // GenerateCheckedAsync gets a completion closure that always sends this segment as the
            // user message. It also receives the detector for checking the output's language, the
            // advisory callback, and only the protection keys that occur in this segment.
            string result = await RewritePolicy.GenerateCheckedAsync(mode, segment, instruction, target,
                (prompt, generateToken) => complete(prompt, RewritePolicy.AsData(segment), generateToken), Detect, token, reportAdvisory,
                quotes.Keys.Where(key => segment.Contains(key, StringComparison.Ordinal)).ToArray());
            // Blocks are joined by the whitespace that separated them in the source.
            int found = source.IndexOf(segment, at, StringComparison.Ordinal);
            // Searching from at keeps repeated identical segments in order. Only the gap between
            // segments is copied, so whitespace before the first and after the last segment is
            // dropped. Example: source "A\n\nB" with segments "A" and "B": after A, at is 1; B is
            // found at 3, so "\n\n" goes before B's result.
            if (index > 0) output.Append(source, at, found - at);
            output.Append(result.Trim());
            at = found + segment.Length;
        }
        // Keys are swapped back for the original quotations. If any quotation is missing
        // afterwards, the model dropped or changed its key, and the whole result is rejected.
        string restored = RewritePolicy.RestoreQuotes(output.ToString(), quotes);
        if (quotes.Values.Any(quote => !restored.Contains(quote, StringComparison.Ordinal)))
        {
            throw new InvalidDataException("The rewrite omitted a protected quotation. Original text is unchanged; please retry with a shorter passage.");
        }
        return restored;
    }

    /// <summary>
    /// The recorded active and previous releases of a profile, checked as RewriteAsync checks them.
    /// </summary>
    internal (Release? Active, Release? Previous) Releases(ModelProfile profile)
    {
        ReleaseRecord record = LoadRecord();
        Release? active = ActiveRelease(record, profile);
        // Previous is read only when an active release exists, so Models[profile] is known to hold
        // the profile. A recorded previous release that fails Valid throws instead of being
        // reported as absent.
        return (active, active is null || record.Models[profile].Previous is not Release previous ? null : Valid(previous));
    }

    /// <summary>
    /// Downloads and verifies a newer release beside the active one, which becomes the previous.
    /// </summary>
    internal async Task UpdateAsync(ModelProfile profile, Release available, CancellationToken token)
    {
        // The current active release becomes Previous. Whatever Previous held before is dropped
        // from the record, but its file stays on disk.
        Release active = Releases(profile).Active ?? throw new InvalidOperationException("Install the current model with Initial setup before updating it.");
        Directory.CreateDirectory(Components);
        // Only the new file must fit, since the active file is kept. Free space is measured on the
        // drive that holds components; the folder is created first so that path resolves.
        if (new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Components))!).AvailableFreeSpace < available.Size)
        {
            throw new InvalidOperationException("Not enough free disk space to download and verify the update while keeping the previous model.");
        }
        // No progress is reported. The file lands in its own revision folder, so the active model
        // is untouched until Activate records the switch.
        await DownloadAsync(ModelUri(profile, available), ModelPath(profile, available), available.Size, available.Sha256,
            "The downloaded model did not pass size and SHA-256 verification. Active model unchanged.", _ => { }, token);
        Activate(profile, available, active);
    }

    /// <summary>
    /// Makes the previous release active again once its file is verified.
    /// </summary>
    internal async Task RestorePreviousAsync(ModelProfile profile, CancellationToken token)
    {
        (Release? active, Release? previous) = Releases(profile);
        if (active is null || previous is null) throw new InvalidOperationException("No previous model release is recorded.");
        // The previous file is re-hashed before the swap. Afterwards the formerly active release
        // becomes Previous, so a second restore swaps back.
        if (!await IntactAsync(ModelPath(profile, previous), previous, token))
        {
            throw new InvalidDataException("The downloaded model did not pass size and SHA-256 verification. Active model unchanged.");
        }
        Activate(profile, previous, active);
    }

    /// <summary>
    /// Reloads the record instead of reusing the caller's copy, then replaces the profile's entry
    /// with both releases and saves it.
    /// </summary>
    private void Activate(ModelProfile profile, Release active, Release previous)
    {
        ReleaseRecord record = LoadRecord();
        record.Models[profile] = new ModelReleases { Active = active, Previous = previous };
        SaveRecord(record);
    }

    /// <summary>
    /// Deletes the active release's file only; the record stays, so setup downloads it again.
    /// Returns false when the file was already absent.
    /// </summary>
    internal bool Uninstall(ModelProfile profile)
    {
        // A profile without an active release has nothing to remove.
        if (Releases(profile).Active is not Release active) return false;
        string components = Path.GetFullPath(Components);
        var file = new FileInfo(Path.GetFullPath(ModelPath(profile, active)));
        // The full path must start with components plus a separator. This stops a revision or file
        // name with ".." from resolving outside components, and stops a sibling folder such as
        // components2 from matching.
        if (!file.FullName.StartsWith(components + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Model path is outside the components folder.");
        }
        // A linked folder anywhere from components down could lead the deletion elsewhere.
        for (DirectoryInfo? folder = file.Directory; folder is not null && folder.FullName.Length >= components.Length; folder = folder.Parent)
        {
            // The walk stops at the components folder itself, since its full name has exactly the
            // limit length, and does not go above it.
            if (folder.Exists && folder.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                throw new InvalidOperationException("Cannot remove a model through a linked folder. Manage that location manually.");
            }
        }
        if (!file.Exists) return false;
        if (file.Attributes.HasFlag(FileAttributes.ReparsePoint)) throw new InvalidOperationException("Cannot remove a linked model file. Manage that file manually.");
        file.Delete();
        return true;
    }

    /// <summary>
    /// Reads the pinned tag's release from the GitHub API and returns each needed archive's
    /// download URL, size and hash, taken from the asset's digest field. The CUDA build needs a
    /// second, cudart archive.
    /// </summary>
    private async Task<(string Name, Uri Url, long Size, string Sha256)[]> RuntimeAssetsAsync(bool cuda, CancellationToken token)
    {
        string[] names = cuda
            ? [$"llama-{RuntimeTag}-bin-win-cuda-12.4-x64.zip", "cudart-llama-bin-win-cuda-12.4-x64.zip"]
            : [$"llama-{RuntimeTag}-bin-win-cpu-x64.zip"];
        JsonNode? release = JsonNode.Parse(await GetStringAsync(new Uri(Site("api.github.com") + "/repos/ggml-org/llama.cpp/releases/tags/" + RuntimeTag), token));
        return names.Select(name =>
        {
            // An asset missing from the release gives a null digest and size 0, which the check
            // below rejects.
            JsonNode? asset = (release?["assets"] as JsonArray)?.FirstOrDefault(node => Text(node?["name"]) == name);
            string? digest = Text(asset?["digest"]);
            long size = Number(asset?["size"]);
            // An asset without a verifiable digest and size is never installed.
            if (digest is null || !digest.StartsWith("sha256:", StringComparison.Ordinal) || !IsHex(digest[7..], 64) || size <= 0)
            {
                throw new InvalidDataException("Integrity verification failed.");
            }
            return (name, new Uri(Site("github.com") + $"/ggml-org/llama.cpp/releases/download/{RuntimeTag}/{name}"), size, digest[7..]);
        }).ToArray();
    }

    /// <summary>
    /// The hub's current revision of the profile's repository, with the file's size and SHA-256.
    /// </summary>
    internal static async Task<Release> CurrentReleaseAsync(ModelProfile profile, CancellationToken token)
    {
        Model model = Catalogue[profile];
        JsonObject? metadata;
        // The query asks for blob details, from which the size and sha256 are read below from each
        // sibling's lfs data. Malformed JSON becomes an InvalidDataException rather than a raw
        // parser error.
        try { metadata = JsonNode.Parse(await GetStringAsync(new Uri(Site("huggingface.co") + "/api/models/" + model.Repository + "?blobs=true"), token)) as JsonObject; }
        catch (JsonException) { throw new InvalidDataException("Invalid repository release metadata; no update selected."); }
        string? revision = Text(metadata?["sha"]);
        if (revision is null || metadata?["siblings"] is not JsonArray siblings) throw new InvalidDataException("Repository did not provide release metadata.");
        // The revision becomes both a folder name and part of the download URL, so only a 40-digit
        // lowercase hex commit is accepted.
        if (!IsHex(revision, 40)) throw new InvalidDataException("Invalid repository release metadata; no update selected.");
        JsonNode file = siblings.FirstOrDefault(node => Text(node?["rfilename"]) == model.File)
            ?? throw new InvalidDataException("The same model and quantization are no longer listed. No replacement was selected.");
        // Only the exact catalogue file name is accepted; no other quantization is picked in its
        // place.
        string? sha256 = Text(file["lfs"]?["sha256"]);
        long size = Number(file["lfs"]?["size"]);
        if (sha256 is null || !IsHex(sha256, 64) || size <= 0) throw new InvalidDataException("No verifiable SHA-256 and size for the same model file.");
        return new Release(revision, size, sha256);
    }

    /// <summary>
    /// The URL names the recorded revision rather than a branch, so the bytes should match the hash
    /// recorded for it.
    /// </summary>
    internal static Uri ModelUri(ModelProfile profile, Release release)
        => new(Site("huggingface.co") + $"/{Catalogue[profile].Repository}/resolve/{release.Revision}/{Catalogue[profile].File}");

    /// <summary>
    /// Resumes a partial file with a Range request and activates it only once size and SHA-256 match.
    /// </summary>
    internal static async Task DownloadAsync(Uri url, string path, long size, string sha256, string failure, Action<long> advance, CancellationToken token)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string partial = path + ".part";
        // A .part file from an interrupted attempt is resumed. One larger than the expected size
        // cannot be this file, so it is deleted and the download restarts from zero.
        long have = File.Exists(partial) ? new FileInfo(partial).Length : 0;
        if (have > size) { File.Delete(partial); have = 0; }
        // Bytes already on disk count toward progress at once.
        advance(have);
        if (have < size)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Asks only for the remainder; for example, with 1,000,000 of 2,500,000 bytes present
            // the request starts at byte 1,000,000.
            if (have > 0) request.Headers.Range = new RangeHeaderValue(have, null);
            using HttpResponseMessage response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            // A plain 200 answer to a ranged request would resend the whole file and append it
            // after the partial bytes. So it is refused and the partial file deleted, and the next
            // attempt starts from zero.
            if (have > 0 && response.StatusCode != HttpStatusCode.PartialContent)
            {
                File.Delete(partial);
                throw new InvalidDataException("Download server rejected ranged setup download.");
            }
            using Stream source = await response.Content.ReadAsStreamAsync();
            using var target = new FileStream(partial, FileMode.Append, FileAccess.Write);
            byte[] buffer = new byte[81920];
            // The loop's increment calls advance after each write with the bytes just read.
            for (int read; (read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0; advance(read))
            {
                await target.WriteAsync(buffer, 0, read, token);
            }
        }
        // The whole .part is verified, including bytes from earlier attempts. A mismatch deletes
        // it so a retry starts clean.
        if (!await IntactAsync(partial, new Release("", size, sha256), token))
        {
            File.Delete(partial);
            throw new InvalidDataException(failure);
        }
        // Only a verified file reaches the final path; overwrite replaces any file already there.
        File.Move(partial, path, overwrite: true);
    }

    /// <summary>
    /// A missing record means nothing is installed yet. An empty or unparsable record throws rather
    /// than being read as empty, so its recorded releases are not silently overwritten.
    /// </summary>
    private ReleaseRecord LoadRecord()
    {
        if (!File.Exists(RecordPath)) return new ReleaseRecord();
        string json = File.ReadAllText(RecordPath);
        if (string.IsNullOrWhiteSpace(json)) throw new InvalidDataException("Empty model release record.");
        try { return JsonSerializer.Deserialize<ReleaseRecord>(json) ?? throw new InvalidDataException("Empty model release record."); }
        catch (JsonException) { throw new InvalidDataException("Invalid model release record; restore it before using this profile."); }
    }

    /// <summary>
    /// Writes a temporary file and moves it over releases.json, so an interrupted write leaves the
    /// old record instead of a truncated one.
    /// </summary>
    private void SaveRecord(ReleaseRecord record)
    {
        Directory.CreateDirectory(dataRoot);
        string temp = RecordPath + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(record));
        File.Move(temp, RecordPath, overwrite: true);
    }

    /// <summary>
    /// The recorded active release of a profile, or null when none was ever installed.
    /// </summary>
    private static Release? ActiveRelease(ReleaseRecord record, ModelProfile profile)
        => record.Models.TryGetValue(profile, out ModelReleases? releases)
            ? Valid(releases.Active ?? throw new InvalidDataException("Missing active model release."))
            : null;

    /// <summary>
    /// Rejects a revision that is not 40 lowercase hex digits, a size that is not positive, or a
    /// hash that is not 64 lowercase hex digits. The revision check also keeps path characters out
    /// of ModelPath.
    /// </summary>
    private static Release Valid(Release release) => IsHex(release.Revision, 40) && release.Size > 0 && IsHex(release.Sha256, 64)
        ? release
        : throw new InvalidDataException("Invalid model revision, size or SHA-256.");

    /// <summary>
    /// The length is compared first, so a file of the wrong size is rejected without reading it;
    /// hashing reads the whole file.
    /// </summary>
    private static async Task<bool> IntactAsync(string path, Release release, CancellationToken token)
        => File.Exists(path) && new FileInfo(path).Length == release.Size && await Sha256Async(path, token) == release.Sha256;

    private static Task<string> Sha256Async(string path, CancellationToken token) => Task.Run(() =>
    {
        using SHA256 sha = SHA256.Create();
        using FileStream file = File.OpenRead(path);
        // Produces lowercase hex without dashes, the same form IsHex accepts and the record
        // stores, so plain string equality compares hashes.
        return BitConverter.ToString(sha.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
    }, token);

    /// <summary>
    /// Accepts exactly length lowercase hex digits, so uppercase hex is rejected.
    /// </summary>
    private static bool IsHex(string? text, int length) => text is not null && Regex.IsMatch(text, $"^[0-9a-f]{{{length}}}$");

    /// <summary>
    /// Returns null for a missing node, an object or array, or a non-string value.
    /// </summary>
    private static string? Text(JsonNode? node) => node is JsonValue value && value.TryGetValue(out string? text) ? text : null;

    /// <summary>
    /// Returns 0 for a missing or non-integer value; every caller treats a size of 0 as invalid.
    /// </summary>
    private static long Number(JsonNode? node) => node is JsonValue value && value.TryGetValue(out long number) ? number : 0;

    private static string Site(string host) => Environment.GetEnvironmentVariable(MirrorVariable)?.TrimEnd('/') is { Length: > 0 } mirror ? mirror : "https://" + host;

    /// <summary>
    /// A non-success status throws HttpRequestException, which MainForm's setup handler reports as
    /// a connection problem.
    /// </summary>
    private static async Task<string> GetStringAsync(Uri url, CancellationToken token)
    {
        using HttpResponseMessage response = await Http.GetAsync(url, token);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    private static HttpClient CreateClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        // GitHub's API refuses requests without a user agent.
        client.DefaultRequestHeaders.UserAgent.ParseAdd("AITextRewriter/1.0");
        return client;
    }

    /// <summary>
    /// One llama-server process on a free loopback port, stopped when disposed.
    /// </summary>
    private sealed class Engine(Process process, Uri endpoint) : IDisposable
    {
        internal static async Task<Engine> StartAsync(string server, string model, bool gpu, CancellationToken token)
        {
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // at once so the server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The 4096-token context is the one OutputTokens is sized against. On NVIDIA hardware,
            // -ngl 999 asks the server to offload every layer to the GPU.
            var start = new ProcessStartInfo(server, $"-m \"{model}\" --host 127.0.0.1 --port {port} -c 4096" + (gpu ? " -ngl 999" : ""))
            {
                UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Path.GetDirectoryName(server)
            };
            Process process;
            // A null from Process.Start is reported with the same message as a start failure.
            try { process = Process.Start(start) ?? throw new InvalidOperationException(); }
            catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or IOException)
            {
                throw new InvalidOperationException("Cannot start the local engine. Run Initial setup to repair components and check Windows x64 compatibility.", ex);
            }
            var engine = new Engine(process, new Uri($"http://127.0.0.1:{port}/"));
            // Any failure from here on, including cancellation during the delay, disposes the
            // engine, which kills the server process before rethrowing.
            try
            {
                // Loading a large model takes a while; two minutes bounds the wait.
                for (DateTime started = DateTime.UtcNow; ; await Task.Delay(250, token))
                {
                    // A server that exits early ends the wait at once instead of after the full
                    // two minutes.
                    if (process.HasExited || DateTime.UtcNow - started > TimeSpan.FromMinutes(2))
                    {
                        throw new InvalidOperationException("The local engine could not start. Check available memory and run Initial setup to repair components.");
                    }
                    try
                    {
                        using HttpResponseMessage health = await Http.GetAsync(new Uri(engine.endpoint, "health"), token);
                        if (health.IsSuccessStatusCode) return engine;
                    }
                    catch (HttpRequestException) { }
                }
            }
            catch { engine.Dispose(); throw; }
        }

        private readonly Uri endpoint = endpoint;

        /// <summary>
        /// Sends one chat-completions request with the system instruction and the user message; the
        /// low temperature keeps the output close to the source.
        /// </summary>
        internal async Task<string> CompleteAsync(string system, string user, CancellationToken token)
        {
            string body = JsonSerializer.Serialize(new
            {
                messages = new[] { new { role = "system", content = system }, new { role = "user", content = user } },
                temperature = 0.2,
                max_tokens = OutputTokens
            });
            HttpResponseMessage response;
            try { response = await Http.PostAsync(new Uri(endpoint, "v1/chat/completions"), new StringContent(body, Encoding.UTF8, "application/json"), token); }
            catch (TaskCanceledException) when (!token.IsCancellationRequested)
            {
                throw new TimeoutException("The local engine timed out. Try a shorter passage or a smaller model.");
            }
            using (response)
            {
                response.EnsureSuccessStatusCode();
                JsonNode? choice = JsonNode.Parse(await response.Content.ReadAsStringAsync())?["choices"]?[0];
                // A finish reason of "length" means the reply was cut at max_tokens, so a
                // truncated rewrite is refused instead of returned.
                if (Text(choice?["finish_reason"]) == "length")
                {
                    throw new InvalidDataException("The engine reached its output limit. Select a shorter passage and retry; no text has been replaced.");
                }
                // Missing content yields an empty string, which is left to the caller's checks.
                return Text(choice?["message"]?["content"]) ?? "";
            }
        }

        public void Dispose()
        {
            // Kills a running process and waits up to five seconds. InvalidOperationException
            // means there is no process left to act on.
            try { if (!process.HasExited) process.Kill(); process.WaitForExit(5000); }
            catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
