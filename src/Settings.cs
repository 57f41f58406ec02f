/*
 * Keeps the app's preferences, login fields and favorite entries, and stores them as a single JSON
 * document per file.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Text.Json;
using belreren.Portal;

namespace belreren;

public class Settings
{
    public bool IsDigitalClock { get; set; }
    public double PlaylistWidth { get; set; } = 300;
    public string AccountName { get; set; } = "";
    public string Server { get; set; } = "";
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public ObservableCollection<ListEntry> Favorites { get; set; } = new();

    /// <summary>
    /// A missing file, or a file holding the JSON literal null, gives a fresh instance with the
    /// defaults (width 300, empty strings, no favorites); malformed JSON throws instead.
    /// </summary>
    public static Settings Load(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path)) ?? new Settings() : new Settings();

    public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this));
}
