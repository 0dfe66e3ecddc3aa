/*
 * Lists the five rewrite modes, each pinned to a fixed integer value.
 */
namespace AITextRewriter;

public enum RewriteMode
{
    Correct = 0,
    Summarize = 1,
    Simplify = 2,
    Professional = 3,
    Translate = 4,
}
