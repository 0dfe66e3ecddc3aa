namespace AITextRewriter;

/// <summary>
/// Release details and install status of the selected profile, with Check updates, Restore
/// previous and Uninstall model.
/// </summary>
internal sealed class ModelInfoDialog : Form
{
    private readonly LocalAi ai;
    private readonly ModelProfile profile;
    private readonly TextBox details = new() { Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, BackColor = SystemColors.Control };
    private readonly Label status = new() { Dock = DockStyle.Bottom, Height = 44 };
    private readonly FlowLayoutPanel buttons = new() { Dock = DockStyle.Bottom, Height = 52, FlowDirection = FlowDirection.RightToLeft };
    private CancellationTokenSource? running;

    internal ModelInfoDialog(LocalAi ai, ModelProfile profile)
    {
        this.ai = ai;
        this.profile = profile;
        Text = UiText.T("Local AI · Model, release and storage");
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(820, 520);
        MinimizeBox = MaximizeBox = false;
        Font = new Font("Segoe UI", 10F);
        Padding = new Padding(16);
        // The panel flows right to left, so Close is added first to sit on the right.
        AddButton("Close", () => { if (running is null) Close(); else running.Cancel(); });
        AddButton("Uninstall model", Uninstall);
        AddButton("Restore previous", async () => await RestorePreviousAsync());
        AddButton("Check updates", async () => await CheckUpdatesAsync());
        UiDialog.InstallReadOnlyMenu(details);
        Controls.Add(details);
        var heading = new Label { Text = UiText.T("Selected model release and installation status"), Dock = DockStyle.Top, Height = 32, Font = new Font("Segoe UI Semibold", 11F) };
        Controls.Add(heading);
        Controls.Add(status);
        Controls.Add(buttons);
        // Focus starts on Close, so the details are not selected as the dialog opens.
        Shown += async (_, _) => { buttons.Controls[0].Focus(); await ShowDetailsAsync(); };
        // Disposing a form does not release the fonts assigned to it or its controls.
        Disposed += (_, _) => { heading.Font.Dispose(); Font.Dispose(); };
    }

    private LocalAi.Model Model => LocalAi.Catalogue[profile];

    /// <summary>
    /// Shows the recorded release, or the one setup would fetch, with the install status.
    /// </summary>
    internal async Task ShowDetailsAsync()
    {
        try
        {
            (LocalAi.Release? active, LocalAi.Release? previous) = ai.Releases(profile);
            LocalAi.Release release = active ?? await LocalAi.CurrentReleaseAsync(profile, CancellationToken.None);
            bool present = active is not null && File.Exists(ai.ModelPath(profile, active));
            details.Text = UiText.Format("Model / quantization: {0}\r\nRepository: {1}\r\nPinned release revision: {2}\r\nSHA-256: {3}\r\nSource: {4}",
                    Model.File, Model.Repository, release.Revision, release.Sha256, LocalAi.ModelUri(profile, release))
                + "\r\n\r\n" + UiText.Format("{0}: {1:F2} GB download; target {2} GB VRAM, {3} GB system RAM. 4,096-token context. ", UiText.T(Model.Label), Model.DownloadGb, Model.VramGb, Model.RamGb)
                + (Model.Experimental ? UiText.T("Experimental: not tested on this GPU tier. ") : "")
                + UiText.T("Model quality, language and available memory affect results. VRAM also holds context and runtime, not just weights. Always review facts.")
                + "\r\n\r\n" + UiText.T(present ? "Model file present. Its SHA-256 is checked before inference; presence alone is not verification." : "Model not installed. Initial setup downloads this pinned release.")
                + (previous is null ? "" : "\r\n" + UiText.T("Previous release: ") + previous.Revision);
        }
        catch (Exception error) { details.Text = UiText.Error(error); }
    }

    internal Task CheckUpdatesAsync() => RunAsync(async token =>
    {
        if (ai.Releases(profile).Active is not LocalAi.Release active)
        {
            status.Text = UiText.T("Install the current model with Initial setup before updating it.");
            return;
        }
        status.Text = UiText.T("Checking model release metadata online; your text stays local…");
        LocalAi.Release available = await LocalAi.CurrentReleaseAsync(profile, token);
        if (available.Sha256 == active.Sha256)
        {
            status.Text = UiText.T("No new model weights found for this model and quantization. Repository-only changes do not require a download.");
            return;
        }
        string offer = UiText.Format("Current: {0}\r\nAvailable: {1}\r\nModel: {2}\r\nSize: {3:F2} GB\r\nSHA-256: {4}\r\n\r\n", active.Revision, available.Revision, Model.File, available.Size / 1e9, available.Sha256)
            + UiText.T("Download and activate this revision? The previous model is kept for rollback. The new release is not quality- or runtime-tested by this app. A larger file may require more memory; compatibility and improved quality are not guaranteed.");
        if (UiDialog.Show(this, offer, "Model update available", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
        {
            status.Text = UiText.T("Model unchanged.");
            return;
        }
        await ai.UpdateAsync(profile, available, token);
        status.Text = UiText.T("Selected model release changed after hash verification. Review its results; see Model info for the exact revision.");
    });

    internal Task RestorePreviousAsync() => RunAsync(async token =>
    {
        if (ai.Releases(profile).Previous is not LocalAi.Release previous)
        {
            status.Text = UiText.T("No previous release recorded.");
            return;
        }
        if (UiDialog.Show(this, UiText.T("Restore the previous verified model file?") + "\r\n" + UiText.T("Previous release: ") + previous.Revision,
            "Restore model release", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
        {
            return;
        }
        status.Text = UiText.T("Checking previous model…");
        await ai.RestorePreviousAsync(profile, token);
        status.Text = UiText.T("Selected model release changed after hash verification. Review its results; see Model info for the exact revision.");
    });

    private async void Uninstall()
    {
        try
        {
            if (ai.Releases(profile).Active is LocalAi.Release active && UiDialog.Show(this,
                UiText.T("Delete only this downloaded model?") + "\r\n" + UiText.T("Revision: ") + active.Revision + "\r\n\r\n"
                + UiText.T("Other models and your text will remain. Initial setup can download this same release again; internet is required."),
                "Confirm model removal", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            UiDialog.Show(this, UiText.T(ai.Uninstall(profile) ? "Selected model removed. Initial setup downloads the same pinned release again." : "Selected model was already absent."), "Model removal");
        }
        catch (Exception error) { UiDialog.Show(this, UiText.T("Model could not be removed. ") + UiText.Error(error), "Model removal"); }
        await ShowDetailsAsync();
    }

    private async Task RunAsync(Func<CancellationToken, Task> work)
    {
        using var cancellation = running = new CancellationTokenSource();
        foreach (Control button in buttons.Controls) button.Enabled = button == buttons.Controls[0];
        try { await work(cancellation.Token); }
        catch (OperationCanceledException) { status.Text = UiText.T("Model operation cancelled. Active release unchanged."); }
        catch (Exception error) { status.Text = UiText.T("Model operation failed; active release unchanged. ") + UiText.Error(error); }
        finally
        {
            running = null;
            foreach (Control button in buttons.Controls) button.Enabled = true;
        }
        await ShowDetailsAsync();
    }

    private void AddButton(string key, Action click)
    {
        var button = new Button { Text = UiText.T(key), AutoSize = true, MinimumSize = new Size(110, 36) };
        button.Click += (_, _) => click();
        buttons.Controls.Add(button);
    }
}
