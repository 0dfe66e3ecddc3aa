/*
 * Tests the checks and text handling around engine calls: naming problems in a result, retrying
 * generation once with those problems added to the prompt, and hiding quotations behind tokens
 * before restoring them. It also covers splitting long text into segments and building bounded
 * neighbour context for translation. The generation tests pass local delegates for the engine and
 * for language detection, and they record the prompts and advisories those delegates produce.
 */
namespace AITextRewriter.Tests;

public class RewritePolicyTests
{
    private const string Source = "The meeting on Monday was moved because the room was booked, and everyone agreed to meet on Tuesday at ten instead.";

    [Fact]
    public void ResultIssueNamesWrapperUnchangedCopyAndLongSummary()
    {
        // A result that is only whitespace counts as an empty document.
        Assert.Equal("The engine returned an empty document.", RewritePolicy.ResultIssue(RewriteMode.Correct, "Text", " "));
        Assert.StartsWith("The engine added a JSON string wrapper", RewritePolicy.ResultIssue(RewriteMode.Correct, "Hello there.", "\"Hello there.\""));
        // A source that is itself a JSON string may come back quoted, if the text changed.
        Assert.Null(RewritePolicy.ResultIssue(RewriteMode.Correct, "\"Helo there.\"", "\"Hello there.\""));
        Assert.StartsWith("The engine added a formula-style wrapper", RewritePolicy.ResultIssue(RewriteMode.Correct, "Hello.", "=\"Hello.\""));
        // Trailing spaces do not count as a change, so in Simplify mode this output is an
        // unchanged copy.
        Assert.StartsWith("The document was copied unchanged.", RewritePolicy.ResultIssue(RewriteMode.Simplify, Source, Source + "  "));
        // In Correct mode an unchanged copy is accepted, because the text may already be correct.
        Assert.Null(RewritePolicy.ResultIssue(RewriteMode.Correct, Source, Source));
        // Swapping one word keeps the summary as long as the source, so it is flagged; a much
        // shorter summary passes.
        Assert.StartsWith("The summary is insufficiently concise.", RewritePolicy.ResultIssue(RewriteMode.Summarize, Source, Source.Replace("ten", "10")));
        Assert.Null(RewritePolicy.ResultIssue(RewriteMode.Summarize, Source, "The meeting moved to Tuesday at ten."));
    }

    [Fact]
    public async Task GenerateCheckedRetriesOnceWithTheIssuesAndReportsWhatRemainsAsync()
    {
        var prompts = new List<string>();
        var advisories = new List<RewriteAdvisory>();
        Task<string> Copy(string prompt, CancellationToken token) { prompts.Add(prompt); return Task.FromResult(Source); }
        Task<string> Detect(string text, CancellationToken token) => Task.FromResult("French");
        // The engine always returns the source unchanged, and detection answers French where
        // English was requested.
        string result = await RewritePolicy.GenerateCheckedAsync(RewriteMode.Summarize, Source, "Base.", "English", Copy, Detect, CancellationToken.None, advisories.Add);
        Assert.Equal(Source, result);
        // Exactly two calls are made, the first attempt and one retry.
        Assert.Equal(2, prompts.Count);
        Assert.StartsWith("Base. Previous attempt needs revision: The document was copied unchanged.", prompts[1]);
        // When the retry still has problems, the last result is returned with these advisories in
        // this order instead of an error.
        Assert.Equal([RewriteAdvisory.RequestedEditUncertain, RewriteAdvisory.SummaryNotConcise, RewriteAdvisory.LanguageMismatch], advisories);
    }

    [Fact]
    public async Task GenerateCheckedReturnsAFixedRetryAndRefusesTwoEmptyResultsAsync()
    {
        var answers = new Queue<string>(["", "Fixed."]);
        var prompts = new List<string>();
        Task<string> Next(string prompt, CancellationToken token) { prompts.Add(prompt); return Task.FromResult(answers.Dequeue()); }
        // Detection returns a language outside the supported list.
        Task<string> Unknown(string text, CancellationToken token) => Task.FromResult("Klingon");
        var advisories = new List<RewriteAdvisory>();
        Assert.Equal("Fixed.", await RewritePolicy.GenerateCheckedAsync(RewriteMode.Correct, "Fixd.", "Base.", "English", Next, Unknown, CancellationToken.None, advisories.Add));
        Assert.Contains("Previous attempt returned an empty document.", prompts[1]);
        // Even though detection returned an unsupported language, no language advisory is reported
        // for it.
        Assert.Empty(advisories);
        // Two empty answers in a row are refused with InvalidDataException instead of returned.
        await Assert.ThrowsAsync<InvalidDataException>(() => RewritePolicy.GenerateCheckedAsync(RewriteMode.Correct, "Text", "Base.", "English",
            (_, _) => Task.FromResult(""), Unknown, CancellationToken.None));
    }

    [Fact]
    public async Task GenerateCheckedNamesMissingQuotationTokensAsync()
    {
        var prompts = new List<string>();
        Task<string> Drop(string prompt, CancellationToken token) { prompts.Add(prompt); return Task.FromResult("She said hi."); }
        var advisories = new List<RewriteAdvisory>();
        // The final argument lists the tokens that must survive; the empty target language and
        // empty detection keep the language check out of this test.
        await RewritePolicy.GenerateCheckedAsync(RewriteMode.Correct, "She said [[QUOTE_0]].", "Base.", "", Drop, (_, _) => Task.FromResult(""),
            CancellationToken.None, advisories.Add, ["[[QUOTE_0]]"]);
        // The retry prompt names each missing token.
        Assert.Contains("Retain these quotation tokens unchanged with their original attributions: [[QUOTE_0]].", prompts[1]);
        Assert.Equal([RewriteAdvisory.ProtectedQuotationChanged], advisories);
    }

    [Fact]
    public void QuotationsAreProtectedWithUniqueKeysAndRestored()
    {
        string text = "He wrote [[QUOTE_0]] and «un» then “two” and \"three\"\nbut \"not\r\nthis\".";
        (string source, Dictionary<string, string> quotes) = RewritePolicy.ProtectQuotes(text);
        // The [[QUOTE_0]] already in the text is left alone, and the new key becomes [[QUOTE_0_]]
        // so every key stays unique. Guillemets, curly quotes and straight quotes are all
        // replaced, but a straight-quoted span that crosses a line break is not.
        Assert.Equal("He wrote [[QUOTE_0]] and [[QUOTE_0_]] then [[QUOTE_1]] and [[QUOTE_2]]\nbut \"not\r\nthis\".", source);
        // Values follow the order in which the quotations appear.
        Assert.Equal(["«un»", "“two”", "\"three\""], quotes.Values);
        // Restoring reverses the protection exactly, including the text that looked like a token.
        Assert.Equal(text, RewritePolicy.RestoreQuotes(source, quotes));
    }

    [Fact]
    public void SegmentsPreferLineThenSentenceThenSpaceThenHardCut()
    {
        // A limit of 3 is rejected, while a limit of 4 works further below.
        Assert.Throws<ArgumentOutOfRangeException>(() => RewritePolicy.Segments("text", 3));
        // A line break is the preferred cut, and spaces at the outer edges are trimmed.
        Assert.Equal(["ab cd", "ef gh"], RewritePolicy.Segments(" ab cd\nef gh ", 8));
        // "Ab. Cd. Ef" would be 10 characters, over the limit of 9, so the cut falls after the
        // sentence end "Ab. Cd.".
        Assert.Equal(["Ab. Cd.", "Ef gh"], RewritePolicy.Segments("Ab. Cd. Ef gh", 9));
        // The 11 characters exceed 9, so the cut falls at the last space that fits, after "abc
        // def".
        Assert.Equal(["abc def", "ghi"], RewritePolicy.Segments("abc def ghi", 9));
        // With no spaces, the text is cut hard every 4 characters.
        Assert.Equal(["abcd", "efgh", "ij"], RewritePolicy.Segments("abcdefghij", 4));
        // A surrogate pair at the cut moves to the next chunk whole.
        Assert.Equal(["abc", "😀d"], RewritePolicy.Segments("abc😀d", 4));
    }

    [Fact]
    public void TranslationReferenceGivesBoundedNeighboursWithoutSplittingPairs()
    {
        // An index past the last segment and a length of 1 are both rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => RewritePolicy.TranslationReference(["a"], 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => RewritePolicy.TranslationReference(["a"], 0, 1));
        // A single segment has no neighbours, so both fields are empty.
        Assert.Equal("{\"previous\":\"\",\"next\":\"\"}", RewritePolicy.TranslationReference(["a"], 0));
        // Each neighbour is cut from its near side to the given length: "def" from the segment
        // before and "<<|" from the one after, with its second "<" written as a JSON escape.
        Assert.Equal("{\"previous\":\"def\",\"next\":\"<\\u003C|\"}", RewritePolicy.TranslationReference(["abcdef", "x", "<<|end"], 1, 3));
        // Taking 2 characters would split the emoji's surrogate pair, so only "b" and "c" remain.
        Assert.Equal("{\"previous\":\"b\",\"next\":\"c\"}", RewritePolicy.TranslationReference(["a😀b", "x", "c😀d"], 1, 2));
    }
}
