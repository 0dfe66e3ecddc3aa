/*
 * Lists five advisory flags for a rewrite, each with a fixed integer value.
 */
namespace AITextRewriter;

public enum RewriteAdvisory
{
    AddedWrapper = 0,
    RequestedEditUncertain = 1,
    SummaryNotConcise = 2,
    LanguageMismatch = 3,
    ProtectedQuotationChanged = 4,
}
