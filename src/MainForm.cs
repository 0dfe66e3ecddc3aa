namespace AITextRewriter;

internal sealed class MainForm : Form
{
    internal MainForm(bool qa, bool captureStore, bool qaFlow, bool uiOnly, string? language, bool listingCapture) { }
}
