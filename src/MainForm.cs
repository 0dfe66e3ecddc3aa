/*
 * Builds the main window and drives LocalAi from it. Toolbar actions take the selection, or the
 * whole input, run a rewrite or setup through RunAsync, and show the result in the read-only
 * preview. RunAsync owns the single cancellation source, disables the action buttons while work
 * runs, and turns any exception into a status line. The preview remembers the input text and range
 * it came from, so Use as original applies it only while that text is unchanged. Visible strings
 * pass through UiText, and ApplyTexts reapplies them after a language switch. In QA mode the form
 * saves a screenshot of itself and closes.
 */
using System.Net.Http;
using System.Runtime.InteropServices;

namespace AITextRewriter;

/// <summary>
/// The main window: the original text, the rewrite actions, the model profile and the preview.
/// </summary>
internal sealed class MainForm : Form, IProgress<int>
{
    /// <summary>
    /// Filled into the input only by the QA and listing runs.
    /// </summary>
    private const string Sample = "This are a short test of local rewriting.";
    /// <summary>
    /// Always resolved in portable mode, so data sits beside the executable.
    /// </summary>
    private readonly string dataRoot = LocalAi.DataRoot(AppContext.BaseDirectory, true);
    private readonly LocalAi ai;
    /// <summary>
    /// Detected once. Recommended sets the first profile selection, and the GPU and memory figures
    /// gate setup and GPU offload.
    /// </summary>
    private readonly HardwareInfo hardware = HardwareInfo.Detect();
    /// <summary>
    /// MaxLength uses the same limit LocalAi enforces.
    /// </summary>
    internal readonly TextBox input = new() { Multiline = true, MaxLength = LocalAi.InputLimit, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 11F) };
    internal readonly TextBox preview = new() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill, BackColor = Color.White, Font = new Font("Segoe UI", 11F) };
    /// <summary>
    /// The selected index is the ModelProfile value (see Profile).
    /// </summary>
    internal readonly ComboBox profiles = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 270 };
    /// <summary>
    /// Positions match RewritePolicy.Languages; the items show translated names.
    /// </summary>
    internal readonly ComboBox targets = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
    /// <summary>
    /// Positions match UiText.Codes and UiText.Names.
    /// </summary>
    private readonly ComboBox languages = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
    private readonly Label summary = new() { AutoSize = true, ForeColor = Color.FromArgb(88, 118, 105) };
    internal readonly Label status = new() { AutoSize = true, MaximumSize = new Size(820, 0), Padding = new Padding(8, 4, 0, 0) };
    private readonly FlowLayoutPanel translation = new() { AutoSize = true, Visible = false, Margin = Padding.Empty };
    private readonly ToolTip tips = new();
    /// <summary>
    /// Every button here is disabled while a job runs.
    /// </summary>
    private readonly List<Button> actions = [];
    /// <summary>
    /// These three are set separately by SetBusy, since they follow other rules than the action
    /// buttons.
    /// </summary>
    private readonly Button cancel, useOriginal, copyResult;
    /// <summary>
    /// Non-null only while RunAsync runs, so Cancel reaches the current job and nothing else.
    /// </summary>
    private CancellationTokenSource? running;
    /// <summary>
    /// The current status as a function, re-evaluated by ApplyTexts after a language switch.
    /// </summary>
    private Func<string> statusText = () => UiText.T("Paste text, select an action, and review the result.");
    // The original text and the passage that the preview was made from, for Use as original.
    private string? previewSource;
    /// <summary>
    /// The range within previewSource that the preview replaces; a null previewSource means no
    /// preview can be applied.
    /// </summary>
    private int previewStart, previewLength;

    /// <summary>
    /// qa turns on the screenshot-and-close run. qaFlow also runs a Correct rewrite of the sample
    /// first, listingCapture fills the sample, uiOnly only changes the capture name, and
    /// captureStore fixes the window at 1366 by 768.
    /// </summary>
    internal MainForm(bool qa, bool captureStore, bool qaFlow, bool uiOnly, string? language, bool listingCapture)
    {
        ai = new LocalAi(dataRoot);
        // A UI-only capture shows the language passed in without saving it.
        UiText.Select(language ?? UiPreferences.Load(dataRoot));
        Text = UiText.T("AI Text Rewriter");
        Font = new Font("Segoe UI", 9.5F);
        BackColor = Color.FromArgb(243, 247, 245);
        Size = captureStore ? new Size(1366, 768) : new Size(1280, 820);
        MinimumSize = new Size(960, 640);
        StartPosition = FormStartPosition.CenterScreen;

        var header = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(16, 12, 16, 4) };
        header.Controls.Add(new Label { Text = UiText.T("LOCAL AI  /  YOUR WORDS, REFINED"), AutoSize = true, Font = new Font("Segoe UI Semibold", 14F), ForeColor = Color.FromArgb(25, 63, 53) });
        header.Controls.Add(summary);
        header.Controls.Add(new Label { Text = UiText.T(UiText.AdvisoryNotice), AutoSize = true, MaximumSize = new Size(1200, 0), ForeColor = Color.FromArgb(120, 90, 40) });

        var toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(14, 4, 14, 4) };
        // foreach gives each iteration its own mode variable, so every button rewrites in its own
        // mode.
        foreach (RewriteMode mode in new[] { RewriteMode.Correct, RewriteMode.Summarize, RewriteMode.Simplify, RewriteMode.Professional })
        {
            toolbar.Controls.Add(Action(mode.ToString(), async () => await RewriteAsync(mode)));
        }
        // Translate only reveals the target-language row; the Apply button in that row starts the
        // translation.
        toolbar.Controls.Add(Action("Translate", () => { translation.Visible = true; SetStatus(() => UiText.T("Choose the target language above, then press Apply to translate the original text.")); }));
        translation.Controls.Add(new Label { Text = UiText.T("Translate to"), AutoSize = true, Padding = new Padding(6, 12, 0, 0) });
        translation.Controls.Add(targets);
        translation.Controls.Add(Action("Apply", async () => await RewriteAsync(RewriteMode.Translate)));
        targets.Margin = new Padding(4, 9, 4, 4);
        toolbar.Controls.Add(translation);

        var settings = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(14, 0, 14, 4) };
        profiles.Margin = languages.Margin = new Padding(4, 9, 4, 4);
        settings.Controls.Add(profiles);
        settings.Controls.Add(Action("Initial setup", async () => await SetupAsync()));
        settings.Controls.Add(Action("Model info", () => { using var dialog = new ModelInfoDialog(ai, Profile); dialog.ShowDialog(this); }));
        settings.Controls.Add(Action("Help", ShowHelp));
        // Cancel is not added to actions, so it stays usable while work runs; when idle, running
        // is null and the click does nothing.
        settings.Controls.Add(cancel = Button("Cancel", () => running?.Cancel()));
        settings.Controls.Add(new Label { Text = UiText.T("Interface language"), AutoSize = true, Padding = new Padding(12, 12, 0, 0) });
        settings.Controls.Add(languages);

        var editors = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(16, 6, 16, 0) };
        editors.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        editors.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        editors.Controls.Add(Card("01  Original text", "SOURCE LANGUAGE · AUTO", input,
            "Start with your words.\r\nPaste a draft here, or select just the passage you want to improve."), 0, 0);
        editors.Controls.Add(Card("02  AI rewrite", "REVIEW BEFORE APPLYING", preview,
            "A clearer version starts here.\r\nChoose an action above to generate your local AI rewrite."), 1, 0);
        UiDialog.InstallReadOnlyMenu(preview);
        InstallEditingMenu();

        var footer = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(14, 4, 14, 10) };
        footer.Controls.Add(useOriginal = Button("Use as original", UseAsOriginal));
        footer.Controls.Add(copyResult = Button("Copy result", CopyResult));
        footer.Controls.Add(Action("Clear", Clear));
        footer.Controls.Add(status);
        // The Fill control is added first and the header last. Windows Forms docks controls in
        // reverse order of addition, so the header goes on top and the editors fill the space that
        // remains.
        Controls.Add(editors);
        Controls.Add(footer);
        Controls.Add(settings);
        Controls.Add(toolbar);
        Controls.Add(header);

        FillLists();
        // The recommended profile's enum value doubles as the list index, because the list follows
        // Catalogue's order.
        profiles.SelectedIndex = (int)hardware.Recommended;
        targets.SelectedIndex = 0;
        languages.SelectedIndex = Array.IndexOf(UiText.Codes, UiText.Language);
        // The handlers are attached after the initial selections, so setting those selections
        // shows no "Model changed" status and saves no language.
        profiles.SelectedIndexChanged += (_, _) => SetStatus(() => UiText.T("Model changed. See Model info for memory and quality limits; Initial setup downloads only this profile."));
        languages.SelectedIndexChanged += (_, _) => SwitchLanguage(UiText.Codes[languages.SelectedIndex]);
        // A new or cleared preview re-decides whether Use as original and Copy result can be
        // enabled.
        preview.TextChanged += (_, _) => SetBusy(running is not null);
        SetBusy(false);
        ApplyTexts();
        if (qa)
        {
            // Waiting for Shown puts the window on screen before it is copied.
            Shown += async (_, _) =>
            {
                if (listingCapture) input.Text = Sample;
                if (qaFlow)
                {
                    input.Text = Sample;
                    await RewriteAsync(RewriteMode.Correct);
                }
                SaveCapture(listingCapture ? "listing" : uiOnly ? "ui" : qaFlow ? "qa-flow" : "qa");
                Close();
            };
        }
    }

    private ModelProfile Profile => (ModelProfile)profiles.SelectedIndex;

    /// <summary>
    /// Rewrites the selected passage, or the whole text when nothing is selected, into the preview.
    /// </summary>
    internal async Task RewriteAsync(RewriteMode mode)
    {
        // The whole input is kept alongside the range, so UseAsOriginal can later check that
        // nothing changed.
        string original = input.Text;
        int start = input.SelectionLength > 0 ? input.SelectionStart : 0;
        int length = input.SelectionLength > 0 ? input.SelectionLength : original.Length;
        string text = original.Substring(start, length);
        if (string.IsNullOrWhiteSpace(text))
        {
            SetStatus(() => UiText.T("Enter or paste some text first."));
            return;
        }
        // Read for every mode; LocalAi ignores it unless the mode is Translate.
        string target = RewritePolicy.Languages[targets.SelectedIndex];
        await RunAsync(() => UiText.T("Detecting source language and rewriting locally…"), async token =>
        {
            var advisories = new List<RewriteAdvisory>();
            preview.Text = await ai.RewriteAsync(mode, Profile, hardware, text, target, token, advisories.Add);
            (previewSource, previewStart, previewLength) = (original, start, length);
            var notes = new List<string> { "Review meaning, dates and conditions before applying. AI can make mistakes.", advisories.Count == 0 ? UiText.UnverifiedResult : UiText.FlaggedResult };
            notes.AddRange(advisories.Distinct().Select(AdvisoryText));
            // Segments is applied again to the selected text only to tell whether block processing
            // took place.
            if (RewritePolicy.Segments(text).Count > 1)
            {
                notes.Add("Long input processed in blocks. Translation sees limited adjacent context, not the whole document. Check references and terminology.");
            }
            // Notes stay catalogue keys inside the lambda, so a later language switch shows them
            // again translated.
            SetStatus(() => string.Join(" ", notes.Select(UiText.T)));
        }, error => error is OperationCanceledException ? UiText.T("Cancelled. Original text unchanged.")
            : error is IOException or UnauthorizedAccessException ? UiText.T("Cannot access local model files. Check folder permissions or use a writable portable location. Original text unchanged.")
            : UiText.Error(error));
    }

    internal async Task SetupAsync()
    {
        ModelProfile profile = Profile;
        // Experimental profiles need confirmation, with No as the default button.
        if (LocalAi.Catalogue[profile].Experimental && UiDialog.Show(this, UiText.T("Download this experimental model? Existing models will be kept."),
            "Large model download", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
        {
            return;
        }
        await RunAsync(() => UiText.T("Initial setup…"), async token =>
        {
            // The form itself is the progress sink.
            await ai.SetupAsync(profile, hardware, this, token);
            SetStatus(() => UiText.T("Initial setup complete. Local AI is ready."));
        }, error => error is OperationCanceledException ? UiText.T("Initial setup cancelled. You can retry.")
            : error is UnauthorizedAccessException ? UiText.T("Initial setup needs a writable data folder. Move the portable folder to a writable location and retry.")
            : error is HttpRequestException ? UiText.T("Initial setup failed. Check the connection and retry.")
            : UiText.T("Initial setup failed. ") + UiText.Error(error));
    }

    // Setup reports on the UI thread, so the percentage is shown at once and never after the result.
    void IProgress<int>.Report(int value) => SetStatus(() => UiText.T("Initial setup…") + " " + value + "%");

    internal void UseAsOriginal()
    {
        // Compares the whole current input with the text the preview was made from. Any edit since
        // then, or no preview at all, blocks applying.
        if (input.Text != previewSource)
        {
            SetStatus(() => UiText.T("Original text changed. Generate a new preview before applying."));
        }
        else if (input.TextLength - previewLength + preview.TextLength > input.MaxLength)
        {
            // The length after replacing the range is checked; for example, 11,900 − 100 + 300 =
            // 12,100 exceeds the 12,000 limit.
            SetStatus(() => UiText.T("The result exceeds the input limit. Use Copy result instead; original text unchanged."));
        }
        else
        {
            // Replacing the selection, unlike setting Text, keeps the change in the undo buffer.
            input.Select(previewStart, previewLength);
            input.SelectedText = preview.Text;
            SetStatus(() => UiText.T("Result applied to the original text. Use Ctrl+Z in the input box to undo."));
        }
    }

    internal void CopyResult()
    {
        try
        {
            // The clipboard may be held by another process, which surfaces as ExternalException.
            Clipboard.SetText(preview.Text);
            SetStatus(() => UiText.T("Result copied to the clipboard."));
        }
        catch (ExternalException) { SetStatus(() => UiText.T("Clipboard is busy. Try Copy result again.")); }
    }

    internal void Clear()
    {
        input.Clear();
        preview.Clear();
        // Clearing previewSource keeps an old preview from being applied to new text.
        previewSource = null;
        SetStatus(() => UiText.T("Cleared."));
    }

    internal void SwitchLanguage(string code)
    {
        // The language changes for this session even when saving fails. ApplyTexts runs
        // afterwards, so that failure status is shown in the new language too.
        UiText.Select(code);
        try { UiPreferences.Save(dataRoot, code); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            SetStatus(() => UiText.T("Language changed for this session. The preference could not be saved; check folder permissions."));
        }
        ApplyTexts();
    }

    /// <summary>
    /// Each paragraph is a catalogue key, translated when the dialog opens.
    /// </summary>
    private void ShowHelp() => UiDialog.Show(this, string.Join("\r\n\r\n", new[]
    {
        UiText.AdvisoryNotice,
        "Check updates contacts this model's Hugging Face repository, without sending your text. It checks the same model and quantization only, not other model families. Downloads require confirmation; newer does not guarantee better or runtime-compatible. Reinstalling uses the selected release. Updates retain the previous file for rollback; older files still use disk space. Removing this model keeps other releases, models, runtime and your text.",
        "Translation uses paragraph-aware blocks with at most 400 characters of adjacent source context per side, not whole-document memory. Only selected text is available when you select a passage.",
        "A larger or updated model may improve quality, but this is not guaranteed. Review facts. A 5 GB model on a 6 GB GPU does not guarantee enough memory for context.",
        "12–32 GB profiles have not been hardware- or quality-validated here and are never auto-selected."
    }.Select(UiText.T)), "AI guidance and help");

    /// <summary>
    /// Any advisory value not listed gets the quotation message.
    /// </summary>
    private static string AdvisoryText(RewriteAdvisory advisory) => advisory switch
    {
        RewriteAdvisory.AddedWrapper => "The AI returned an added wrapper. Review the output independently before applying it.",
        RewriteAdvisory.RequestedEditUncertain => "The AI may not have performed the requested edit. Review the output independently before applying it.",
        RewriteAdvisory.SummaryNotConcise => "The summary may not be concise. Review the output independently before applying it.",
        RewriteAdvisory.LanguageMismatch => "The output may be in a different language than requested. Verify it with another source before applying it.",
        _ => "The AI may have omitted or changed a protected quotation. Compare it with the original before applying it.",
    };

    /// <summary>
    /// running is set before the work starts and cleared in finally. Every exception, including
    /// cancellation, is turned into a status by failure rather than propagated. With all actions
    /// disabled, only one job runs at a time.
    /// </summary>
    private async Task RunAsync(Func<string> busy, Func<CancellationToken, Task> work, Func<Exception, string> failure)
    {
        using var cancellation = running = new CancellationTokenSource();
        SetBusy(true);
        SetStatus(busy);
        try { await work(cancellation.Token); }
        catch (Exception error) { SetStatus(() => failure(error)); }
        finally
        {
            running = null;
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        foreach (Button action in actions) action.Enabled = !busy;
        cancel.Enabled = busy;
        // The result buttons also need a non-empty preview, so they stay off until a rewrite
        // produces text.
        useOriginal.Enabled = copyResult.Enabled = !busy && preview.TextLength > 0;
    }

    // The status is kept as a function, so a language switch shows it again in the new language.
    private void SetStatus(Func<string> text)
    {
        statusText = text;
        status.Text = text();
    }

    private void FillLists()
    {
        // Items are replaced in place, so the selection stays and no change is reported.
        void Fill(ComboBox box, string[] texts)
        {
            for (int index = 0; index < texts.Length; index++)
            {
                // Existing items are overwritten and only missing ones added; the lists keep a
                // fixed length, so nothing is removed.
                if (index < box.Items.Count) box.Items[index] = texts[index];
                else box.Items.Add(texts[index]);
            }
        }
        Fill(profiles, LocalAi.Catalogue.Values.Select(model => UiText.T(model.Label)).ToArray());
        Fill(targets, RewritePolicy.Languages.Select(UiText.T).ToArray());
        Fill(languages, UiText.Names);
    }

    /// <summary>
    /// Shows every text in the interface language; text already on screen is translated in place.
    /// </summary>
    private void ApplyTexts()
    {
        void Refresh(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                // Only buttons and labels carry translatable text; child controls are visited
                // recursively.
                if (control is ButtonBase or Label) control.Text = UiText.Refresh(control.Text);
                // Editor cards draw their headings in the current language when repainted.
                control.Invalidate();
                Refresh(control);
            }
        }
        Refresh(this);
        // The lists are refilled after the controls, and the status is re-evaluated from its
        // stored function.
        FillLists();
        summary.Text = hardware.Summary;
        status.Text = statusText();
        tips.SetToolTip(profiles, UiText.T("Local model profile. Large profiles are experimental. Open Model info for download size and memory targets."));
        tips.SetToolTip(useOriginal, UiText.T("Puts the reviewed result back into the original input text."));
    }

    /// <summary>
    /// The label is translated now; ApplyTexts re-translates it after a language switch.
    /// </summary>
    private Button Button(string key, Action click)
    {
        var button = new ModernButton
        {
            Text = UiText.T(key), AutoSize = true, MinimumSize = new Size(96, 38), Padding = new Padding(8, 0, 8, 0),
            BackColor = Color.White, ForeColor = Color.FromArgb(25, 63, 53)
        };
        button.FlatAppearance.BorderColor = Color.FromArgb(200, 220, 211);
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(226, 243, 236);
        button.Click += (_, _) => click();
        return button;
    }

    // An action is off while a rewrite or setup runs.
    private Button Action(string key, Action click)
    {
        Button button = Button(key, click);
        actions.Add(button);
        return button;
    }

    /// <summary>
    /// The hint label sits over the editor and shows only while the editor is empty; clicking it
    /// focuses the editor.
    /// </summary>
    private static EditorCard Card(string title, string detail, TextBox editor, string cue)
    {
        var card = new EditorCard(title, detail, editor) { Margin = new Padding(6) };
        // Windows Forms on .NET Framework has no placeholder text, so a label shows it while the box is empty.
        var hint = new Label { Text = UiText.T(cue), AutoSize = true, ForeColor = Color.FromArgb(140, 155, 146), BackColor = editor.BackColor, Location = new Point(24, 56) };
        hint.Click += (_, _) => editor.Focus();
        editor.TextChanged += (_, _) => hint.Visible = editor.TextLength == 0;
        card.Controls.Add(hint);
        hint.BringToFront();
        return card;
    }

    private void InstallEditingMenu()
    {
        var menu = new ContextMenuStrip();
        // Each item keeps its key, so Opening can translate its text each time the menu opens.
        var items = new (string Key, Action Click)[] { ("Undo", input.Undo), ("Cut", input.Cut), ("Copy", input.Copy), ("Paste", input.Paste), ("Select all", input.SelectAll) }
            .Select(item => (item.Key, Menu: new ToolStripMenuItem(null, null, (_, _) => item.Click()))).ToArray();
        menu.Items.AddRange(items.Select(item => item.Menu).ToArray());
        // Labels are refreshed on each opening, so a language switch applies without rebuilding.
        menu.Opening += (_, _) => { foreach (var item in items) item.Menu.Text = UiText.T(item.Key); };
        input.ContextMenuStrip = menu;
        // Mono's TextBox brings its own menu, which would be shown instead of this one.
        input.ContextMenu = null;
    }

    private void SaveCapture(string name)
    {
        Directory.CreateDirectory(dataRoot);
        // Refresh and DoEvents paint pending changes before the screen is copied.
        Refresh();
        Application.DoEvents();
        // Mono's DrawToBitmap leaves out child controls, so the window is copied from the screen.
        using var image = new Bitmap(ClientSize.Width, ClientSize.Height);
        using (Graphics graphics = Graphics.FromImage(image)) graphics.CopyFromScreen(PointToScreen(Point.Empty), Point.Empty, ClientSize);
        // The file name carries the capture kind and the interface language, so captures in each
        // language sit side by side.
        image.Save(Path.Combine(dataRoot, $"capture-{name}-{UiText.Language}.png"), System.Drawing.Imaging.ImageFormat.Png);
    }
}
