/*
 * Reads and writes the chosen UI language code as a small JSON file under a data root. Load falls
 * back to "en" when the file is missing, unreadable or malformed, lacks the property, or holds a
 * code not in UiText.Codes. Save accepts only known codes and writes through a temporary file.
 */
namespace AITextRewriter;

public sealed class UiException(string message, Exception? inner = null) : ArgumentException(message, inner);

public static class UiPreferences
{
    public static string Load(string dataRoot)
    {
        try
        {
            var path = Path.Combine(dataRoot, "ui-language.json");
            if (!File.Exists(path)) return "en";
            using var document = System.Text.Json.JsonDocument.Parse(File.ReadAllText(path));
            var code = document.RootElement.GetProperty("language").GetString();
            // A non-string "language" value makes GetString throw InvalidOperationException, which
            // the filter below turns into "en".
            return code is not null && UiText.Codes.Contains(code) ? code : "en";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or KeyNotFoundException or InvalidOperationException)
        { return "en"; }
    }

    public static void Save(string dataRoot, string code)
    {
        if (!UiText.Codes.Contains(code)) throw new ArgumentOutOfRangeException(nameof(code));
        Directory.CreateDirectory(dataRoot);
        var path = Path.Combine(dataRoot, "ui-language.json");
        // Writing to a unique temp name first means the target is replaced only after the full
        // content is on disk.
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllText(temp, System.Text.Json.JsonSerializer.Serialize(new { language = code }));
            File.Move(temp, path, overwrite: true);
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
}
