/*
 * Builds a resizable modal message dialog whose text can be selected and copied, used instead of a
 * standard message box. Show creates a form on each call, fills it with a read-only text box that
 * InstallReadOnlyMenu gives a Copy and Select all menu, adds OK or Yes/No buttons, and returns the
 * chosen result. Titles, button labels and menu captions all pass through UiText.T.
 */
namespace AITextRewriter;

internal static class UiDialog
{
    internal static void InstallReadOnlyMenu(TextBox textBox)
    {
        var menu = new ContextMenuStrip();
        var copy = new ToolStripMenuItem();
        var selectAll = new ToolStripMenuItem();
        copy.Click += (_, _) =>
        {
            // Copy can throw ExternalException while another process holds the clipboard, so the
            // user is asked to retry instead of the error leaving the click handler.
            try { textBox.Copy(); }
            catch (System.Runtime.InteropServices.ExternalException)
            { Show(textBox, UiText.T("Clipboard is busy. Try Copy result again."), UiText.T("Copy"), MessageBoxButtons.OK, MessageBoxIcon.None); }
        };
        selectAll.Click += (_, _) => textBox.SelectAll();
        menu.Items.Add(copy); menu.Items.Add(selectAll);
        // Captions and enabled states are refreshed on each opening, so they follow the current
        // selection and the current UiText.T output.
        menu.Opening += (_, _) =>
        {
            copy.Text = UiText.T("Copy"); copy.Enabled = textBox.SelectionLength > 0;
            selectAll.Text = UiText.T("Select all"); selectAll.Enabled = textBox.TextLength > 0;
        };
        textBox.ContextMenuStrip = menu;
        // Mono's TextBox brings its own menu, which would be shown instead of this one.
        textBox.ContextMenu = null;
        // Ties the menu's lifetime to the text box so it is disposed along with it.
        textBox.Disposed += (_, _) => menu.Dispose();
    }

    // Dialogs are created per call.
    internal static DialogResult Show(
        IWin32Window? owner, string text, string title,
        MessageBoxButtons buttons = MessageBoxButtons.OK,
        MessageBoxIcon icon = MessageBoxIcon.None,
        MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
    {
        var dialog = new Form
        {
            Text = UiText.T(title), StartPosition = FormStartPosition.CenterParent,
            Size = new Size(680, 440), MinimumSize = new Size(500, 300),
            MinimizeBox = false, MaximizeBox = false, Font = new Font("Segoe UI", 10F), Padding = new Padding(16)
        };
        try
        {
            // Read-only TextBox is intentionally selectable; a Label is not.
            var message = new TextBox
            {
                Text = text, Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None,
                ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                BackColor = SystemColors.Control, TabStop = true
            };
            InstallReadOnlyMenu(message);
            // With right-to-left flow the first button added sits rightmost, so No is added before
            // Yes to appear to its right.
            var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 52, FlowDirection = FlowDirection.RightToLeft };
            Button AddButton(string label, DialogResult value)
            {
                var button = new Button { Text = UiText.T(label), DialogResult = value, AutoSize = true, MinimumSize = new Size(85, 36) };
                actions.Controls.Add(button);
                return button;
            }
            // In Yes/No mode No is the cancel button, so Escape answers No, and Enter picks Yes
            // unless Button2 is requested, which makes No the accept button.
            if (buttons == MessageBoxButtons.YesNo)
            {
                var no = AddButton("No", DialogResult.No);
                var yes = AddButton("Yes", DialogResult.Yes);
                dialog.CancelButton = no;
                dialog.AcceptButton = defaultButton == MessageBoxDefaultButton.Button2 ? no : yes;
            }
            else { var ok = AddButton("OK", DialogResult.OK); dialog.CancelButton = ok; dialog.AcceptButton = ok; }
            // The fill text box is added before the bottom panel so the panel keeps its own strip
            // of the dialog.
            dialog.Controls.Add(message); dialog.Controls.Add(actions);
            // AcceptButton is set on every path above, and focusing it makes Enter choose the
            // default answer at once.
            dialog.Shown += (_, _) => ((Control)dialog.AcceptButton!).Focus();
            return dialog.ShowDialog(owner);
        }
        // Disposing the form does not release its assigned font, so the font is disposed after it.
        finally { using (dialog.Font) dialog.Dispose(); }
    }
}
