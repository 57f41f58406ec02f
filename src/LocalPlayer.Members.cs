/*
 * Code-behind for the video player page. It connects an mpv-backed player to four playlist grids,
 * a portal client and the overlay controls. The constructor wires the grids, sliders, timers and
 * the events of the child panels. Player_Loaded creates the single player instance, which every
 * handler that touches _player needs first. A double-click on a grid either drills from a category
 * into its streams or episodes, or hands a playable entry to PlayAsync, which loads the URL and
 * fetches a short guide for live channels. A one-second UI timer, run on the dispatcher, shares
 * state with the handlers: it moves the seek slider, counts down a timed recording through
 * _recordSeconds and fades the bars after _idleSeconds of mouse inactivity.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using libmpv.Host;
using libmpv.Player;
using libthemes.Controls.Loaders;
using libthemes.Interactivity;
using belreren.Controls.Clock;
using belreren.Controls.Epg;
using belreren.Controls.Notification;
using belreren.Controls.Schedule;
using belreren.Controls.Subtitles;
using belreren.Portal;
using Microsoft.Win32;
using Entries = System.Collections.ObjectModel.ObservableCollection<belreren.Portal.ListEntry>;
using Path = System.Windows.Shapes.Path;
using Timer = System.Timers.Timer;

namespace belreren.Pages.VideoPlayer;

public partial class LocalPlayer
{
#nullable disable
    /// <summary>
    /// Nullable checks are off for these control and player fields, which the constructor starts
    /// reading right after InitializeComponent.
    /// </summary>
    private LocalPlayer PlayerPage;
    private Grid ContainerGrid, TopBar, BackGrid, RightPanel, BottomBar, GridResizeGrip, LoadingOnTop;
    private VideoView Videoview;
    private ContextMenu LocalPlayerMenu;
    private MenuItem ItemCopyToClipboard, MenuRecording, RecStart, AudioTrackMenu, AudioDeviceMenu, AspectMenu, CropMenu, VideoTrackMenu, SubTrackMenu, ItemSubDownload;
    private Image LogoImg;
    private TextBlock FullChannelName, AccBlock, AccNameBlock, RecRemaining;
    private Button EpgButton, HideSideBar, ReloadAccountButton, BackLiveCategory, BackVodCategory, BackSeriesCategory, MuteButton, PreviousButton, TogglePlay, NextButton, StopButton, TimeTableButton, RepeatButton, RecButton, EqualizerButton, AlwaysTopIcon, FullscreenButton;
    private Path PathShowList, ReloadPathAcc, RepeatPath, RecPath;
    private Border BorderShowList;
    private Thumb LeftSizeGrip;
    private DataGrid LiveDataGrid, VodDataGrid, SeriesDataGrid, FavoriteDataGrid;
    private TabItem LiveTabItem, VodTabItem, SeriesTabItem, FavoriteTabItem;
    private LoadingIndicator RecordingPulse, Buffering;
    private Slider VideoSlider, VolumeSlider, ContrastSlider, BrightnessSlider, SaturationSlider, HueSlider;
    private StackPanel PlayStackPanel;
    private Popup EqualizerPopup;
    private DigitalClock DigClock;
    private PlayerNotifications NotificationPlayerInfo;
    private KeyboardControl KeyboardControlInfo;
    private GuideChannelView EpgViewInfo;
    private TimeTableView EpgTimeTableView;
    private GuideView NotificationsEpgInfo;
    private RecordingSchedule RecSchedule;
    private SubtitleDownloader SubDownloader;
    private MpvPlayer _player;
    private Storyboard _sbOpacityDown, _sbOpacityUpRightArrow;

    /// <summary>
    /// The entry now loaded, or null after ResetPlayer. Previous/Next, recording, copy-to-clipboard
    /// and favourites all act on it.
    /// </summary>
    public ListEntry CurrentEntry { get; private set; }
#nullable restore

    /// <summary>
    /// Index 0 means no override; the other entries are width:height pairs. The aspect and crop
    /// menus index into this array by the position of the clicked item, so the menu order must
    /// match it.
    /// </summary>
    private static readonly string[] Ratios = { "Default", "16:9", "4:3", "1:1", "16:10", "2.21:1", "2.35:1", "2.39:1", "5:4", "5:3", "1.85:1" };
    /// <summary>
    /// System.Timers.Timer fires on a pool thread, so both elapsed handlers marshal their work
    /// through Dispatcher.InvokeAsync before touching controls.
    /// </summary>
    private readonly Timer _clockTimer = new(1000);
    private readonly Timer _uiTimer = new(1000);
    private readonly Duration _thicknessDuration = new(TimeSpan.FromSeconds(0.3));
    /// <summary>
    /// Keeps the category list loaded for each grid, so the back button can restore it after the
    /// grid has been replaced by streams or episodes.
    /// </summary>
    private readonly Dictionary<DataGrid, List<ListEntry>> _categories = new();
    private readonly string _playerPlaylistOffString = "Playlist hidden", _playbackFinishedString = "Playback finished", _repeatOneString = "Repeat one";
    private string _notificationMessage = "";
    private bool _resizeInProcess, _repeat, _sliderHeld;
    /// <summary>
    /// _recordSeconds counts down a timed recording, where 0 means no limit is running.
    /// _idleSeconds counts the timer ticks since the last mouse activity. _aspectIndex is the
    /// current position in Ratios.
    /// </summary>
    private int _recordSeconds, _idleSeconds, _aspectIndex;

    public LocalPlayer()
    {
        InitializeComponent();
        // The page is its own binding source, so bindings such as the NotificationMessage binding
        // in PlayerNotifications resolve against this class.
        DataContext = this;
        _sbOpacityDown = GetStoryboardResource<Storyboard>("OpacityDown");
        _sbOpacityUpRightArrow = GetStoryboardResource<Storyboard>("OpacityUp");
        RightPanel.Width = Config.PlaylistWidth;
        TogglePlaylist = true;
        Buffering.Visibility = RecordingPulse.Visibility = BorderShowList.Visibility = Visibility.Collapsed;
        AccBlock.Text = "Account";
        AccNameBlock.Text = Config.AccountName;
        // The live grid starts with an empty ObservableCollection so LiveEntries can be cast and
        // added to before any categories load.
        LiveDataGrid.ItemsSource = new Entries();
        FavoriteDataGrid.ItemsSource = Config.Favorites;
        foreach (var grid in Grids)
        {
            grid.IsReadOnly = true;
            grid.MouseDoubleClick += DataGrid_MouseDoubleClick;
        }
        foreach (var slider in new[] { ContrastSlider, BrightnessSlider, SaturationSlider, HueSlider })
        {
            slider.Minimum = -100;
            slider.Maximum = 100;
        }
        VolumeSlider.Maximum = 100;
        VolumeSlider.Value = 100;
        // The handler is attached after the initial value of 100 is set, so that assignment
        // doesn't reach _player, which Player_Loaded creates later.
        VolumeSlider.ValueChanged += (_, e) => _player.Volume = e.NewValue;
        RecSchedule.StartRecording += (_, minutes) =>
        {
            RecordingStart_Click(this, new RoutedEventArgs());
            // RecordingStart_Click returns early without a current entry, leaving RecStart
            // unchecked, so no countdown starts then. Otherwise 15 minutes becomes 900 seconds,
            // which UiTimer_Tick counts down.
            _recordSeconds = RecStart.IsChecked ? minutes * 60 : 0;
            RecSchedule.Visibility = Visibility.Collapsed;
        };
        SubDownloader.Downloaded += (_, file) => AddSubtitle(file);
        // Any mouse movement resets the idle count and brings faded bars back.
        MouseMove += (_, _) => ShowBars();
        Focusable = true;
        Loaded += (_, _) =>
        {
            Focus();
            // The account and categories reload each time the page loads, after focus is taken so
            // key handling works at once.
            ReloadAccountButton_Click(this, new RoutedEventArgs());
        };
        _clockTimer.Elapsed += (_, _) => Dispatcher.InvokeAsync(() =>
        {
            var now = DateTime.Now;
            DigClock.Hours = now.Hour;
            DigClock.Minutes = now.Minute;
            DigClock.Seconds = now.Second;
        });
        // The clock only ticks and fades in when the setting is on. Otherwise it stays at the zero
        // opacity its constructor sets.
        if (Config.IsDigitalClock)
        {
            _clockTimer.Start();
            GetStoryboardResource<Storyboard>("Alpha0To3").Begin(DigClock);
        }
        _uiTimer.Elapsed += (_, _) => Dispatcher.InvokeAsync(UiTimer_Tick);
        _uiTimer.Start();
    }

    /// <summary>
    /// A new array is built on each access, in the order live, VOD, series, favourites.
    /// PlayNeighbour relies on this order when it searches.
    /// </summary>
    private DataGrid[] Grids => new[] { LiveDataGrid, VodDataGrid, SeriesDataGrid, FavoriteDataGrid };

    /// <summary>
    /// This is whatever collection the live grid shows at the moment, so files from AddAndPlay land
    /// in the current view. Every assignment to the grid's ItemsSource in this class uses an
    /// Entries, which keeps this cast valid.
    /// </summary>
    private Entries LiveEntries => (Entries)LiveDataGrid.ItemsSource;

    private static Settings Config => MainWindow.ConfigMng.Instance;

    /// <summary>
    /// A new client is built on each access, so it always uses the current server and credentials
    /// from the settings.
    /// </summary>
    private static PortalClient Portal => new(Config.Server, Config.UserName, Config.Password);

    public string NotificationMessage
    {
        get => _notificationMessage;
        // Every assignment, even of the same text, updates the notification display and raises the
        // change notice.
        set
        {
            _notificationMessage = value;
            UpdateNotificationInfo();
            RaisePropertyChanged(nameof(NotificationMessage));
        }
    }

    public bool TogglePlaylist { get; set; }

    public bool IsUserInfoOpen { get; set; }

    private void UiTimer_Tick()
    {
        // The null-conditional comparison is false while there is no player. The slider is left
        // alone while the user holds it, so timer updates don't fight the drag.
        if (!_sliderHeld && _player?.Duration > 0)
        {
            VideoSlider.Maximum = _player.Duration;
            VideoSlider.Value = _player.Position;
        }
        // The count only decrements while it is positive. A value of 2 becomes 1 on one tick, then
        // 0 on the next, and that tick stops the recording. A manual stop sets it to 0, so it is
        // never stopped twice.
        if (_recordSeconds > 0 && --_recordSeconds == 0)
            RecordingStop_Click(this, new RoutedEventArgs());
        RecRemaining.Text = _recordSeconds > 0 ? TimeSpan.FromSeconds(_recordSeconds).ToString() : "";
        // The count reaches exactly 3 only once per idle period, so the fade-out starts once.
        // ShowBars resets it to 0.
        if (++_idleSeconds == 3)
        {
            _sbOpacityDown.Begin(TopBar);
            _sbOpacityDown.Begin(BottomBar);
        }
    }

    private void ShowBars()
    {
        // The bars are faded back in only if they had already faded out (three or more idle
        // ticks). Otherwise this only resets the count.
        if (_idleSeconds >= 3)
        {
            _sbOpacityUpRightArrow.Begin(TopBar);
            _sbOpacityUpRightArrow.Begin(BottomBar);
        }
        _idleSeconds = 0;
    }

    private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) => ShowBars();

    private void ClickTogglePlaylist()
    {
        // TogglePlaylist tracks whether the panel is shown, and the constructor sets it true to
        // match the initial layout.
        if (TogglePlaylist)
            HidePlaylist_Click(this, new RoutedEventArgs());
        else
            BorderShowList_MouseDown(this, new RoutedEventArgs());
    }

    private void BorderShowList_MouseDown(object sender, RoutedEventArgs e)
    {
        RightPanel.Visibility = Visibility.Visible;
        _sbOpacityUpRightArrow.Begin(RightPanel);
        // The panel slides from its current margin to zero over 0.3 seconds while it fades in. The
        // show-list border is then hidden, since the panel is open.
        RightPanel.BeginAnimation(MarginProperty, new ThicknessAnimation(new Thickness(0), _thicknessDuration));
        BorderShowList.Visibility = Visibility.Collapsed;
        TogglePlaylist = true;
    }

    private T GetStoryboardResource<T>(string key) => (T)FindResource(key);

    /// <summary>
    /// Called when leaving the page. It stops both timers so no dispatcher work runs after the
    /// player is disposed.
    /// </summary>
    public void Return()
    {
        _clockTimer.Stop();
        _uiTimer.Stop();
        _player?.Dispose();
    }

    private void TrackInfoClear()
    {
        foreach (var menu in new[] { VideoTrackMenu, AudioTrackMenu, SubTrackMenu })
        {
            menu.Items.Clear();
            menu.IsEnabled = false;
        }
    }

    private async void PlayAsync(ListEntry entry)
    {
        // CurrentEntry is set before loading, so Next, Previous and recording already see the new
        // entry.
        CurrentEntry = entry;
        FullChannelName.Text = entry.Name;
        // Only an absolute URI produces a logo; an empty or relative Logo clears the image.
        LogoImg.Source = Uri.TryCreate(entry.Logo, UriKind.Absolute, out var logo) ? new BitmapImage(logo) : null;
        Buffering.Visibility = Visibility.Visible;
        _player.Load(entry.Url);
        // The guide views are cleared before the early return, so the guide of a previous channel
        // never stays on screen for files, movies or episodes.
        ShowGuide(new List<GuideItem>());
        if (entry.Kind != EntryKind.Live)
            return;
        try
        {
            ShowGuide(await Portal.GetShortEpgAsync(entry.Id));
            GetStoryboardResource<Storyboard>("Opacity01_2451250").Begin(NotificationsEpgInfo);
        }
        catch (Exception ex)
        {
            // A guide failure is only logged; playback carries on without a guide.
            MainWindow.Log.Write("Guide: " + ex.Message);
        }
    }

    private void ShowGuide(List<GuideItem> guide)
    {
        EpgViewInfo.SetGuide(guide);
        EpgTimeTableView.SetGuide(guide);
        NotificationsEpgInfo.SetGuide(guide);
    }

    private void ResetPlayer()
    {
        _player.Stop();
        // Recording is stopped only if it is running, and before CurrentEntry is cleared.
        if (RecStart.IsChecked)
            RecordingStop_Click(this, new RoutedEventArgs());
        TrackInfoClear();
        VideoSlider.Value = 0;
        Buffering.Visibility = Visibility.Collapsed;
        CurrentEntry = null;
    }

    private void Player_Loaded(object sender, RoutedEventArgs e)
    {
        // The player is created once even if Loaded fires again, so there is never a second
        // instance.
        if (_player != null)
            return;
        _player = new MpvPlayer { Volume = VolumeSlider.Value };
        _player.FileLoaded += (_, _) => Dispatcher.InvokeAsync(() =>
        {
            LoadTrackMenus();
            Buffering.Visibility = Visibility.Collapsed;
        });
        _player.EndFile += (_, reason) => Dispatcher.InvokeAsync(() =>
        {
            // Only a natural end of file triggers repeat or the finished handling. A stop or a new
            // load does not.
            if (reason != EndReason.Eof)
                return;
            if (_repeat)
                RepeatCurrentEntry();
            else
                OnPlaybackFinished();
        });
        foreach (var device in _player.AudioDevices)
        {
            // The key is the device id stored in Tag and compared with the active device. The
            // value is the display name.
            var item = new MenuItem { Header = device.Value, Tag = device.Key, IsChecked = device.Key == _player.AudioDevice };
            item.Click += (s, _) => _player.AudioDevice = Check<string>(AudioDeviceMenu, s);
            AudioDeviceMenu.Items.Add(item);
        }
    }

    private static T Check<T>(MenuItem menu, object sender)
    {
        // The menu acts like a radio group: only the clicked item stays checked. Tag must hold a
        // T, for example an int track id for the track menus.
        foreach (MenuItem item in menu.Items)
            item.IsChecked = item == sender;
        return (T)((MenuItem)sender).Tag;
    }

    private void VideoTrackItem_Click(object sender, RoutedEventArgs e) => _player.VideoTrack = Check<int>(VideoTrackMenu, sender);

    private void AudioTrackItem_Click(object sender, RoutedEventArgs e) => _player.AudioTrack = Check<int>(AudioTrackMenu, sender);

    private void SubtitleTrackItem_Click(object sender, RoutedEventArgs e) => _player.SubtitleTrack = Check<int>(SubTrackMenu, sender);

    private void OpenFile_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Multiselect = true };
        if (dialog.ShowDialog() == true)
            AddAndPlay(dialog.FileNames);
    }

    private void FileDragDropBehavior_OnFilesDropped(object? sender, string[] files) => AddAndPlay(files);

    private void AddAndPlay(string[] paths)
    {
        var entries = paths.Select(p => new ListEntry { Name = System.IO.Path.GetFileName(p.TrimEnd('/')), Url = p, Kind = EntryKind.File }).ToList();
        entries.ForEach(LiveEntries.Add);
        // Every path is added to the live list, but only the first one is played.
        if (entries.Count > 0)
            PlayAsync(entries[0]);
    }

    private void DeleteItem_OnClick(object sender, RoutedEventArgs e)
    {
        if (LiveDataGrid.SelectedItem is ListEntry entry)
            LiveEntries.Remove(entry);
    }

    private void DeleteAllItem_OnClick(object sender, RoutedEventArgs e) => LiveEntries.Clear();

    private void OpenClipboard_Click(object sender, RoutedEventArgs e)
    {
        var text = Clipboard.GetText().Trim();
        // Only absolute, non-file URIs count as links. A local path parses as a file URI and gets
        // the message instead.
        if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && !uri.IsFile)
            AddAndPlay(new[] { text });
        else
            NotificationMessage = "No link on the clipboard";
    }

    private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentEntry != null)
            Clipboard.SetText(CurrentEntry.Url);
    }

    private void TogglePlay_Click(object sender, RoutedEventArgs e)
    {
        // Nothing happens while idle. The message names the action just taken, so a paused player
        // shows "Play".
        var state = _player.State;
        if (state == PlayerState.Idle)
            return;
        if (state == PlayerState.Paused)
            _player.Resume();
        else
            _player.Pause();
        NotificationMessage = state == PlayerState.Paused ? "Play" : "Pause";
    }

    private void StopButton_Click(object sender, RoutedEventArgs e) => ResetPlayer();

    private void PreviousButton_Click(object sender, RoutedEventArgs e) => PlayNeighbour(-1);

    private void NextButton_Click(object sender, RoutedEventArgs e) => PlayNeighbour(1);

    private void PlayNeighbour(int step)
    {
        // Searches the grids in order for the first one whose current items contain CurrentEntry,
        // compared by reference since ListEntry does not override equality. Without a match, or
        // with no current entry, nothing plays.
        var list = Grids.Select(g => (Entries?)g.ItemsSource).FirstOrDefault(l => l != null && l.Contains(CurrentEntry));
        if (list == null)
            return;
        var index = list.IndexOf(CurrentEntry) + step;
        // Rows with an empty Url are categories or series and are not skipped over. For example,
        // stepping from index 4 to 5 stops if row 5 is a category or 5 equals Count.
        if (index >= 0 && index < list.Count && list[index].Url != "")
            PlayAsync(list[index]);
    }

    private void RepeatButton_Click(object sender, RoutedEventArgs e)
    {
        _repeat = !_repeat;
        RepeatPath.Fill = _repeat ? Brushes.DodgerBlue : Brushes.White;
    }

    private void ToggleMute_Click(object sender, RoutedEventArgs e) => _player.Mute = !_player.Mute;

    private void VideoSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e) => _sliderHeld = true;

    private void VideoSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        _sliderHeld = false;
        // Seeking is applied once, on release, from the slider's final value.
        _player.Position = VideoSlider.Value;
    }

    private void Fullscreen_Click(object sender, RoutedEventArgs e)
    {
        var window = MainWindow.Instance;
        // "full" is true when the window still has a border, meaning this call enters full screen.
        // A second call restores the border and normal state.
        var full = window.WindowStyle != WindowStyle.None;
        window.WindowStyle = full ? WindowStyle.None : WindowStyle.SingleBorderWindow;
        window.WindowState = full ? WindowState.Maximized : WindowState.Normal;
    }

    private void AlwaysTopIcon_Click(object sender, RoutedEventArgs e) => MainWindow.Instance.Topmost = !MainWindow.Instance.Topmost;

    /// <summary>
    /// The name is stamped to the second, so two calls in the same second produce the same path.
    /// </summary>
    private static string NewFile(Environment.SpecialFolder folder, string extension) =>
        System.IO.Path.Combine(Environment.GetFolderPath(folder), $"belreren_{DateTime.Now:yyyyMMdd_HHmmss}{extension}");

    private void OnTakeScreenshotClick(object sender, RoutedEventArgs e)
    {
        var file = NewFile(Environment.SpecialFolder.MyPictures, ".png");
        _player.Command("screenshot-to-file", file);
        NotificationMessage = "Screenshot: " + file;
    }

    private void RecordingStart_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentEntry == null)
            return;
        var file = NewFile(Environment.SpecialFolder.MyVideos, ".ts");
        // Setting mpv's stream-record property to a file path starts writing the stream there.
        // RecordingStop_Click sets it to an empty string to end the recording.
        _player.SetProperty("stream-record", file);
        SetRecording(true);
    }

    private void RecordingStop_Click(object sender, RoutedEventArgs e)
    {
        _player.SetProperty("stream-record", "");
        _recordSeconds = 0;
        SetRecording(false);
    }

    private void SetRecording(bool on)
    {
        RecStart.IsChecked = on;
        RecordingPulse.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        RecPath.Fill = on ? Brushes.Red : Brushes.White;
    }

    private static void Toggle(UIElement element) =>
        element.Visibility = element.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

    private void RecStart_Click(object sender, RoutedEventArgs e) => Toggle(RecSchedule);

    private void SubDownload_Click(object sender, RoutedEventArgs e) => Toggle(SubDownloader);

    private void InfoKeyboardControl_Click(object sender, RoutedEventArgs e) => Toggle(KeyboardControlInfo);

    private void EpgButton_Click(object sender, RoutedEventArgs e) => Toggle(EpgViewInfo);

    private void TimeTableButton_Click(object sender, RoutedEventArgs e) => Toggle(EpgTimeTableView);

    private void EqualizerButton_OnClick(object sender, RoutedEventArgs e) => EqualizerPopup.IsOpen = !EqualizerPopup.IsOpen;

    private void AspectRatio_Click(object sender, RoutedEventArgs e) => SetAspectRatio(AspectMenu.Items.IndexOf(sender));

    /// <summary>
    /// Wraps around: from index 10, the last of 11 ratios, it goes back to 0.
    /// </summary>
    private void CycleAspectRatio_Click(object sender, RoutedEventArgs e) => SetAspectRatio((_aspectIndex + 1) % Ratios.Length);

    private void SetAspectRatio(int index)
    {
        _aspectIndex = index;
        // mpv reads -1 as no aspect override, which is how "Default" restores the stream's own
        // ratio.
        _player.SetProperty("video-aspect-override", index == 0 ? "-1" : Ratios[index]);
    }

    private void VideoCropping_Click(object sender, RoutedEventArgs e)
    {
        var index = CropMenu.Items.IndexOf(sender);
        var ratio = Ratios[index].Split(':');
        // For "16:9" on a 1440x1080 source, w = min(1440, 1080*16/9 = 1920) = 1440 and h =
        // min(1080, 1440*9/16 = 810) = 810. Index 0 sets an empty filter list and removes the
        // crop.
        _player.Command("vf", "set", index == 0 ? "" : $"crop=w=[min(iw,ih*{ratio[0]}/{ratio[1]})]:h=[min(ih,iw*{ratio[1]}/{ratio[0]})]");
    }

    private void OnOpenSubtitleClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog();
        if (dialog.ShowDialog() == true)
            AddSubtitle(dialog.FileName);
    }

    private void AddSubtitle(string file)
    {
        _player.Command("sub-add", file);
        // The menus are rebuilt so the added subtitle track can be picked.
        LoadTrackMenus();
    }

    private void FileStreamInfo_Click(object sender, RoutedEventArgs e) =>
        NotificationMessage = $"{_player.GetProperty("file-format")} {_player.GetProperty("width")}x{_player.GetProperty("height")} {_player.GetProperty("video-codec")} {_player.GetProperty("audio-codec-name")}";

    private async void UserInfoButton_Click(object sender, RoutedEventArgs e)
    {
        // The flag flips on each click. Closing clears the message, and opening fetches the
        // account details.
        IsUserInfoOpen = !IsUserInfoOpen;
        if (!IsUserInfoOpen)
        {
            NotificationMessage = "";
            return;
        }
        try
        {
            var info = await Portal.GetUserInfoAsync();
            NotificationMessage = $"User: {info.UserName}\nStatus: {info.Status}\nExpires: {info.ExpiryDate:yyyy-MM-dd}\nMax connections: {info.MaxConnections}";
        }
        catch (Exception ex)
        {
            NotificationMessage = ex.Message;
        }
    }

    private void PlayerPage_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Keys typed into a text box, such as the recording minutes or subtitle URL, are left
        // alone.
        if (e.OriginalSource is TextBox)
            return;
        switch (e.Key)
        {
            case Key.Space: TogglePlay_Click(sender, e); break;
            case Key.Left: _player.Position -= 10; break;
            case Key.Right: _player.Position += 10; break;
            case Key.Up: VolumeSlider.Value += 5; break;
            case Key.Down: VolumeSlider.Value -= 5; break;
            case Key.M: ToggleMute_Click(sender, e); break;
            case Key.F: Fullscreen_Click(sender, e); break;
            case Key.Escape when MainWindow.Instance.WindowStyle == WindowStyle.None: Fullscreen_Click(sender, e); break;
            case Key.P: ClickTogglePlaylist(); break;
            case Key.D when Keyboard.Modifiers == ModifierKeys.Control: ToggleFavorite(); break;
            // Unlisted keys return without setting Handled, so they reach other handlers.
            default: return;
        }
        e.Handled = true;
    }

    private void ToggleFavorite()
    {
        if (CurrentEntry == null)
            return;
        // Favourites match by Url, so the same stream reached through another list counts as
        // already saved.
        var favorite = Config.Favorites.FirstOrDefault(f => f.Url == CurrentEntry.Url);
        if (favorite == null)
            Config.Favorites.Add(CurrentEntry);
        else
            Config.Favorites.Remove(favorite);
    }

    private void FavoriteDragDropBehavior_OnDropInitiated(object? sender, DropInitiatedEventArgs e)
    {
        if (e.DraggedItem is ListEntry dragged && e.TargetItem is ListEntry target)
            Config.Favorites.Move(Config.Favorites.IndexOf(dragged), Config.Favorites.IndexOf(target));
    }

    /// <summary>
    /// The font size follows the item's position in the clock menu: 0 gives 24, 1 gives 40 and 2
    /// gives 56.
    /// </summary>
    private void DClockMenu_Click(object sender, RoutedEventArgs e) => DigClock.FontSize = 24 + 16 * DigClock.ContextMenu.Items.IndexOf(sender);

    private void ContrastSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetVideoValue("contrast", e.NewValue);

    private void BrightnessSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetVideoValue("brightness", e.NewValue);

    private void SaturationSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetVideoValue("saturation", e.NewValue);

    private void HueSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetVideoValue("hue", e.NewValue);

    /// <summary>
    /// The value is truncated toward zero and formatted invariantly, so 12.7 sends "12" and -3.9
    /// sends "-3". The constructor sets the slider range to -100 to 100.
    /// </summary>
    private void SetVideoValue(string name, double value) => _player.SetProperty(name, ((int)value).ToString(CultureInfo.InvariantCulture));

    private void ContrastButton_OnClick(object sender, RoutedEventArgs e) => ContrastSlider.Value = 0;

    private void BrightnessButton_OnClick(object sender, RoutedEventArgs e) => BrightnessSlider.Value = 0;

    private void SaturationButton_OnClick(object sender, RoutedEventArgs e) => SaturationSlider.Value = 0;

    private void HueButton_OnClick(object sender, RoutedEventArgs e) => HueSlider.Value = 0;

    private void BackGrid_MouseLeftButtonDown(object sender, RoutedEventArgs e)
    {
        ResetPlayer();
        BorderShowList_MouseDown(sender, e);
    }

    private void BackAccounts_Click(object sender, RoutedEventArgs e)
    {
        BackGrid_MouseLeftButtonDown(sender, e);
        ReloadAccountButton_Click(sender, e);
    }

    /// <summary>
    /// Expects each tab's content to be a DockPanel with its grid as the second child. Tabs with
    /// any other content are skipped. Categories load one tab at a time, so a failure stops the
    /// loop, and earlier grids keep their new lists.
    /// </summary>
    private async Task<string> LoadApiCategories(List<TabItem> tabItems)
    {
        LoadingOnTop.Visibility = Visibility.Visible;
        try
        {
            var counts = new List<string>();
            foreach (var grid in tabItems.Select(t => t.Content).OfType<DockPanel>().Select(p => (DataGrid)p.Children[1]))
            {
                var tab = TabName(grid);
                var categories = await Portal.GetCategoriesAsync(tab);
                _categories[grid] = categories;
                grid.ItemsSource = new Entries(categories);
                counts.Add($"{tab}: {categories.Count}");
            }
            // For example "Categories loaded: live: 12, vod: 30".
            return "Categories loaded: " + string.Join(", ", counts);
        }
        catch (UnauthorizedAccessException)
        {
            // GetAsync throws this when the portal reports auth "0".
            return "The account was refused";
        }
        catch (Exception ex)
        {
            return "The server could not be reached: " + ex.Message;
        }
        finally
        {
            LoadingOnTop.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Any grid other than live or VOD, favourites included, maps to "series".
    /// </summary>
    private string TabName(DataGrid grid) => grid == LiveDataGrid ? "live" : grid == VodDataGrid ? "vod" : "series";

    private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var grid = (DataGrid)sender;
        if (grid.SelectedItem is not ListEntry entry)
            return;
        // A non-empty Url means a playable row. An empty one is a category or series that needs a
        // drill-down.
        if (entry.Url != "")
        {
            PlayAsync(entry);
            return;
        }
        try
        {
            // Series rows load their episodes. Category rows load the streams of the grid's tab.
            // In both cases the result replaces the grid contents.
            var entries = entry.Kind == EntryKind.Series ? await Portal.GetEpisodesAsync(entry.Id) : await Portal.GetStreamsAsync(TabName(grid), entry.Id);
            grid.ItemsSource = new Entries(entries);
        }
        catch (Exception ex)
        {
            NotificationMessage = ex.Message;
        }
    }

    private void BackCategory_Click(object sender, RoutedEventArgs e)
    {
        // Uses the same layout as LoadApiCategories: the button's parent DockPanel holds the grid
        // as its second child. If nothing was saved for the grid, it is left empty.
        var grid = (DataGrid)((DockPanel)((Button)sender).Parent).Children[1];
        grid.ItemsSource = new Entries(_categories.GetValueOrDefault(grid) ?? new List<ListEntry>());
    }
}
