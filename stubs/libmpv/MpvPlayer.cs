// Stand-in for the mpv .NET binding, which hands the work to libmpv.
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using libmpv.Models;

namespace libmpv.Models
{
    public enum TrackType { Video, Audio, Subtitle }
}

namespace libmpv.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static bool IsNullOrEmpty([NotNullWhen(false)] this string? value) => string.IsNullOrEmpty(value);
    }
}

namespace libmpv.Player
{
    public enum PlayerState { Idle, Playing, Paused }

    public enum EndReason { Eof = 0, Stop = 2, Quit = 3, Error = 4, Redirect = 5 }

    public class MpvPlayer : IDisposable
    {
        const string Lib = "mpv";
        const UnmanagedType U = UnmanagedType.LPUTF8Str;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        volatile nint _h;
        readonly Thread _thread;
        readonly Lock _lock = new();

        static MpvPlayer()
        {
            NativeLibrary.SetDllImportResolver(typeof(MpvPlayer).Assembly, (n, a, p) => n != Lib ? 0
                : NativeLibrary.Load(OperatingSystem.IsWindows() ? "libmpv-2.dll" : "libmpv.so.2", a, p));
        }

        public MpvPlayer(IDictionary<string, string>? options = null)
        {
            var h = mpv_create();
            mpv_set_option_string(h, "force-window", "yes");
            mpv_set_option_string(h, "idle", "yes");
            foreach (var o in options ?? new Dictionary<string, string>())
                mpv_set_option_string(h, o.Key, o.Value);
            mpv_initialize(h);
            _h = h;
            _thread = new Thread(() => Loop(h)) { IsBackground = true };
            _thread.Start();
        }

        public event EventHandler? FileLoaded;
        public event EventHandler<EndReason>? EndFile;

        public PlayerState State => GetProperty("idle-active") != "no" ? PlayerState.Idle
            : GetProperty("pause") == "yes" ? PlayerState.Paused : PlayerState.Playing;

        public double Position { get => Number("time-pos"); set => Command("seek", value.ToString(Inv), "absolute"); }
        public double Duration => Number("duration");
        public double Volume { get => Number("volume"); set => SetProperty("volume", value.ToString(Inv)); }
        public bool Mute { get => GetProperty("mute") == "yes"; set => SetProperty("mute", value ? "yes" : "no"); }

        public Dictionary<TrackType, Dictionary<string, string>> TrackList => Json("track-list")
            .GroupBy(t => Text(t, "type") switch { "video" => TrackType.Video, "audio" => TrackType.Audio, _ => TrackType.Subtitle })
            .ToDictionary(g => g.Key, g => g.ToDictionary(t => Id(t), t => Text(t, "title") ?? Text(t, "lang") ?? Id(t)));

        public int VideoTrack { get => Track("vid"); set => Track("vid", value); }
        public int AudioTrack { get => Track("aid"); set => Track("aid", value); }
        public int SubtitleTrack { get => Track("sid"); set => Track("sid", value); }

        public Dictionary<string, string> AudioDevices =>
            Json("audio-device-list").ToDictionary(d => Text(d, "name") ?? "", d => Text(d, "description") ?? "");

        public string AudioDevice { get => GetProperty("audio-device") ?? ""; set => SetProperty("audio-device", value); }

        public void Load(string url) => Command("loadfile", url);
        public void Pause() => SetProperty("pause", "yes");
        public void Resume() => SetProperty("pause", "no");
        public void Stop() => Command("stop");

        public string? GetProperty(string name)
        {
            lock (_lock)
            {
                var p = _h == 0 ? 0 : mpv_get_property_string(_h, name);
                var s = p == 0 ? null : Marshal.PtrToStringUTF8(p);
                mpv_free(p);
                return s;
            }
        }

        public void SetProperty(string name, string value)
        {
            lock (_lock)
                if (_h != 0)
                    mpv_set_property_string(_h, name, value);
        }

        public void Command(params string[] args)
        {
            var a = args.Select(Marshal.StringToCoTaskMemUTF8).Append(0).ToArray();
            lock (_lock)
                if (_h != 0)
                    mpv_command(_h, a);
            foreach (var p in a)
                Marshal.FreeCoTaskMem(p);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_h != 0)
                    mpv_wakeup(_h);
                _h = 0;
            }
            if (Thread.CurrentThread != _thread)
                _thread.Join(2000);
        }

        void Loop(nint h)
        {
            for (var id = 0; id != 1 && _h != 0;)
            {
                var e = mpv_wait_event(h, -1);
                id = Marshal.ReadInt32(e);
                if (id == 7)
                    EndFile?.Invoke(this, (EndReason)Marshal.ReadInt32(Marshal.ReadIntPtr(e, 16)));
                else if (id == 8)
                    FileLoaded?.Invoke(this, EventArgs.Empty);
            }
            lock (_lock)
            {
                _h = 0;
                mpv_terminate_destroy(h);
            }
        }

        double Number(string n) => double.TryParse(GetProperty(n), Inv, out var d) ? d : 0;
        int Track(string n) => int.TryParse(GetProperty(n), Inv, out var i) ? i : 0;
        void Track(string n, int id) => SetProperty(n, id == 0 ? "no" : id.ToString(Inv));

        JsonElement[] Json(string n) => GetProperty(n) is { } s ? JsonSerializer.Deserialize<JsonElement[]>(s) ?? [] : [];
        static string? Text(JsonElement e, string n) => e.TryGetProperty(n, out var v) ? v.GetString() : null;
        static string Id(JsonElement e) => e.GetProperty("id").ToString();

        [DllImport(Lib)] static extern nint mpv_create();
        [DllImport(Lib)] static extern int mpv_initialize(nint h);
        [DllImport(Lib)] static extern int mpv_set_option_string(nint h, [MarshalAs(U)] string n, [MarshalAs(U)] string v);
        [DllImport(Lib)] static extern int mpv_command(nint h, nint[] a);
        [DllImport(Lib)] static extern int mpv_set_property_string(nint h, [MarshalAs(U)] string n, [MarshalAs(U)] string v);
        [DllImport(Lib)] static extern nint mpv_get_property_string(nint h, [MarshalAs(U)] string n);
        [DllImport(Lib)] static extern void mpv_free(nint p);
        [DllImport(Lib)] static extern nint mpv_wait_event(nint h, double t);
        [DllImport(Lib)] static extern void mpv_wakeup(nint h);
        [DllImport(Lib)] static extern void mpv_terminate_destroy(nint h);
    }
}
