/*
 * Small WPF controls that the player page places over the video. They show the clock, the
 * notification text, keyboard help and programme guide data, and they collect input for a timed
 * recording and for a subtitle download. Each one starts hidden, either at zero opacity or
 * collapsed, and the host page fades it in or toggles it. The three guide views all take the same
 * GuideItem list through SetGuide. The two input panels do no work on the player themselves: they
 * check their input and raise an event with the result, such as a minute count or a local file
 * path, for the host to act on.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using belreren.Portal;

namespace belreren.Controls.Clock
{
    public class DigitalClock : TextBlock
    {
        public DigitalClock()
        {
            Opacity = 0;
            FontSize = 48;
            Foreground = Brushes.White;
        }

        /// <summary>
        /// Each setter stores the value in the compiler-backed field and then re-renders, so the
        /// text matches the last assignment. When a caller sets Hours, Minutes and Seconds in turn,
        /// the text is rebuilt three times and the final call shows all three new values.
        /// </summary>
        public int Hours { get; set { field = value; Show(); } }
        public int Minutes { get; set { field = value; Show(); } }
        public int Seconds { get; set { field = value; Show(); } }

        /// <summary>
        /// The "00" format pads each part to two digits, so 7, 5 and 3 become "07:05:03".
        /// </summary>
        private void Show() => Text = $"{Hours:00}:{Minutes:00}:{Seconds:00}";
    }
}

namespace belreren.Controls.Notification
{
    public class PlayerNotifications : TextBlock
    {
        public PlayerNotifications()
        {
            Opacity = 0;
            Foreground = Brushes.White;
            // The binding path has no explicit source, so it resolves against the inherited
            // DataContext. The text follows whatever NotificationMessage that context exposes and
            // raises change notice for.
            SetBinding(TextProperty, "NotificationMessage");
        }
    }

    public class KeyboardControl : TextBlock
    {
        public KeyboardControl()
        {
            Visibility = Visibility.Collapsed;
            Foreground = Brushes.White;
            Text = string.Join("\n", "Space  Pause / resume", "Left / Right  Seek 10 s", "Up / Down  Volume ±5", "M  Mute", "F  Full screen",
                "Esc  Leave full screen", "P  Playlist panel", "Ctrl+D  Add to / remove from favourites");
        }
    }
}

namespace belreren.Controls.Epg
{
    public class GuideChannelView : ListBox
    {
        public GuideChannelView()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each item becomes "HH:mm  Title", for example a 20:15 start titled "News" gives "20:15
        /// News". ToList takes a snapshot, so later changes to the source sequence don't show until
        /// the next call.
        /// </summary>
        public void SetGuide(IEnumerable<GuideItem> items) => ItemsSource = items.Select(x => $"{x.Start:HH:mm}  {x.Title}").ToList();
    }

    public class TimeTableView : DataGrid
    {
        public TimeTableView()
        {
            Visibility = Visibility.Collapsed;
            IsReadOnly = true;
        }

        /// <summary>
        /// The grid is read-only and its columns are generated from the GuideItem record
        /// properties, since automatic column generation is left on.
        /// </summary>
        public void SetGuide(IEnumerable<GuideItem> items) => ItemsSource = items.ToList();
    }

    public class GuideView : TextBlock
    {
        public GuideView()
        {
            Opacity = 0;
            Foreground = Brushes.White;
        }

        public void SetGuide(IEnumerable<GuideItem> items)
        {
            var now = DateTime.Now;
            // An item is current when now lies in the half-open range [Start, End), so an item
            // that ends exactly now is no longer current. With an empty list, or no matching item,
            // the text becomes empty.
            var current = items.FirstOrDefault(x => x.Start <= now && now < x.End);
            Text = current == null ? "" : $"{current.Title}\n{current.Start:HH:mm} - {current.End:HH:mm}";
        }
    }
}

namespace belreren.Controls.Schedule
{
    public class RecordingSchedule : StackPanel
    {
        private readonly TextBox _minutes = new();
        private readonly TextBlock _message = new();

        public event EventHandler<int>? StartRecording;

        public RecordingSchedule()
        {
            Visibility = Visibility.Collapsed;
            var start = new Button { Content = "Start" };
            start.Click += Start_Click;
            Children.Add(_minutes);
            Children.Add(start);
            Children.Add(_message);
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Non-numeric, zero and negative input shows the prompt and raises nothing. For
            // example, "15" raises 15, while "0" or "abc" only shows the message.
            if (!int.TryParse(_minutes.Text, out var minutes) || minutes <= 0)
            {
                _message.Text = "Enter the minutes to record";
                return;
            }
            _message.Text = "";
            StartRecording?.Invoke(this, minutes);
        }
    }
}

namespace belreren.Controls.Subtitles
{
    public class SubtitleDownloader : StackPanel
    {
        /// <summary>
        /// A single static client is shared by every instance of this panel.
        /// </summary>
        private static readonly HttpClient Client = new();
        private readonly TextBox _url = new();
        private readonly TextBlock _message = new();

        public event EventHandler<string>? Downloaded;

        public SubtitleDownloader()
        {
            Visibility = Visibility.Collapsed;
            var download = new Button { Content = "Download" };
            download.Click += Download_Click;
            Children.Add(_url);
            Children.Add(download);
            Children.Add(_message);
        }

        private async void Download_Click(object sender, RoutedEventArgs e)
        {
            string path;
            try
            {
                var uri = new Uri(_url.Text.Trim());
                // The file goes into the temp folder under a random name and keeps the extension
                // of the URL path. For example, ".../subs/film.srt?x=1" gives "<guid>.srt",
                // because the query is not part of AbsolutePath. A path with no extension gives a
                // name with no extension.
                path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(uri.AbsolutePath));
                // The whole response body is read into memory first and then written to disk in
                // one call.
                await File.WriteAllBytesAsync(path, await Client.GetByteArrayAsync(uri));
            }
            catch
            {
                // Any failure in the try block ends here: a malformed URI, an HTTP error or a file
                // write error. In each case no event is raised and the path is discarded.
                _message.Text = "The download failed";
                return;
            }
            _message.Text = "";
            // The path is raised only after the file has been fully written, so handlers can open
            // it at once.
            Downloaded?.Invoke(this, path);
        }
    }
}
