/*
 * Checks that a missing settings file yields defaults and that changed values and a favorite
 * survive a save and reload.
 */
using belreren.Portal;
using Xunit;

namespace belreren.Tests;

public class SettingsTests
{
    [Fact]
    public void SaveAndLoad()
    {
        // GetTempFileName creates the file, so deleting it leaves an unused path and makes Load
        // take its missing-file branch.
        var path = Path.GetTempFileName();
        File.Delete(path);
        var settings = Settings.Load(path);
        Assert.Equal((false, 300.0, 0), (settings.IsDigitalClock, settings.PlaylistWidth, settings.Favorites.Count));
        settings.IsDigitalClock = true;
        settings.PlaylistWidth = 420;
        settings.Server = "http://127.0.0.1:8080";
        settings.Favorites.Add(new ListEntry { Name = "News", Kind = EntryKind.Live, Url = "http://127.0.0.1:8080/live/demo/secret/101.ts" });
        settings.Save(path);
        var loaded = Settings.Load(path);
        File.Delete(path);
        Assert.Equal((true, 420.0, settings.Server, "News", EntryKind.Live, settings.Favorites[0].Url),
            (loaded.IsDigitalClock, loaded.PlaylistWidth, loaded.Server, loaded.Favorites[0].Name, loaded.Favorites[0].Kind, loaded.Favorites[0].Url));
    }
}
