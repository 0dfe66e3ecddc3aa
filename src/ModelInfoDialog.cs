namespace AITextRewriter;

internal sealed class ModelInfoDialog(LocalAi ai, ModelProfile profile) : Form
{
}
