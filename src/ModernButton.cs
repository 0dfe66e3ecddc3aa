/*
 * A Button that draws itself as a rounded rectangle with hover, disabled and focus states. Mouse
 * enter and leave set the hovered flag and invalidate, and OnPaint uses that flag to pick the fill
 * colour. Every resize rebuilds the control's Region from the same rounded path, so painting and
 * clicks outside the corners are clipped. The corner radius is 9 at 96 DPI and scales with
 * DeviceDpi, for example 13 at 144 DPI.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AITextRewriter;

internal sealed partial class ModernButton : Button
{
    private bool hovered;

    internal ModernButton()
    {
        DoubleBuffered = true;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
    }

    protected override void OnMouseEnter(EventArgs args)
    {
        hovered = true;
        Invalidate();
        base.OnMouseEnter(args);
    }

    protected override void OnMouseLeave(EventArgs args)
    {
        hovered = false;
        Invalidate();
        base.OnMouseLeave(args);
    }

    protected override void OnSizeChanged(EventArgs args)
    {
        base.OnSizeChanged(args);
        // Sizes below 2 pixels in either direction are skipped, and the previous Region is kept.
        if (Width < 2 || Height < 2)
        {
            return;
        }
        int radius = (int)(9 * DeviceDpi / 96f);
        using GraphicsPath path = ModernShape.Rounded(new Rectangle(0, 0, Width, Height), radius);
        // The old Region is held so it can be disposed only after the new one has replaced it.
        Region? old = Region;
        Region = new Region(path);
        old?.Dispose();
    }

    protected override void OnPaint(PaintEventArgs args)
    {
        Color? parentColor = Parent?.BackColor;
        // Clearing with the parent's colour makes the corners outside the rounded shape blend in.
        // A transparent parent falls back to a fixed pale tone, and no parent falls back to white.
        args.Graphics.Clear(parentColor == Color.Transparent ? Color.FromArgb(243, 247, 245) : parentColor ?? Color.White);
        args.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        int radius = (int)(9 * DeviceDpi / 96f);
        using GraphicsPath path = ModernShape.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), radius);
        using SolidBrush brush = new(!Enabled
            ? Color.FromArgb(235, 240, 237)
            : hovered ? FlatAppearance.MouseOverBackColor : BackColor);
        using Pen border = new(Enabled ? FlatAppearance.BorderColor : Color.FromArgb(225, 232, 227));
        args.Graphics.FillPath(brush, path);
        args.Graphics.DrawPath(border, path);
        TextRenderer.DrawText(args.Graphics, Text, Font, ClientRectangle,
            Enabled ? ForeColor : Color.FromArgb(140, 155, 146),
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        // The focus rectangle is inset 5 pixels and is drawn only when focus cues are shown.
        if (Focused && ShowFocusCues)
        {
            ControlPaint.DrawFocusRectangle(args.Graphics, Rectangle.Inflate(ClientRectangle, -5, -5));
        }
    }
}
