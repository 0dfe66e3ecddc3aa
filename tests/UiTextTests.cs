/*
 * Tests shared interface-text state: Select sets the language that T, Format, Error and Refresh
 * read, so each test selects first and Dispose restores English afterwards. The checks cover
 * per-language lookup with English fallback, culture-aware number formatting, choice of error
 * message and re-translation of text already on screen.
 */
using System.Net.Http;

namespace AITextRewriter.Tests;

public class UiTextTests : IDisposable
{
    public void Dispose() => UiText.Select("en");

    [Fact]
    public void EachLanguageReadsItsOwnSlotAndUnknownCodesFallBackToEnglish()
    {
        // Entries follow the order of UiText.Codes, so clear[index] is the expected word for the
        // language at that index.
        string[] clear = ["Clear", "Effacer", "Cancella", "Leeren", "Borrar"];
        for (int index = 0; index < UiText.Codes.Length; index++)
        {
            UiText.Select(UiText.Codes[index]);
            Assert.Equal(clear[index], UiText.T("Clear"));
        }
        Assert.Equal("Text without an entry", UiText.T("Text without an entry"));
        UiText.Select("xx");
        Assert.Equal("en", UiText.Language);
        Assert.Equal("Clear", UiText.T("Clear"));
    }

    [Fact]
    public void FormatUsesTheInterfaceCulture()
    {
        UiText.Select("de");
        Assert.Equal("12.000 / 12.000 Zeichen", UiText.Format("{0:N0} / {1:N0} characters", 12000, 12000));
        UiText.Select("en");
        Assert.Equal("1,234 / 12,000 characters", UiText.Format("{0:N0} / {1:N0} characters", 1234, 12000));
    }

    [Fact]
    public void ErrorPrefersUiMessagesThenCatalogueThenTheErrorType()
    {
        UiText.Select("fr");
        Assert.Equal("Run Initial setup first.", UiText.Error(new UiException("Run Initial setup first.")));
        // A plain exception's catalogued message is translated, while the Spanish message below
        // passes through unchanged under French.
        Assert.Equal("Exécutez d'abord la configuration initiale.", UiText.Error(new InvalidOperationException("Run Initial setup first.")));
        Assert.Equal("Ejecute primero la configuración inicial.", UiText.Error(new InvalidOperationException("Ejecute primero la configuración inicial.")));
        Assert.Equal(UiText.T("Access denied. Choose a writable data location and retry."), UiText.Error(new UnauthorizedAccessException("raw")));
        Assert.Equal(UiText.T("The network request failed. Check your connection and retry."), UiText.Error(new HttpRequestException("raw")));
        Assert.Equal(UiText.T("The operation could not be completed. Check the model, available space and permissions, then retry."), UiText.Error(new Exception("raw")));
    }

    [Fact]
    public void RefreshTranslatesTextAlreadyOnScreen()
    {
        UiText.Select("de");
        // Refresh finds the entry for French or English text and returns the German form.
        Assert.Equal("Leeren", UiText.Refresh("Effacer"));
        Assert.Equal("Abbrechen", UiText.Refresh("Annuler"));
        Assert.Equal("Leeren", UiText.Refresh("Clear"));
        Assert.Equal("user text", UiText.Refresh("user text"));
    }
}
