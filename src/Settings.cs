/*
 * Keeps user settings as one JSON file under the roaming application-data folder. They are loaded
 * once into Current when the class is first used. A missing, unreadable or null-deserializing file
 * gives defaults. Save writes a temporary file and moves it over the old one, so a failed write
 * leaves the previous file in place; every error is swallowed silently.
 */
using System.IO;
using System.Text.Json;
namespace SyteNor;

public class Settings
{
    public static string Dir =>
        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ZalviLio Launcher");
    static string FilePath => Path.Combine(Dir, "settings.json");
    static readonly JsonSerializerOptions Opt = new() { WriteIndented = true };

    public string PlayerName { get; set; } = "";        // nome do jogador
    public string DayzPath { get; set; } = "";          // pasta do DayZ detectada/escolhida
    public string LaunchMode { get; set; } = "be";
    public string ExtraParams { get; set; } = "";              // parâmetros extras
    public bool MinimizeOnPlay { get; set; } = true;    // minimiza o launcher ao jogar

    public List<string> Favorites { get; set; } = new();         // "ip:qport"
    public List<RecentEntry> Recent { get; set; } = new();

    static Settings Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath)) ?? new();
        }
        catch { }
        return new();
    }
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Dir);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, Opt));
            // The overwrite flag lets the move replace an existing settings file.
            File.Move(tmp, FilePath, true);
        }
        catch { }
    }
    /// <summary>
    /// Static initializers run in textual order, so Opt is set before Load runs. Changes made later
    /// stay in memory until Save is called.
    /// </summary>
    public static Settings Current { get; private set; } = Load();
}
