/*
 * Part of a WPF page that hosts an mpv-based video player. It builds its whole visual tree in code
 * and wires every handler, and it reacts to resizing, playlist and clock toggles, and playback
 * end. Width-based handlers hide bottom-bar controls as the page narrows and keep the right
 * playlist panel at most 100 px narrower than the page. Panel width and the digital-clock switch
 * are written back to MainWindow.ConfigMng.Instance. The window-resize grip shares the
 * _resizeInProcess flag across its three mouse handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using libmpv;
using libmpv.Extensions;
using libmpv.Host;
using libmpv.Models;
using libmpv.Player;
using libthemes;
using libthemes.Controls.Loaders;
using libthemes.Interactivity;
using belreren.Controls.Clock;
using belreren.Controls.Epg;
using belreren.Controls.Notification;
using belreren.Controls.Schedule;
using belreren.Controls.Subtitles;
using PlayerState = libmpv.Player.PlayerState;
using Path = System.Windows.Shapes.Path;
using Timer = System.Timers.Timer;

// ReSharper disable InconsistentNaming
// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable NotAccessedField.Local
#pragma warning disable CS8625

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        #region Player Menu Items

        #region PLAYLIST

        private void PlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            ClickTogglePlaylist();
        }

        #endregion

        #region DIGITAL CLOCK

        /// <summary>
        /// Flips the persisted clock setting and then shows or hides the clock to match. While the
        /// clock is shown and recording is on, the recording pulse and remaining-time text sit 40
        /// px lower (95/160 instead of 55/120) to clear it. Hiding always restores 55/120. Showing
        /// without recording leaves the margins unchanged.
        /// </summary>
        private void DigitalClockButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ConfigMng.Instance.IsDigitalClock = !MainWindow.ConfigMng.Instance.IsDigitalClock;
            if (MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                if (RecStart.IsChecked)
                {
                    RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                    RecRemaining.Margin = new Thickness(0, 160, 30, 0);
                }

                // The clock is seeded from the current time before its timer starts and before it
                // fades in from opacity 0, so it does not appear with stale values.
                var currentTime = DateTime.Now;
                DigClock.Opacity = 0;
                DigClock.Hours = currentTime.Hour;
                DigClock.Minutes = currentTime.Minute;
                DigClock.Seconds = currentTime.Second;
                _clockTimer.Start();
                // A clone is started so the storyboard resource itself is not begun on this
                // element.
                GetStoryboardResource<Storyboard>("Alpha0To3").Clone().Begin(DigClock);
            }
            else
            {
                _clockTimer.Stop();
                GetStoryboardResource<Storyboard>("Alpha3To0").Clone().Begin(DigClock);
                RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
            }
        }

        #endregion DIGITAL CLOCK

        #endregion Player Menu Items

        #region Load Portal Account

        /// <summary>
        /// Only enabled tab items from ReloadPathAcc are passed to LoadApiCategories, and its
        /// result is written to the log.
        /// </summary>
        private async void ReloadAccountButton_Click(object sender, RoutedEventArgs e)
        {
            var tabItems = ReloadPathAcc.GetTabItems();
            var listData = tabItems.Where(x => x.IsEnabled).ToList();
            var result = await LoadApiCategories(listData);
            MainWindow.Log.Write(result);
        }

        #endregion

        #region Hide Playlist Panel

        /// <summary>
        /// Fades the playlist panel out and slides it off to the right at the same time. Any
        /// exception is swallowed.
        /// </summary>
        private void HidePlaylist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sb = _sbOpacityDown.Clone();
                // Collapsing waits for the fade to finish so the fade stays visible. The show-list
                // arrow slides back in only when the bottom bar is not fully transparent.
                sb.Completed += (_, _) =>
                {
                    RightPanel.Visibility = Visibility.Collapsed;
                    TogglePlaylist = false;
                    if (BottomBar.Opacity > 0)
                    {
                        var showList = _sbOpacityUpRightArrow.Clone();
                        BorderShowList.Visibility = Visibility.Visible;
                        showList.Begin(BorderShowList);
                        var thicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
                        BorderShowList.BeginAnimation(MarginProperty, thicknessAnimation);
                    }
                };
                sb.Begin(RightPanel);

                // A negative right margin of the panel's full width slides it off the right edge.
                var playlistNegativeWidth = -MainWindow.ConfigMng.Instance.PlaylistWidth;
                var thicknessAnimationRightPanel = new ThicknessAnimation(new Thickness(0, 0, playlistNegativeWidth, 0),
                             _thicknessDuration);
                RightPanel.BeginAnimation(MarginProperty, thicknessAnimationRightPanel);

                // Focus goes back to the page so its PreviewKeyDown handler keeps receiving keys
                // after the button click.
                NotificationMessage = _playerPlaylistOffString;
                PlayerPage.Focus();
            }
            catch
            {
                // ignore
            }
        }
        #endregion

        /// <summary>
        /// Each bottom-bar control collapses below its own width threshold. For example, at width
        /// 600, TimeTableButton (&lt;700) and RepeatButton (&lt;640) collapse, while MuteButton
        /// (&lt;590), RecButton (&lt;555) and the rest stay visible. Below 770 the play buttons get
        /// a right margin of width/10, so a width of 600 gives 60.
        /// </summary>
        private void LocalPlayer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newSize = e.NewSize.Width;
            PlayStackPanel.Margin = newSize < 770 ? new Thickness(0, 0, newSize / 10, 10) : new Thickness(0, 0, 0, 10);

            TimeTableButton.Visibility = newSize < 700 ? Visibility.Collapsed : Visibility.Visible;
            RepeatButton.Visibility = newSize < 640 ? Visibility.Collapsed : Visibility.Visible;
            RecButton.Visibility = newSize < 555 ? Visibility.Collapsed : Visibility.Visible;
            EqualizerButton.Visibility = newSize < 475 ? Visibility.Collapsed : Visibility.Visible;
            AlwaysTopIcon.Visibility = newSize < 395 ? Visibility.Collapsed : Visibility.Visible;
            FullscreenButton.Visibility = newSize < 305 ? Visibility.Collapsed : Visibility.Visible;

            MuteButton.Visibility = newSize < 590 ? Visibility.Collapsed : Visibility.Visible;
            VolumeSlider.Visibility = newSize < 495 ? Visibility.Collapsed : Visibility.Visible;

            // Keeps at least 100 px of page beside the playlist and persists the clamped width.
            // For example, ActualWidth 800 and a panel of 750 becomes 700.
            if (RightPanel.Width > ActualWidth - 100)
            {
                var maxWidth = ActualWidth - 100;
                RightPanel.Width = maxWidth;
                MainWindow.ConfigMng.Instance.PlaylistWidth = maxWidth;
            }
        }

        /// <summary>
        /// The thumb sits on the panel's left edge, so dragging left gives a negative
        /// HorizontalChange that widens the panel. For example, 300 − (−20) = 320, which is then
        /// held within MinWidth and MaxWidth. A result wider than ActualWidth − 100 is rejected
        /// outright rather than clamped.
        /// </summary>
        private void LeftSizeGrip_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                var newSize = Math.Min(Math.Max(RightPanel.MinWidth, RightPanel.ActualWidth - e.HorizontalChange),
                                       RightPanel.MaxWidth);
                if (newSize > ActualWidth - 100)
                {
                    return;
                }

                RightPanel.Width = newSize;
                MainWindow.ConfigMng.Instance.PlaylistWidth = newSize;
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// A finalizer runs on the finalizer thread, not the UI thread, whenever the page is
        /// collected.
        /// </summary>
        ~LocalPlayer() => Return();

        #region RESIZE Player Window

        /// <summary>
        /// Capturing the mouse keeps move and up events on the grip even when the pointer leaves it
        /// during the drag.
        /// </summary>
        private void GridResizeGrip_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid resizeGrip)
            {
                _resizeInProcess = true;
                resizeGrip.CaptureMouse();
            }
        }

        private void GridResizeGrip_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid resizeGrip)
            {
                _resizeInProcess = false;
                resizeGrip.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Sets the main window size to the pointer position relative to that window plus 5 px. For
        /// example, a pointer at (800, 450) gives a window of 805×455. A coordinate that is not
        /// above 5 after adding 5, meaning 0 or less, leaves that dimension unchanged.
        /// </summary>
        private void GridResizeGrip_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_resizeInProcess)
            {
                if (sender is Grid resizeGrip)
                {
                    var pos = e.GetPosition(MainWindow.Instance);
                    var myCoordX = pos.X;
                    var myCoordY = pos.Y;

                    resizeGrip.CaptureMouse();

                    myCoordX = myCoordX + 5;
                    if (myCoordX > 5)
                        MainWindow.Instance.Width = myCoordX;

                    myCoordY = myCoordY + 5;
                    if (myCoordY > 5)
                        MainWindow.Instance.Height = myCoordY;
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Layout

        /// <summary>
        /// Builds the page in code in place of markup. Children are added to ContainerGrid in
        /// order, so later ones (the notifications, EPG views, Buffering and LoadingOnTop) draw
        /// above the video and bars. The page and the video view share one PreviewKeyDown handler.
        /// The clock menu has four items that all route to DClockMenu_Click. The aspect and crop
        /// menus get eleven items each, and aspect also gets a cycle entry. The favorites grid uses
        /// an items drag-drop behavior, whereas the page and live grid accept dropped files.
        /// </summary>
        public void InitializeComponent()
        {
            PlayerPage = this;
            PlayerPage.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            PlayerPage.SizeChanged += LocalPlayer_OnSizeChanged;

            var pageDropBehavior = new FileDragDropBehavior();
            pageDropBehavior.FilesDropped += FileDragDropBehavior_OnFilesDropped;
            Interaction.GetBehaviors(PlayerPage).Add(pageDropBehavior);

            var clockMenu = new ContextMenu();
            clockMenu.Items.Add(CreateMenuItem(DClockMenu_Click));
            clockMenu.Items.Add(CreateMenuItem(DClockMenu_Click));
            clockMenu.Items.Add(CreateMenuItem(DClockMenu_Click));
            clockMenu.Items.Add(CreateMenuItem(DClockMenu_Click));

            ContainerGrid = new Grid();
            Content = ContainerGrid;

            Videoview = new VideoView();
            Videoview.Loaded += Player_Loaded;
            Videoview.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            ContainerGrid.Children.Add(Videoview);

            LocalPlayerMenu = new ContextMenu();
            LocalPlayerMenu.Items.Add(CreateMenuItem(OpenFile_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(OpenClipboard_Click));
            ItemCopyToClipboard = CreateMenuItem(CopyToClipboard_Click);
            LocalPlayerMenu.Items.Add(ItemCopyToClipboard);
            LocalPlayerMenu.Items.Add(CreateMenuItem(TogglePlay_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(StopButton_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(Fullscreen_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(OnTakeScreenshotClick));

            MenuRecording = new MenuItem();
            RecStart = CreateMenuItem(RecordingStart_Click);
            MenuRecording.Items.Add(RecStart);
            MenuRecording.Items.Add(CreateMenuItem(RecordingStop_Click));
            LocalPlayerMenu.Items.Add(MenuRecording);

            AudioTrackMenu = new MenuItem();
            LocalPlayerMenu.Items.Add(AudioTrackMenu);
            AudioDeviceMenu = new MenuItem();
            LocalPlayerMenu.Items.Add(AudioDeviceMenu);

            AspectMenu = new MenuItem();
            for (var i = 0; i < 11; i++)
            {
                AspectMenu.Items.Add(CreateMenuItem(AspectRatio_Click));
            }
            AspectMenu.Items.Add(CreateMenuItem(CycleAspectRatio_Click));
            LocalPlayerMenu.Items.Add(AspectMenu);

            CropMenu = new MenuItem();
            for (var i = 0; i < 11; i++)
            {
                CropMenu.Items.Add(CreateMenuItem(VideoCropping_Click));
            }
            LocalPlayerMenu.Items.Add(CropMenu);

            VideoTrackMenu = new MenuItem();
            LocalPlayerMenu.Items.Add(VideoTrackMenu);
            LocalPlayerMenu.Items.Add(CreateMenuItem(OnOpenSubtitleClick));
            SubTrackMenu = new MenuItem();
            LocalPlayerMenu.Items.Add(SubTrackMenu);
            LocalPlayerMenu.Items.Add(CreateMenuItem(UserInfoButton_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(FileStreamInfo_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(PlaylistButton_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(DigitalClockButton_Click));
            ItemSubDownload = CreateMenuItem(SubDownload_Click);
            LocalPlayerMenu.Items.Add(ItemSubDownload);
            LocalPlayerMenu.Items.Add(CreateMenuItem(InfoKeyboardControl_Click));
            LocalPlayerMenu.Items.Add(CreateMenuItem(BackAccounts_Click));
            ContainerGrid.ContextMenu = LocalPlayerMenu;

            TopBar = new Grid();
            BackGrid = new Grid();
            BackGrid.MouseLeftButtonDown += BackGrid_MouseLeftButtonDown;
            TopBar.Children.Add(BackGrid);
            LogoImg = new Image();
            TopBar.Children.Add(LogoImg);
            FullChannelName = new TextBlock();
            TopBar.Children.Add(FullChannelName);
            EpgButton = new Button();
            EpgButton.Click += EpgButton_Click;
            TopBar.Children.Add(EpgButton);
            ContainerGrid.Children.Add(TopBar);

            PathShowList = new Path();
            BorderShowList = new Border { Child = PathShowList };
            BorderShowList.MouseLeftButtonDown += BorderShowList_MouseDown;
            ContainerGrid.Children.Add(BorderShowList);

            RightPanel = new Grid();
            LeftSizeGrip = new Thumb();
            LeftSizeGrip.DragDelta += LeftSizeGrip_OnDragDelta;
            RightPanel.Children.Add(LeftSizeGrip);
            HideSideBar = new Button();
            HideSideBar.Click += HidePlaylist_Click;
            RightPanel.Children.Add(HideSideBar);
            AccBlock = new TextBlock();
            RightPanel.Children.Add(AccBlock);
            AccNameBlock = new TextBlock();
            RightPanel.Children.Add(AccNameBlock);
            ReloadPathAcc = new Path();
            ReloadAccountButton = new Button { Content = ReloadPathAcc };
            ReloadAccountButton.Click += ReloadAccountButton_Click;
            RightPanel.Children.Add(ReloadAccountButton);

            var playlistTabs = new TabControl();

            BackLiveCategory = new Button();
            BackLiveCategory.Click += BackCategory_Click;
            LiveDataGrid = new DataGrid();
            var liveMenu = new ContextMenu();
            liveMenu.Items.Add(CreateMenuItem(OpenFile_Click));
            liveMenu.Items.Add(CreateMenuItem(DeleteItem_OnClick));
            liveMenu.Items.Add(CreateMenuItem(DeleteAllItem_OnClick));
            LiveDataGrid.ContextMenu = liveMenu;
            var liveDropBehavior = new FileDragDropBehavior();
            liveDropBehavior.FilesDropped += FileDragDropBehavior_OnFilesDropped;
            Interaction.GetBehaviors(LiveDataGrid).Add(liveDropBehavior);
            LiveTabItem = new TabItem { Content = CreateTabContent(BackLiveCategory, LiveDataGrid) };
            playlistTabs.Items.Add(LiveTabItem);

            BackVodCategory = new Button();
            BackVodCategory.Click += BackCategory_Click;
            VodDataGrid = new DataGrid();
            VodTabItem = new TabItem { Content = CreateTabContent(BackVodCategory, VodDataGrid) };
            playlistTabs.Items.Add(VodTabItem);

            BackSeriesCategory = new Button();
            BackSeriesCategory.Click += BackCategory_Click;
            SeriesDataGrid = new DataGrid();
            SeriesTabItem = new TabItem { Content = CreateTabContent(BackSeriesCategory, SeriesDataGrid) };
            playlistTabs.Items.Add(SeriesTabItem);

            FavoriteDataGrid = new DataGrid();
            var favoriteDropBehavior = new ItemsControlDragDropBehavior();
            favoriteDropBehavior.DropInitiated += FavoriteDragDropBehavior_OnDropInitiated;
            Interaction.GetBehaviors(FavoriteDataGrid).Add(favoriteDropBehavior);
            FavoriteTabItem = new TabItem { Content = FavoriteDataGrid };
            playlistTabs.Items.Add(FavoriteTabItem);

            RightPanel.Children.Add(playlistTabs);
            ContainerGrid.Children.Add(RightPanel);

            RecordingPulse = new LoadingIndicator();
            ContainerGrid.Children.Add(RecordingPulse);
            RecRemaining = new TextBlock();
            ContainerGrid.Children.Add(RecRemaining);

            BottomBar = new Grid();
            BottomBar.PreviewMouseDown += UIElement_OnPreviewMouseDown;
            VideoSlider = new Slider();
            VideoSlider.PreviewMouseDown += VideoSlider_PreviewMouseDown;
            VideoSlider.PreviewMouseUp += VideoSlider_PreviewMouseUp;
            BottomBar.Children.Add(VideoSlider);

            var controlsGrid = new Grid();
            controlsGrid.PreviewMouseDown += UIElement_OnPreviewMouseDown;
            MuteButton = new Button();
            MuteButton.Click += ToggleMute_Click;
            controlsGrid.Children.Add(MuteButton);
            VolumeSlider = new Slider();
            controlsGrid.Children.Add(VolumeSlider);

            PlayStackPanel = new StackPanel();
            PreviousButton = new Button();
            PreviousButton.Click += PreviousButton_Click;
            PlayStackPanel.Children.Add(PreviousButton);
            TogglePlay = new Button();
            TogglePlay.Click += TogglePlay_Click;
            PlayStackPanel.Children.Add(TogglePlay);
            NextButton = new Button();
            NextButton.Click += NextButton_Click;
            PlayStackPanel.Children.Add(NextButton);
            StopButton = new Button();
            StopButton.Click += StopButton_Click;
            PlayStackPanel.Children.Add(StopButton);
            TimeTableButton = new Button();
            TimeTableButton.Click += TimeTableButton_Click;
            PlayStackPanel.Children.Add(TimeTableButton);
            RepeatPath = new Path();
            RepeatButton = new Button { Content = RepeatPath };
            RepeatButton.Click += RepeatButton_Click;
            PlayStackPanel.Children.Add(RepeatButton);
            RecPath = new Path();
            RecButton = new Button { Content = RecPath };
            RecButton.Click += RecStart_Click;
            PlayStackPanel.Children.Add(RecButton);
            EqualizerButton = new Button();
            EqualizerButton.Click += EqualizerButton_OnClick;
            PlayStackPanel.Children.Add(EqualizerButton);

            var equalizerPanel = new StackPanel();
            ContrastSlider = new Slider();
            ContrastSlider.ValueChanged += ContrastSlider_OnValueChanged;
            equalizerPanel.Children.Add(ContrastSlider);
            equalizerPanel.Children.Add(CreateButton(ContrastButton_OnClick));
            BrightnessSlider = new Slider();
            BrightnessSlider.ValueChanged += BrightnessSlider_OnValueChanged;
            equalizerPanel.Children.Add(BrightnessSlider);
            equalizerPanel.Children.Add(CreateButton(BrightnessButton_OnClick));
            SaturationSlider = new Slider();
            SaturationSlider.ValueChanged += SaturationSlider_OnValueChanged;
            equalizerPanel.Children.Add(SaturationSlider);
            equalizerPanel.Children.Add(CreateButton(SaturationButton_OnClick));
            HueSlider = new Slider();
            HueSlider.ValueChanged += HueSlider_OnValueChanged;
            equalizerPanel.Children.Add(HueSlider);
            equalizerPanel.Children.Add(CreateButton(HueButton_OnClick));
            EqualizerPopup = new Popup { Child = equalizerPanel };
            PlayStackPanel.Children.Add(EqualizerPopup);

            AlwaysTopIcon = new Button();
            AlwaysTopIcon.Click += AlwaysTopIcon_Click;
            PlayStackPanel.Children.Add(AlwaysTopIcon);
            FullscreenButton = new Button();
            FullscreenButton.Click += Fullscreen_Click;
            PlayStackPanel.Children.Add(FullscreenButton);

            controlsGrid.Children.Add(PlayStackPanel);
            BottomBar.Children.Add(controlsGrid);
            ContainerGrid.Children.Add(BottomBar);

            GridResizeGrip = new Grid();
            GridResizeGrip.MouseLeftButtonDown += GridResizeGrip_OnMouseLeftButtonDown;
            GridResizeGrip.MouseLeftButtonUp += GridResizeGrip_OnMouseLeftButtonUp;
            GridResizeGrip.MouseMove += GridResizeGrip_OnMouseMove;
            ContainerGrid.Children.Add(GridResizeGrip);

            DigClock = new DigitalClock { ContextMenu = clockMenu };
            ContainerGrid.Children.Add(DigClock);
            NotificationPlayerInfo = new PlayerNotifications();
            ContainerGrid.Children.Add(NotificationPlayerInfo);
            KeyboardControlInfo = new KeyboardControl();
            ContainerGrid.Children.Add(KeyboardControlInfo);
            EpgViewInfo = new GuideChannelView();
            ContainerGrid.Children.Add(EpgViewInfo);
            EpgTimeTableView = new TimeTableView();
            ContainerGrid.Children.Add(EpgTimeTableView);
            NotificationsEpgInfo = new GuideView();
            ContainerGrid.Children.Add(NotificationsEpgInfo);
            RecSchedule = new RecordingSchedule();
            ContainerGrid.Children.Add(RecSchedule);
            SubDownloader = new SubtitleDownloader();
            ContainerGrid.Children.Add(SubDownloader);
            Buffering = new LoadingIndicator();
            ContainerGrid.Children.Add(Buffering);
            LoadingOnTop = new Grid();
            ContainerGrid.Children.Add(LoadingOnTop);
        }

        /// <summary>
        /// Creates a menu item with only its click handler. Header and other properties are left
        /// unset here.
        /// </summary>
        private static MenuItem CreateMenuItem(RoutedEventHandler click)
        {
            var item = new MenuItem();
            item.Click += click;
            return item;
        }

        private static Button CreateButton(RoutedEventHandler click)
        {
            var button = new Button();
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The back button is docked to the top, and the DataGrid, added last, fills the remaining
        /// space by DockPanel's default last-child fill.
        /// </summary>
        private static DockPanel CreateTabContent(Button backButton, DataGrid dataGrid)
        {
            var panel = new DockPanel();
            DockPanel.SetDock(backButton, Dock.Top);
            panel.Children.Add(backButton);
            panel.Children.Add(dataGrid);
            return panel;
        }

        #endregion

        #region Private method

        /// <summary>
        /// An empty or null message hides the notification immediately without animating. Otherwise
        /// one of two fade storyboards is chosen by IsUserInfoOpen, and that property's change is
        /// then raised.
        /// </summary>
        private void UpdateNotificationInfo()
        {
            if (_notificationMessage.IsNullOrEmpty())
            {
                NotificationPlayerInfo.Opacity = 0;
                return;
            }
            if (IsUserInfoOpen)
            {
                GetStoryboardResource<Storyboard>("Opacity01_196000").Begin(NotificationPlayerInfo);
            }
            else
            {
                GetStoryboardResource<Storyboard>("Opacity01_2451250").Begin(NotificationPlayerInfo);
            }
            RaisePropertyChanged(nameof(IsUserInfoOpen));
        }

        /// <summary>
        /// Rebuilds the video, audio and subtitle submenus after TrackInfoClear. A menu is filled
        /// and enabled only when its track type has more than one entry. An item is checked when
        /// its key string equals the player's current track id. For example, audio keys "1" and "2"
        /// with AudioTrack 2 check the second item. Tag holds the key parsed as an int for the
        /// click handlers, and int.Parse throws on a non-numeric key.
        /// </summary>
        private void LoadTrackMenus()
        {
            TrackInfoClear();
            var playerTrackList = _player.TrackList;
            if (playerTrackList is {Count: > 0})
            {
                if (playerTrackList.TryGetValue(TrackType.Video, out var listVideo) && listVideo != null && listVideo.Count > 1)
                {
                    var videoTrack = _player.VideoTrack;
                    listVideo.ForEachEnumerable(k =>
                    {
                        var item = new MenuItem
                        {
                            IsChecked = Equals(k.Key, videoTrack.ToString()),
                            Header = k.Value,
                            Tag = int.Parse(k.Key)
                        };
                        item.Click += VideoTrackItem_Click;
                        VideoTrackMenu.Items.Add(item);
                    });
                    VideoTrackMenu.IsEnabled = true;
                }

                if (playerTrackList.TryGetValue(TrackType.Audio, out var listAudio) && listAudio != null && listAudio.Count > 1)
                {
                    var audioTrack = _player.AudioTrack;
                    listAudio.ForEachEnumerable(k =>
                    {
                        var item = new MenuItem
                        {
                            IsChecked = Equals(k.Key, audioTrack.ToString()),
                            Header = k.Value,
                            Tag = int.Parse(k.Key)
                        };
                        item.Click += AudioTrackItem_Click;
                        AudioTrackMenu.Items.Add(item);
                    });
                    AudioTrackMenu.IsEnabled = true;
                }

                if (playerTrackList.TryGetValue(TrackType.Subtitle, out var listSub) && listSub != null && listSub.Count > 1)
                {
                    var subtitleTrack = _player.SubtitleTrack;
                    listSub.ForEachEnumerable(k =>
                    {
                        var item = new MenuItem
                        {
                            IsChecked = Equals(k.Key, subtitleTrack.ToString()),
                            Header = k.Value,
                            Tag = int.Parse(k.Key)
                        };
                        item.Click += SubtitleTrackItem_Click;
                        SubTrackMenu.Items.Add(item);
                    });
                    SubTrackMenu.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Clears the channel title, posts the finished notice and logs before ResetPlayer.
        /// </summary>
        private void OnPlaybackFinished()
        {
            FullChannelName.Text = "";
            NotificationMessage = _playbackFinishedString;
            MainWindow.Log.Write("LocalPlayer EndFile 2");
            ResetPlayer();
        }

        /// <summary>
        /// PlayAsync is not awaited, so the repeat notice is set while playback is still starting.
        /// </summary>
        private void RepeatCurrentEntry()
        {
            PlayAsync(CurrentEntry);
            NotificationMessage = _repeatOneString;
        }

        #endregion
    }
}
