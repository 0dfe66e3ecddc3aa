/*
 * Drives the main window through its own handler methods and controls, using the program's real
 * data root so that setup, preferences and captures land where the program keeps them. Tests open
 * windows through Open so that Dispose can close them and reset the UI language afterwards. The
 * constructor saves English as the preference and installs a Windows Forms synchronization
 * context, so awaited continuations come back to this thread. Run keeps that thread pumping until
 * a handler's task completes, and Installed shows a window and runs setup through Run.
 */
namespace AITextRewriter.Tests;

/// <summary>
/// The window's jobs through its own handlers, under Xvfb, with the program's data root.
/// </summary>
public class MainFormTests : IDisposable
{
    private static readonly string DataRoot = LocalAi.DataRoot(AppContext.BaseDirectory, true);
    private readonly List<MainForm> forms = [];

    public MainFormTests()
    {
        _ = StandIns.Folder;
        // Each test starts with English saved, because tests that switch language keep their
        // choice on disk.
        UiPreferences.Save(DataRoot, "en");
        // Without this context, continuations after awaits in the handlers would resume on pool
        // threads instead of through the message pump in Run.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    public void Dispose()
    {
        forms.ForEach(form => form.Dispose());
        // UiText.Select is static, so resetting it keeps one test's language from carrying into
        // the next.
        UiText.Select("en");
    }

    private MainForm Open(bool qa = false, bool captureStore = false, bool qaFlow = false, bool uiOnly = false, string? language = null, bool listing = false)
    {
        var form = new MainForm(qa, captureStore, qaFlow, uiOnly, language, listing);
        forms.Add(form);
        return form;
    }

    // Runs the handler's task while pumping the window's messages, as the program's loop does.
    private static void Run(Task task)
    {
        while (!task.IsCompleted)
        {
            // DoEvents processes queued messages, including posted continuations; without it, a
            // task waiting to resume on this thread would never finish.
            Application.DoEvents();
            Thread.Sleep(5);
        }
        // GetResult rethrows the handler's own exception rather than an AggregateException.
        task.GetAwaiter().GetResult();
    }

    private static Control Find(Control parent, string text)
        => parent.Controls.Cast<Control>().Select(child => child.Text == text ? child : Find(child, text)).FirstOrDefault(found => found is not null)!;

    private static MainForm Installed(MainForm form)
    {
        // Buttons click only on a shown window.
        form.Show();
        Run(form.SetupAsync());
        Assert.Equal("Initial setup complete. Local AI is ready.", form.status.Text);
        return form;
    }

    [Fact]
    public void StartShowsTheSavedLanguageAndTheRecommendedProfile()
    {
        UiPreferences.Save(DataRoot, "it");
        MainForm form = Open();
        Assert.Equal("Incolla il testo, scegli un’azione e rivedi il risultato.", form.status.Text);
        // The profile list index equals the numeric value of the recommended ModelProfile.
        Assert.Equal((int)HardwareInfo.Detect().Recommended, form.profiles.SelectedIndex);
        Assert.Equal(UiText.T(LocalAi.Catalogue[HardwareInfo.Detect().Recommended].Label), form.profiles.Text);
        Assert.NotNull(Find(form, HardwareInfo.Detect().Summary));
    }

    [Fact]
    public void LanguageSwitchTranslatesTheWindowAndIsKeptForTheNextStart()
    {
        MainForm form = Open();
        form.SwitchLanguage("de");
        Assert.NotNull(Find(form, "Korrigieren"));
        Assert.Equal("Text einfügen, Aktion wählen und Ergebnis prüfen.", form.status.Text);
        // Only the in-memory language goes back to English; the next window still opens in German
        // from the saved preference.
        UiText.Select("en");
        Assert.NotNull(Find(Open(), "Korrigieren"));
        // A UI-only capture shows the language passed in without saving it.
        Assert.NotNull(Find(Open(uiOnly: true, language: "es"), "Corregir"));
        // The saved preference is still German after the UI-only Spanish window.
        Assert.Equal("de", UiPreferences.Load(DataRoot));
    }

    [Fact]
    public void SetupShowsProgressAndRewriteNeedsItAndText()
    {
        // Deleting the data root removes any earlier install, so the second rewrite reaches the
        // setup check.
        if (Directory.Exists(DataRoot)) Directory.Delete(DataRoot, true);
        MainForm form = Open();
        // Empty input is reported before the missing install.
        Run(form.RewriteAsync(RewriteMode.Correct));
        Assert.Equal("Enter or paste some text first.", form.status.Text);
        form.input.Text = "Text.";
        Run(form.RewriteAsync(RewriteMode.Correct));
        Assert.Equal("Run Initial setup first.", form.status.Text);
        var shown = new List<string>();
        // Records every status text, so the intermediate progress text can still be checked after
        // setup has finished.
        form.status.TextChanged += (_, _) => shown.Add(form.status.Text);
        Installed(form);
        Assert.Contains("Initial setup… 100%", shown);
        string mirror = Environment.GetEnvironmentVariable(LocalAi.MirrorVariable)!;
        // Points downloads at a port that had no listener a moment ago, so the connection fails;
        // the finally block restores the variable that other tests share.
        Environment.SetEnvironmentVariable(LocalAi.MirrorVariable, $"http://127.0.0.1:{StandIns.FreePort()}");
        try
        {
            form.profiles.SelectedIndex = (int)ModelProfile.Fast;
            Run(form.SetupAsync());
            Assert.Equal("Initial setup failed. Check the connection and retry.", form.status.Text);
        }
        finally { Environment.SetEnvironmentVariable(LocalAi.MirrorVariable, mirror); }
    }

    [Fact]
    public void RewriteOfTheSelectionShowsTheResultWithItsAdvisories()
    {
        MainForm form = Installed(Open());
        form.input.Text = "Keep this. This are wrong.";
        // The selection starts after "Keep this. " and covers the 15 characters of "This are
        // wrong.", and only that passage is rewritten into the preview.
        form.input.Select(11, 15);
        Run(form.RewriteAsync(RewriteMode.Correct));
        Assert.Equal("This are wrong.", form.preview.Text);
        Assert.Equal("Review meaning, dates and conditions before applying. AI can make mistakes. " + UiText.UnverifiedResult, form.status.Text);
        // The echoing engine copies a long text unchanged, which a summary must not do.
        form.input.Text = string.Join(" ", Enumerable.Repeat("The meeting moved to Tuesday.", 60));
        form.input.Select(0, 0);
        Run(form.RewriteAsync(RewriteMode.Summarize));
        Assert.Equal("Review meaning, dates and conditions before applying. AI can make mistakes. " + UiText.FlaggedResult
            + " The AI may not have performed the requested edit. Review the output independently before applying it."
            + " The summary may not be concise. Review the output independently before applying it."
            + " Long input processed in blocks. Translation sees limited adjacent context, not the whole document. Check references and terminology.", form.status.Text);
    }

    [Fact]
    public void TranslateOffersTheTargetLanguagesAndApplyTranslates()
    {
        MainForm form = Installed(Open());
        ((Button)Find(form, "Translate")).PerformClick();
        // The Translate button only offers the target languages; the rewrite itself runs on Apply.
        Assert.Equal("Choose the target language above, then press Apply to translate the original text.", form.status.Text);
        // The list offers exactly the policy's languages, in the policy's order.
        Assert.Equal(RewritePolicy.Languages, form.targets.Items.Cast<string>());
        form.targets.SelectedIndex = Array.IndexOf(RewritePolicy.Languages, "French");
        form.input.Text = "Bonjour.";
        Run(form.RewriteAsync(RewriteMode.Translate));
        Assert.Equal("Bonjour.", form.preview.Text);
    }

    [Fact]
    public void CancelStopsARunningRewrite()
    {
        MainForm form = Installed(Open());
        form.input.Text = "Text.";
        // The task is not run to completion yet, so the status and the disabled button are checked
        // while it is still running.
        Task rewrite = form.RewriteAsync(RewriteMode.Correct);
        Assert.Equal("Detecting source language and rewriting locally…", form.status.Text);
        Assert.False(Find(form, "Correct").Enabled);
        ((Button)Find(form, "Cancel")).PerformClick();
        Run(rewrite);
        Assert.Equal("Cancelled. Original text unchanged.", form.status.Text);
        // Cancelling leaves the preview empty and enables the actions again.
        Assert.Equal("", form.preview.Text);
        Assert.True(Find(form, "Correct").Enabled);
    }

    [Fact]
    public void UseAsOriginalReplacesThePassageUndoablyCopyAndClear()
    {
        MainForm form = Installed(Open());
        form.input.Text = "Keep this. This are wrong.";
        form.input.Select(11, 15);
        Run(form.RewriteAsync(RewriteMode.Correct));
        // The preview is edited by hand, so applying uses whatever text the preview holds rather
        // than the engine's answer.
        form.preview.Text = "This is right.";
        form.UseAsOriginal();
        Assert.Equal("Keep this. This is right.", form.input.Text);
        Assert.Equal("Result applied to the original text. Use Ctrl+Z in the input box to undo.", form.status.Text);
        // The text box's own Undo brings back the original, which shows the replacement was made
        // as an undoable edit.
        form.input.Undo();
        Assert.Equal("Keep this. This are wrong.", form.input.Text);
        // Changing the input after the preview was made blocks applying the old preview.
        form.input.Text += " Edited.";
        form.UseAsOriginal();
        Assert.Equal("Original text changed. Generate a new preview before applying.", form.status.Text);
        form.input.Text = new string('a', 12_000);
        form.input.Select(0, 0);
        Run(form.RewriteAsync(RewriteMode.Correct));
        // The 12,000-character input is exactly at the limit, so one added character makes the
        // result 12,001 characters and applying it is refused.
        form.preview.Text += "b";
        form.UseAsOriginal();
        Assert.Equal("The result exceeds the input limit. Use Copy result instead; original text unchanged.", form.status.Text);
        form.CopyResult();
        Assert.Equal("Result copied to the clipboard.", form.status.Text);
        Assert.Equal(form.preview.Text, Clipboard.GetText());
        form.Clear();
        Assert.Equal(("", "", "Cleared."), (form.input.Text, form.preview.Text, form.status.Text));
    }

    [Fact]
    public void CaptureRunsSaveTheWindow()
    {
        Installed(Open());
        // Old captures are deleted so the bitmaps below must come from these runs.
        foreach (string capture in new[] { "capture-qa-flow-en.png", "capture-listing-fr.png" }) File.Delete(Path.Combine(DataRoot, capture));
        // Application.Run returns only when the form closes, so these QA windows close on their
        // own after saving their capture.
        Application.Run(Open(qa: true, qaFlow: true));
        Application.Run(Open(qa: true, captureStore: true, uiOnly: true, language: "fr", listing: true));
        using (var flow = new Bitmap(Path.Combine(DataRoot, "capture-qa-flow-en.png"))) Assert.True(flow.Width > 900);
        using var store = new Bitmap(Path.Combine(DataRoot, "capture-listing-fr.png"));
        Assert.InRange(store.Width, 1300, 1366);
    }

    [Fact]
    public void QualityQaWritesProgressAndResults()
    {
        // QualityQa writes its progress and log into the same data root.
        Run(QualityQa.RunAsync());
        Assert.Equal("100", File.ReadAllText(Path.Combine(DataRoot, "progress.txt")));
        string[] log = File.ReadAllLines(Path.Combine(DataRoot, "quality-qa.txt"));
        // Lines two and three of the log, after the first line, must be these two PASS entries.
        Assert.Equal(["PASS setup and hashes", "PASS inference: This are a short test of local rewriting."], log.Skip(1).Take(2));
        // An exit code of 0 records that every QA step passed.
        Assert.Equal(0, Environment.ExitCode);
    }
}
