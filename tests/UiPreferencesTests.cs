/*
 * Checks that the interface language saved as ui-language.json in a folder reads back as saved,
 * and that missing, unknown, null, absent or malformed content loads as English.
 */
namespace AITextRewriter.Tests;

public class UiPreferencesTests
{
    private readonly string root = StandIns.TempFolder();

    [Theory]
    [InlineData(null)]
    [InlineData("{\"language\":\"xx\"}")]
    [InlineData("{\"language\":null}")]
    [InlineData("{\"other\":\"fr\"}")]
    [InlineData("not json")]
    public void LoadFallsBackToEnglish(string? content)
    {
        if (content is not null) File.WriteAllText(Path.Combine(root, "ui-language.json"), content);
        Assert.Equal("en", UiPreferences.Load(root));
    }

    [Fact]
    public void SaveThenLoadKeepsTheLanguageAndRefusesUnknownCodes()
    {
        UiPreferences.Save(root, "it");
        UiPreferences.Save(root, "es");
        Assert.Equal("es", UiPreferences.Load(root));
        Assert.Throws<ArgumentOutOfRangeException>(() => UiPreferences.Save(root, "xx"));
        // After two saves and one refused save, the folder holds only ui-language.json.
        Assert.Equal(["ui-language.json"], Directory.GetFiles(root).Select(Path.GetFileName));
    }
}
