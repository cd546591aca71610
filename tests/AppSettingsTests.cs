/*
 * Checks that AppSettings round-trips its values through a JSON file and falls back to defaults
 * when that file cannot be read. Each test gets a fresh temporary folder as XDG_DATA_HOME, set in
 * the constructor and restored and deleted in Dispose, so settings land in
 * home/ValmeRia/settings.json and not in the real profile.
 */
using ValmeRia.App;

namespace ValmeRia.Tests;

/// <summary>Points LocalApplicationData (XDG_DATA_HOME on Linux) at a temporary folder.</summary>
public class AppSettingsTests : IDisposable
{
    private readonly string home = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Read before the constructor overwrites the variable, so Dispose can put it back, including
    /// back to unset when it was null.
    /// </summary>
    private readonly string? previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public AppSettingsTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        Directory.Delete(home, true);
    }

    [Fact]
    public void SaveThenLoad_KeepsValues()
    {
        new AppSettings { CaptureFolder = "/captures", FileSnifferFolder = "/files", MaxStoredPackets = 5000, PreferredAdapterName = "lo" }.Save();

        var loaded = AppSettings.Load();

        Assert.True(File.Exists(Path.Combine(home, "ValmeRia", "settings.json")));
        Assert.Equal(("/captures", "/files", 5000, "lo"), (loaded.CaptureFolder, loaded.FileSnifferFolder, loaded.MaxStoredPackets, loaded.PreferredAdapterName));
    }

    /// <summary>
    /// "{ damaged" is invalid JSON and "null" parses to no object, and both must give 10000 packets
    /// and an empty adapter name.
    /// </summary>
    [Theory]
    [InlineData("{ damaged")]
    [InlineData("null")]
    public void Load_DamagedFile_GivesDefaults(string content)
    {
        Directory.CreateDirectory(Path.Combine(home, "ValmeRia"));
        File.WriteAllText(Path.Combine(home, "ValmeRia", "settings.json"), content);

        var loaded = AppSettings.Load();

        Assert.Equal((10000, ""), (loaded.MaxStoredPackets, loaded.PreferredAdapterName));
    }
}
