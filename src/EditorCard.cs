/*
 * Hosts a TextBox in a panel that fills its parent and paints a heading, a detail line and a
 * character counter around the editor. The editor's text and focus events trigger repaints, so the
 * counter stays current and the border switches between a green focused tone and a pale idle tone.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AITextRewriter;

internal sealed class EditorCard : SurfacePanel
{
    private readonly TextBox editor;
    private readonly string title;
    private readonly string detail;

    internal EditorCard(string title, string detail, TextBox editor)
    {
        this.editor = editor;
        this.title = title;
        this.detail = detail;
        Dock = DockStyle.Fill;
        // The 48-pixel top and 26-pixel bottom padding leave bands for the labels and the counter
        // drawn in OnPaint.
        Padding = new Padding(20, 48, 20, 26);
        Controls.Add(editor);
        // Repainting on every text change keeps the counter equal to the editor's current length.
        editor.TextChanged += (_, _) => Invalidate();
        editor.GotFocus += (_, _) => { BorderColor = Color.FromArgb(54, 160, 130); Invalidate(); };
        editor.LostFocus += (_, _) => { BorderColor = Color.FromArgb(219, 232, 226); Invalidate(); };
    }

    protected override void OnPaint(PaintEventArgs args)
    {
        base.OnPaint(args);
        // Offsets are scaled from 96 DPI and truncated; at 144 DPI the scale is 1.5, so the
        // heading's top of 13 becomes 19.
        float scale = DeviceDpi / 96f;
        using (Font heading = new("Segoe UI Semibold", 11))
        using (Font secondary = new("Segoe UI", 8.5f))
        {
            TextRenderer.DrawText(args.Graphics, UiText.T(title), heading,
                new Rectangle(Padding.Left, (int)(13 * scale), Width / 2, (int)(24 * scale)), Color.FromArgb(25, 63, 53), TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(args.Graphics, UiText.T(detail), secondary,
                new Rectangle(Width / 2, (int)(16 * scale), Width / 2 - Padding.Right, (int)(20 * scale)), Color.FromArgb(88, 118, 105), TextFormatFlags.Right | TextFormatFlags.EndEllipsis);

            // A read-only editor shows only its length, while an editable one shows its length
            // against MaxLength.
            string counter = editor.ReadOnly ? UiText.Format("{0:N0} characters · Preview only", editor.TextLength)
                : UiText.Format("{0:N0} / {1:N0} characters", editor.TextLength, editor.MaxLength);
            // The counter sits 3 scaled pixels below the top of the bottom padding band and is
            // right-aligned within the horizontal padding.
            TextRenderer.DrawText(args.Graphics, counter, secondary, new Rectangle(Padding.Left, Height - Padding.Bottom + (int)(3 * scale), Width - Padding.Horizontal, Padding.Bottom), Color.FromArgb(100, 123, 113), TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
        }
    }
}
