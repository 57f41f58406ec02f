/*
 * Application entry point and main window. Main merges the shared storyboard resources and then
 * shows a window hosting the player page. The window exposes itself through a static Instance,
 * loads settings once per process, saves them when closed, and offers a log that appends
 * timestamped lines next to the executable.
 */
using System.IO;
using System.Windows;
using belreren.Pages.VideoPlayer;

namespace belreren;

public class MainWindow : Window
{
    private static readonly string SettingsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "settings.json");

    /// <summary>
    /// Set in the constructor, so it is valid once the window exists.
    /// </summary>
    public static MainWindow Instance { get; private set; } = null!;

    public MainWindow()
    {
        Instance = this;
        Title = "belreren";
        Width = 1000;
        Height = 600;
        Content = new LocalPlayer();
        Closed += (_, _) => ConfigMng.Instance.Save(SettingsPath);
    }

    public static class ConfigMng
    {
        /// <summary>
        /// Read from settings.json beside the executable on first use and shared from then on.
        /// </summary>
        public static Settings Instance { get; } = Settings.Load(SettingsPath);
    }

    public static class Log
    {
        /// <summary>
        /// Each call appends one line to log.txt beside the executable, starting with a timestamp.
        /// </summary>
        public static void Write(string text) =>
            File.AppendAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
    }

    [STAThread]
    public static void Main()
    {
        var app = new Application();
        // Merged before the window is built, so the page constructor's FindResource calls for
        // storyboards can resolve.
        app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/belreren;component/Storyboards.xaml", UriKind.Relative) });
        app.Run(new MainWindow());
    }
}
