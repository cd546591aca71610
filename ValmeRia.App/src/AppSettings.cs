/*
 * Keeps user preferences in a JSON file under the local application data folder. Load reads it
 * back, falling back to defaults when needed, and Save writes the current values with indentation.
 */
using System.Text.Json;

namespace ValmeRia.App;

public sealed class AppSettings
{
    private static string Folder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ValmeRia");
    private static string FileName => Path.Combine(Folder, "settings.json");

    public string PreferredAdapterName { get; set; } = "";
    public string CaptureFolder { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        "LordeNo Sniffer");

    public string FileSnifferFolder { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        "LordeNo Sniffer",
        "Files");
    public int MaxStoredPackets { get; set; } = 10000;

    /// <summary>
    /// A missing file, a null deserialization result or any read or parse exception each yield a
    /// fresh instance with the property defaults, so this method does not throw.
    /// </summary>
    public static AppSettings Load()
    {
        try
        {
            return File.Exists(FileName)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FileName)) ?? new()
                : new();
        }
        catch { return new(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(FileName, JsonSerializer.Serialize(
            this,
            new JsonSerializerOptions { WriteIndented = true }));
    }
}
