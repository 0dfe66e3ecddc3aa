/*
 * Chooses between a headless quality run and the main window based on command-line flags. With
 * "--qa-quality", QualityQa prepares the recommended model profile in a data folder. It then runs
 * one correction and two professional rewrites of Catalan and Spanish samples with English as the
 * output language, and writes the results to quality-qa.txt. Any other flags become MainForm
 * constructor arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AITextRewriter;

internal static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        if (args.Contains("--qa-quality"))
        {
            // The run blocks the STA thread until it finishes, then returns before any window is
            // created.
            QualityQa.RunAsync().GetAwaiter().GetResult();
            return;
        }
        bool listingCapture = args.Contains("--capture-listing-ui");
        // A listing capture always implies UI-only mode.
        bool uiOnly = args.Contains("--capture-ui-only") || listingCapture;
        // Takes the text after the prefix, so "--ui-language=Spanish" yields "Spanish"; the value
        // is null when no such flag is given.
        string? language = args.FirstOrDefault(arg => arg.StartsWith("--ui-language=", StringComparison.Ordinal))?["--ui-language=".Length..];
        // The first flag is true for --qa, --qa-flow or any UI-only mode. The language is passed
        // only in UI-only mode and is discarded otherwise.
        Application.Run(new MainForm(args.Contains("--qa") || args.Contains("--qa-flow") || uiOnly,
            args.Contains("--capture-store"), args.Contains("--qa-flow"), uiOnly,
            uiOnly ? language : null, listingCapture));
    }
}

internal static class QualityQa
{
    internal static async Task RunAsync()
    {
        string root = LocalAi.DataRoot(AppContext.BaseDirectory, true);
        Directory.CreateDirectory(root);
        HardwareInfo hardware = HardwareInfo.Detect();
        LocalAi ai = new(root);
        var log = new List<string> { hardware.Summary };
        try
        {
            ModelProfile profile = hardware.Recommended;
            // Each reported progress value overwrites progress.txt, so the file holds only the
            // latest value.
            await ai.SetupAsync(profile, hardware, new InlineProgress(value => File.WriteAllText(Path.Combine(root, "progress.txt"), value.ToString())), CancellationToken.None);
            log.Add("PASS setup and hashes");
            // The timing covers only the correction call, not setup or the later samples.
            var started = DateTime.UtcNow;
            string correction = await ai.RewriteAsync(RewriteMode.Correct, profile, hardware,
                "This are a short test of local rewriting.", "English", CancellationToken.None);
            log.Add("PASS inference: " + correction);
            log.Add("Seconds: " + (DateTime.UtcNow - started).TotalSeconds.ToString("F2"));
            // These outputs are only logged for comparison with their inputs; no check decides
            // pass or fail for them.
            foreach (string sample in new[]
            {
                "Bon dia, voldria saber si demà podem fer la reunió a les deu. Moltes gràcies per la vostra ajuda.",
                "Buenos días, quería saber si mañana podemos reunirnos a las diez. Muchas gracias por su ayuda."
            })
            {
                string professional = await ai.RewriteAsync(RewriteMode.Professional, profile, hardware,
                    sample, "English", CancellationToken.None);
                log.Add("Language preservation input: " + sample);
                log.Add("Language preservation output: " + professional);
            }
        }
        catch (Exception ex)
        {
            // The full exception text is logged, and the exit code becomes 1 so a calling script
            // can detect the failure.
            log.Add("FAIL " + ex);
            Environment.ExitCode = 1;
        }
        // The log is written after the catch, so it is saved on failure as well as success.
        await File.WriteAllLinesAsync(Path.Combine(root, "quality-qa.txt"), log);
    }

    /// <summary>
    /// Invokes the delegate synchronously on whichever thread reports, unlike Progress&lt;T&gt;,
    /// which posts to a captured context.
    /// </summary>
    private sealed class InlineProgress(Action<int> report) : IProgress<int>
    {
        public void Report(int value) => report(value);
    }
}
