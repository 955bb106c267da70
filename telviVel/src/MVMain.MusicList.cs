/*
 * Runs the main window's music list: it reacts to selection changes, attaches handlers to each
 * row's template controls when the row loads, and drives the engine's preview of one music source.
 * There are two row layouts, chosen by App.mvEngine.IsNetbookTheme. In the standard layout each
 * row carries its own play button, remove button and trim slider. In the netbook-theme layout rows
 * show play, trim and remove links, and the player controls live in popupMusicPlayerNet. Template
 * controls are always reached the same way: find the row's ContentPresenter with VisualTreeWalker,
 * then call DataTemplate.FindName on it. The shared state is _curMusicSource, _curMusicSourceCP
 * and _isMusicSourcePreviewSetup; a preview must be set up with SetupPreviewSrcMus before play or
 * seek, and it is shut down whenever selection moves.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Toolbox;
using Microsoft.Win32;
using telviVel.Properties;
using System.Windows.Threading;
using System.Windows.Media.Animation;


namespace telviVel
{
    public partial class MVMain : PowerAwareWindow
    {
        #region Music Source

        /// <summary>
        /// Branches on how many rows are selected. With more than one, the standard layout hides
        /// and resets the controls of each selected row, and the netbook layout hands off to
        /// listboxMainMusic_HandleMultiSelection. With one or none, a single missing source opens
        /// the visual popup and stops there. Otherwise the standard layout shows the controls on
        /// every row again, and the netbook layout shows the action links of each selected row.
        /// </summary>
        void listboxMainMusic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DragDropListBox music = listboxMainMusic;
            // Nothing is done until the list has loaded, so the container lookups below only run
            // against a list whose rows have been generated.
            if (music.IsLoaded)
            {
                // To close the visual popup if it is open
                if (null != _visualPopup && _visualPopup.IsOpen)
                {
                    // Closed first so a popup left over from the previous selection does not stay
                    // over the list while selection changes.
                    CloseVisualPopup();
                }               
      
                // Exactly one or zero selected rows goes to the else branch; zero skips the
                // missing-source check and goes straight to restoring controls.
                if (music.SelectedItems.Count > 1)
                {
                    // Disable the sliders and "play/pause" buttons if there is multi-selection.
                    if (!App.mvEngine.IsNetbookTheme)
                    {
                        // Only the selected rows are touched here; unselected rows keep whatever
                        // visibility they already had.
                        foreach (MusicSource m in music.SelectedItems)
                        {
                            //Get the DragDropListBoxItem with the selected list box item's data context
                            DragDropListBoxItem item = (DragDropListBoxItem)music.ItemContainerGenerator.ContainerFromItem(m);
                            //Find the Child Visual (Music visual) within the select item
                            //Term Child Music Visual = visuals inside Content Presenter
                            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
                            // A row whose presenter has no ContentTemplate is skipped, because
                            // FindName needs the template to resolve the named parts.
                            DataTemplate cpDataTemplate = cp.ContentTemplate;
                            if (null != cpDataTemplate)
                            {
                                Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", cp);
                                // Passing false puts the play icon and tooltip into their "play"
                                // state.
                                UpdateMusicPlayBtn(btnPlayMus, false);
                                Slider sldrMus = (Slider)cpDataTemplate.FindName("sldrMus", cp);
                                // The slider works in fractions of the original length, so the
                                // value is the trim start over the length in seconds; for example
                                // a StartTime of 30 in a 120-second track gives 0.25.
                                sldrMus.Value = m.StartTime / m.OriginalDuration.TotalSeconds;
                                // Hidden rather than Collapsed keeps each row's layout space, so
                                // rows do not change height when multi-selection starts.
                                sldrMus.Visibility = Visibility.Hidden;
                                btnPlayMus.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                    else
                    {
                        // The return keeps the single-selection logic below from also running on a
                        // multi-selection.
                        listboxMainMusic_HandleMultiSelection();
                        return;
                    }
                }
                else 
                {
                    if (1 == music.SelectedItems.Count)
                    {
                        // SelectedItems[0] is the only selected item here because the count was
                        // just checked to be one.
                        MusicSource mus = (MusicSource)music.SelectedItems[0];
                        if (null != mus && mus.IsMissing)
                        {
                            // The popup is anchored to the container of the missing item; the
                            // return leaves every row's controls as they were.
                            DragDropListBoxItem item = (DragDropListBoxItem)music.ItemContainerGenerator.ContainerFromItem(music.SelectedItems[0]);
                            OpenVisualPopup(item);
                            return;
                        }
                    }
                    // The standard layout walks every item in the list, not just the selected
                    // ones, so it undoes the hiding done for any earlier multi-selection.
                    if (!App.mvEngine.IsNetbookTheme)
                    {
                        // Enable the sliders and "play/pause" buttons if there is no multi-selection.
                        foreach (MusicSource m in music.Items)
                        {
                            //Get the DragDropListBoxItem with the selected list box item's data context
                            DragDropListBoxItem item = (DragDropListBoxItem)music.ItemContainerGenerator.ContainerFromItem(m);
                            //Find the Child Visual (Music visual) within the select item
                            //Term Child Music Visual = visuals inside Content Presenter
                            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
                            DataTemplate cpDataTemplate = cp.ContentTemplate;
                            if (null != cpDataTemplate)
                            {
                                Slider sldrMus = (Slider)cpDataTemplate.FindName("sldrMus", cp);
                                Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", cp);
                                btnPlayMus.Visibility = Visibility.Visible;
                                sldrMus.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        // In the netbook layout only the selected rows get their action links
                        // shown; unselected rows were collapsed by their own Unselected handler.
                        foreach (MusicSource m in music.SelectedItems)
                        {
                            //Get the DragDropListBoxItem with the selected list box item's data context
                            DragDropListBoxItem item = (DragDropListBoxItem)music.ItemContainerGenerator.ContainerFromItem(m);
                            netMusicListBoxItem_OnSelected(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each standard-layout row when its container loads. It connects the row's play
        /// button, remove button and trim slider to this window's handlers, and then gives
        /// AutoSelectMusicItem a chance to select the first row.
        /// </summary>
        void MusicListBoxItemStyle_Loaded(object sender, RoutedEventArgs e)
        {
            // To get the new music listbox item added and its child visuals
            DragDropListBoxItem item = (DragDropListBoxItem)sender;

            //Find the Child Visual (Music visual) within the select item
            //Term Child Music Visual = visuals inside Content Presenter
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
            DataTemplate cpDataTemplate = cp.ContentTemplate;
            if (null != cpDataTemplate)
            {
                Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", cp);
                // Play is tied to PreviewMouseUp rather than Click; btnPlayMus_Click marks the
                // event handled so the row does not act on the same release.
                btnPlayMus.PreviewMouseUp += new MouseButtonEventHandler(btnPlayMus_Click);
                Button btnRemoveMus = (Button)cpDataTemplate.FindName("btnRemoveMusic", cp);
                // Remove listens on the press, so the row is removed before the list's own mouse
                // handling can select it or start a drag.
                btnRemoveMus.PreviewMouseDown += new MouseButtonEventHandler(btnRemoveMusic_Click);
                // The bounded slider has start and end trim thumbs plus a seek thumb. The
                // trim-thumb drag events and the two tooltip-content delegates go to handlers on
                // this window, and the end of a seek drag goes to sldrMus_SeekThumbDragCompleted.
                BoundedMediaTimelineSlider sldrMus = (BoundedMediaTimelineSlider)cpDataTemplate.FindName("sldrMus", cp);
                sldrMus.StartThumbDragStarted += new RoutedEventHandler(sldrMus_StartThumbDragStarted);
                sldrMus.StartThumbDragDelta += new RoutedEventHandler(sldrMus_StartThumbDragDeltaEvent);
                sldrMus.StartThumbDragCompleted += new RoutedEventHandler(sldrMus_StartThumbDragCompleted);
                sldrMus.EndThumbDragStarted += new RoutedEventHandler(sldrMus_EndThumbDragStarted);
                sldrMus.EndThumbDragDelta += new RoutedEventHandler(sldrMus_EndThumbDragDeltaEvent);
                sldrMus.EndThumbDragCompleted += new RoutedEventHandler(sldrMus_EndThumbDragCompleted);
                sldrMus.StartThumbAutoToolTipContentDelegate += new BoundedMediaTimelineSlider.AutoToolTipContentDelegate(sldrMus_StartThumbTooltipString);
                sldrMus.EndThumbAutoToolTipContentDelegate += new BoundedMediaTimelineSlider.AutoToolTipContentDelegate(sldrMus_EndThumbTooltipString);
                sldrMus.SeekThumbDragCompleted += new RoutedEventHandler(sldrMus_SeekThumbDragCompleted);
                // Called by every row that loads, but it only acts while nothing is selected, so
                // in practice only the first load ends up selecting item 0.
                AutoSelectMusicItem();
            }
         }

        /// <summary>
        /// Selects the first row when the list has items and SelectedIndex is -1. With three items
        /// and none selected, it scrolls to item 0, selects it and focuses the list. An empty list,
        /// or one that already has a selection, is left unchanged.
        /// </summary>
        void AutoSelectMusicItem()
        {
            int nummus = listboxMainMusic.Items.Count;
            if (0 < nummus && -1 == listboxMainMusic.SelectedIndex)
            {
                // Brings item 0 into view so the newly selected row is visible.
                listboxMainMusic.ScrollIntoView(listboxMainMusic.Items[0]);
                listboxMainMusic.SelectedIndex = 0;
                // Gives the list keyboard focus so arrow keys move the new selection.
                listboxMainMusic.Focus();
            }
        }

        /// <summary>
        /// Handles a press on a standard-layout row. A missing source that is already selected gets
        /// its popup reopened, and hit testing on the play button and slider follows the source's
        /// missing state. The press is passed on or marked handled depending on whether the remove
        /// button is showing.
        /// </summary>
        void MusicListBoxItemStyle_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            MusicSource mus = (MusicSource)item.DataContext;
            // The IsSelected test matters because a press on an unselected missing row first
            // selects it, and the SelectionChanged handler then opens the popup itself.
            if (mus.IsMissing && item.IsSelected)
            {
                // Any open popup is closed before opening it again on this row.
                if (null != _visualPopup && _visualPopup.IsOpen)
                {
                    CloseVisualPopup();
                }
                OpenVisualPopup(item);                
            }

            // Reached for every press, missing or not, so hit testing is recomputed on each click.
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
            DataTemplate cpDataTemplate = cp.ContentTemplate;
            if (null != cpDataTemplate)
            {
                Button btnRemoveMus = (Button)cpDataTemplate.FindName("btnRemoveMusic", cp);
                Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", cp);
                BoundedMediaTimelineSlider sldrMus = (BoundedMediaTimelineSlider)cpDataTemplate.FindName("sldrMus", cp);
                // With hit testing off, presses on the play button and slider of a missing source
                // fall through to the row instead of starting playback or seeking.
                btnPlayMus.IsHitTestVisible = !mus.IsMissing;
                sldrMus.IsHitTestVisible = !mus.IsMissing;

                if (btnRemoveMus.Visibility == Visibility.Visible)
                {
                    e.Handled = false; // To let the subitem(button, slider, etc) be clickable
                }
                else
                {
                    e.Handled = true; //prevent dragging event
                }
            }
        }


        /// <summary>
        /// Selecting a standard row makes it the current music source through MusicSourceSelected,
        /// which also ends any preview of the previous source.
        /// </summary>
        void MusicListBoxItemStyle_Selected(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
            //Start doing Music Source "Selecting"
            MusicSourceSelected(cp);

        }

        /// <summary>
        /// Unselecting resets the row's slider and play icon and shuts down the engine preview
        /// through MusicSourceUnselected.
        /// </summary>
        void MusicListBoxItemStyle_Unselected(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
            //Start doing Music Source "Unselecting"
            MusicSourceUnselected(cp);
        }

        /// <summary>
        /// A double-click plays only a valid source. If the row is already the selected item, play
        /// starts at once. Otherwise DelayedMusPlay waits 100 ms so the selection handling, which
        /// shuts down any preview and clears _isMusicSourcePreviewSetup, has already run when play
        /// begins.
        /// </summary>
        void MusicListBoxItemStyle_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            MusicSource mus = (MusicSource)item.DataContext;
            if (IsValidMusicSource(mus))
            {
                ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
                DataTemplate cpDataTemplate = cp.ContentTemplate;
                if (null != cpDataTemplate)
                {
                    Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", cp);
                    // SelectedItem is the first selected item, so with several rows selected this
                    // is true only for that first one.
                    if (listboxMainMusic.SelectedItem == mus)
                    {
                        //Start to play immediately if the listbox item is already selected
                        btnPlayMus_Click(btnPlayMus, e);
                    }
                    else
                    {
                        //Start to play right after the item is selected
                        DelayedMusPlay(btnPlayMus, e);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the given presenter's source the current one. It returns early, leaving the
        /// current source unchanged, when there is no template. Otherwise it resets the play icon,
        /// tears down any running preview, records the source and presenter, and maps the trim
        /// range onto the 0..1 slider. For a 200-second track trimmed from 20 to 150, that gives
        /// SelectionStart 0.1, SelectionEnd 0.75, Value 0.1 and MinSelectionRange 0.025.
        /// </summary>
        void MusicSourceSelected(ContentPresenter musicSourceCP)
        {
            MusicSource srcMusic = (MusicSource)musicSourceCP.DataContext;

            DataTemplate cpDataTemplate = musicSourceCP.ContentTemplate;
            if (null == cpDataTemplate)
            {
                return;
            }

            //Set Play Button state - from previously selected music source
            Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", musicSourceCP);
            // The play icon is reset here because selecting a row always stops any preview; play
            // has to be pressed again.
            UpdateMusicPlayBtn(btnPlayMus, false);

            //Update engine - from previously selected music source - stop music playing
            if (_isMusicSourcePreviewSetup)
            {
                // to reset all previous information on the media element
                App.mvEngine.PausePreviewSrcMus();
                // Pausing before shutting down matches the order used everywhere else in this file
                // when a preview is dropped.
                App.mvEngine.ShutDownPreviewSrcMus();
            }
            // Cleared even when no preview existed, so the next play or seek runs
            // SetupPreviewSrcMus for this newly selected source.
            _isMusicSourcePreviewSetup = false;

            //Store 1) music source that is selected, 2) its content presenter
            _curMusicSource = srcMusic;
            // These two fields are read later by UpdateMusicDurDisplay, the seek handler and the
            // popup's Closed handler.
            _curMusicSourceCP = musicSourceCP;

            //Update slider - slider values, music duration display, background color region
            double dOriginalMusDurSec = srcMusic.OriginalDuration.TotalSeconds;
            // A zero or negative original length skips all slider setup, which avoids dividing by
            // zero.
            if (0 < dOriginalMusDurSec)
            {
                BoundedMediaTimelineSlider sldrMus = (BoundedMediaTimelineSlider)cpDataTemplate.FindName("sldrMus", musicSourceCP);
                sldrMus.SelectionStart = srcMusic.StartTime / dOriginalMusDurSec;
                sldrMus.SelectionEnd = srcMusic.EndTime / dOriginalMusDurSec;
                sldrMus.Value = sldrMus.SelectionStart;
                // Keeps the trimmed range at least 5 seconds wide, expressed as a fraction: 5 /
                // 200 = 0.025 for a 200-second track.
                sldrMus.MinSelectionRange = 5.0 / dOriginalMusDurSec;
                sldrMus.SnapRange = MUSIC_SNAP_PROXIMITY;
            }
        }

        /// <summary>
        /// Returns the presenter's row to its idle look: play icon, and seek thumb at the trim
        /// start. It then shuts down any preview and clears the setup flag. _curMusicSource and
        /// _curMusicSourceCP are left pointing at this source.
        /// </summary>
        void MusicSourceUnselected(ContentPresenter musicSourceCP)
        {
            MusicSource srcMusic = (MusicSource)musicSourceCP.DataContext;

            DataTemplate cpDataTemplate = musicSourceCP.ContentTemplate;
            if (null != cpDataTemplate)
            {

                Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", musicSourceCP);
                UpdateMusicPlayBtn(btnPlayMus, false);

                //Update slider - slider values
                Slider sldrMus = (Slider)cpDataTemplate.FindName("sldrMus", musicSourceCP);
                // IsValidMusicSource guards the division; an invalid source puts the thumb at 0.0.
                sldrMus.Value = IsValidMusicSource(srcMusic) ? srcMusic.StartTime / srcMusic.OriginalDuration.TotalSeconds : 0.0;

            }

            //Update engine - stop music playing
            if (_isMusicSourcePreviewSetup)
            {
                // to reset all previous information on the media element
                App.mvEngine.PausePreviewSrcMus();
                App.mvEngine.ShutDownPreviewSrcMus();
            }

            // Cleared unconditionally so the next play or seek sets up the preview again.
            _isMusicSourcePreviewSetup = false;
        }

        /// <summary>
        /// Acts only when the slider reports IsSeeking. It converts the slider position into a
        /// preview location with SliderPosToPreviewLoc, then seeks the preview of _curMusicSource,
        /// which is the source last selected rather than necessarily the slider's own row.
        /// </summary>
        void sldrMus_SeekThumbDragCompleted(object sender, RoutedEventArgs e)
        {
            BoundedMediaTimelineSlider mediaTimelineSlider = e.Source as BoundedMediaTimelineSlider;
            if ((null != mediaTimelineSlider) && mediaTimelineSlider.IsSeeking)
            {
                double dreportSeekPos = SliderPosToPreviewLoc(mediaTimelineSlider, mediaTimelineSlider.Value);
                SeekMusicPreview(_curMusicSource, dreportSeekPos);
                // Resetting IsSeeking means a later drag completion without a new seek is ignored.
                mediaTimelineSlider.IsSeeking = false;
            }
        }

        /// <summary>
        /// Runs btnPlayMus_Click once, 100 ms later, on the dispatcher thread, using the same
        /// sender and event arguments.
        /// </summary>
        void DelayedMusPlay(object sender, RoutedEventArgs e)
        {
            DispatcherTimer timer = new DispatcherTimer();
            // The five-argument TimeSpan is days, hours, minutes, seconds and milliseconds, so the
            // interval is 100 ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += (i, j) =>
            {
                btnPlayMus_Click(sender, e);
                // Stopping inside the first tick turns the repeating DispatcherTimer into a
                // one-shot.
                timer.Stop();
            };
            timer.Start();
        }
        
        /// <summary>
        /// Toggles playback: when the engine state is PLAYING_SOURCE_MUS the click pauses, and in
        /// any other state it plays. The event is marked handled so the row does not process the
        /// same press or release.
        /// </summary>
        void btnPlayMus_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("btnPlayMus_Click");
            Button btnPlayMus = (Button)sender;
            bool bPlay = (ENGINE_STATE.PLAYING_SOURCE_MUS != App.mvEngine.EngineCurState);
            PlayMusic(btnPlayMus, bPlay);
            Utils.MVLOG("- done");
            e.Handled = true;
        }

        /// <summary>
        /// Sets up the engine preview for a valid source the first time it is needed, then seeks
        /// it. Once the flag is set, later seeks reuse that preview until selection changes and
        /// clears the flag.
        /// </summary>
        void SeekMusicPreview(MusicSource srcMusic, double dSeekPos)
        {
            if (!_isMusicSourcePreviewSetup && IsValidMusicSource(srcMusic))
            {
                App.mvEngine.SetupPreviewSrcMus(srcMusic.ID);
                _isMusicSourcePreviewSetup = true;
            }
            App.mvEngine.SeekPreviewToPosSrcMus(dSeekPos);
        }

        /// <summary>
        /// Plays or pauses the preview of the source behind the given button. StopMV runs first on
        /// every call, pause included. If no preview is set up yet, the button's DataContext
        /// decides which source is set up. An invalid source returns before the icon or engine are
        /// touched.
        /// </summary>
        void PlayMusic(Button btnPlayMus, bool bPlay)
        {
            StopMV();

            if (false == _isMusicSourcePreviewSetup)
            {
                // The button's DataContext is the MusicSource of its own row, or of the popup's
                // content in the netbook layout.
                MusicSource srcMusic = (MusicSource)btnPlayMus.DataContext;
                if (!IsValidMusicSource(srcMusic))
                {
                    return;
                }
                else
                {
                    {
                        App.mvEngine.SetupPreviewSrcMus(srcMusic.ID);
                        _isMusicSourcePreviewSetup = true;
                    }
                }
            }

            // The icon is switched before the engine call, so it already shows the new state when
            // play or pause starts.
            UpdateMusicPlayBtn(btnPlayMus, bPlay);
            if (bPlay)
            {
                App.mvEngine.PlayPreviewSrcMus();
            }
            else
            {
                App.mvEngine.PausePreviewSrcMus();
            }
        }

        /// <summary>
        /// Swaps the Path named pathPlayMus inside the button between VideoPauseGeometry while
        /// playing and VideoPlayGeometry otherwise. The tooltip is set to the matching localized
        /// Pause or Play text. A null button is ignored.
        /// </summary>
        void UpdateMusicPlayBtn(Button btnPlayMus, bool bPlay)
        {
            if (null != btnPlayMus)
            {
                System.Windows.Shapes.Path ps = (System.Windows.Shapes.Path)btnPlayMus.FindName("pathPlayMus");
                if (true == bPlay)
                {
                    ps.Data = (Geometry)(App.Current.Resources["VideoPauseGeometry"]);
                    btnPlayMus.ToolTip = Properties.Resources.MVGeneralBtnPause;
                }
                else
                {
                    ps.Data = (Geometry)(App.Current.Resources["VideoPlayGeometry"]);
                    btnPlayMus.ToolTip = Properties.Resources.MVGeneralBtnPlay;
                }
            }
        }

        /// <summary>
        /// Moves the current source's seek thumb to the engine's preview position. When the engine
        /// reports the preview has stopped, it returns the thumb to the trim start and resets the
        /// play icon. It does nothing without a valid current source or a recorded presenter.
        /// </summary>
        void UpdateMusicDurDisplay()
        {
            if (!IsValidMusicSource(_curMusicSource) || null == _curMusicSourceCP)
            {
                return;
            }

            DataTemplate cpDataTemplate = _curMusicSourceCP.ContentTemplate;
            if (null != cpDataTemplate)
            {
                //Update Slider
                MediaTimelineSlider sldrMus = (MediaTimelineSlider)cpDataTemplate.FindName("sldrMus", _curMusicSourceCP);
                // The thumb is left alone while the user drags or holds it, so the engine position
                // does not pull it away from the pointer.
                if (false == sldrMus.Thumb.IsDragging && false == sldrMus.Thumb.IsMouseCaptured)
                {
                    double dCurPos;
                    //Update Play Position value
                    App.mvEngine.GetPreviewPosSrcMuc(out dCurPos);
                    // PreviewLocToSliderPos converts in the opposite direction to
                    // SliderPosToPreviewLoc in the seek handler, turning an engine position into a
                    // slider fraction.
                    sldrMus.Value = PreviewLocToSliderPos(dCurPos);
                }
                //When the preview has stopped, set the slider to the start point and reset the "btnPlayMus" button content
                if (App.mvEngine.PreviewStopped)
                {
                    // This runs after the position update, so a stopped preview always wins and
                    // leaves the thumb at StartTime over the original length.
                    sldrMus.Value = _curMusicSource.StartTime / _curMusicSource.OriginalDuration.TotalSeconds;
                    Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", _curMusicSourceCP);
                    UpdateMusicPlayBtn(btnPlayMus, false);
                }
            }
        }

        #endregion Music Source

        /// <summary>
        /// Closes the music watermark guide before adding, so the guide is gone whenever the add
        /// flow starts.
        /// </summary>
        void btnMainMusicAdd_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Add music");
            // disable top tip and recommend macro first
            CloseMusicWatermarkGuide();
            AddMusics();
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Netbook-layout multi-selection: each selected row has its play and trim buttons
        /// collapsed.
        /// </summary>
        void listboxMainMusic_HandleMultiSelection()
        {
            foreach (MusicSource m in listboxMainMusic.SelectedItems)
            {
                //Get the DragDropListBoxItem with the selected list box item's data context
                DragDropListBoxItem item = (DragDropListBoxItem)listboxMainMusic.ItemContainerGenerator.ContainerFromItem(m);
                netMusicListBoxItem_OnMultiSelected(item);
            }
        }

        /// <summary>
        /// Netbook-layout counterpart of the row Loaded handler. Play and trim each get a
        /// press/release pair, so their action fires on release only after a press on that button.
        /// Remove acts on the left-button press.
        /// </summary>
        void netMusicListBoxItemStyle_Loaded(object sender, RoutedEventArgs e)
        {
            // To get the new music listbox item added and its child visuals
            DragDropListBoxItem item = (DragDropListBoxItem)sender;

            //Find the Child Visual (Music visual) within the select item
            //Term Child Music Visual = visuals inside Content Presenter
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
            DataTemplate cpDataTemplate = cp.ContentTemplate;
            if (null != cpDataTemplate)
            {
                Button btnPlayMusNet = (Button)cpDataTemplate.FindName("btnPlayMusicNet", cp);
                btnPlayMusNet.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btnPlayMusicNet_PreviewMouseLeftButtonDown);
                btnPlayMusNet.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(btnPlayMusicNet_PreviewMouseLeftButtonUp);

                Button btnTrimMusNet = (Button)cpDataTemplate.FindName("btnTrimMusicNet", cp);
                btnTrimMusNet.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btnTrimMusicNet_PreviewMouseLeftButtonDown);
                btnTrimMusNet.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(btnTrimMusicNet_PreviewMouseLeftButtonUp);

                Button btnRemoveMusNet = (Button)cpDataTemplate.FindName("btnRemoveMusicNet", cp);
                btnRemoveMusNet.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btnRemoveMusic_Click);

                AutoSelectMusicItem();
            }
        }

        /// <summary>
        /// Netbook-layout press handler. It reopens the popup for a selected missing source and
        /// turns off hit testing on play and trim for missing sources. Unlike the standard handler,
        /// it never marks the press handled.
        /// </summary>
        void netMusicListBoxItemStyle_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            MusicSource mus = (MusicSource)item.DataContext;
            if (mus.IsMissing && item.IsSelected)
            {
                if (null != _visualPopup && _visualPopup.IsOpen)
                {
                    CloseVisualPopup();
                }
                OpenVisualPopup(item);
            }

            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(item);
            DataTemplate cpDataTemplate = cp.ContentTemplate;
            if (null != cpDataTemplate)
            {
                Button btnPlayMusNet = (Button)cpDataTemplate.FindName("btnPlayMusicNet", cp);
                btnPlayMusNet.IsHitTestVisible = !mus.IsMissing;

                Button btnTrimMusNet = (Button)cpDataTemplate.FindName("btnTrimMusicNet", cp);
                btnTrimMusNet.IsHitTestVisible = !mus.IsMissing;
            }
        }

        void netMusicListBoxItemStyle_Selected(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            netMusicListBoxItem_OnSelected(item);
        }

        void netMusicListBoxItemStyle_Unselected(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem item = (DragDropListBoxItem)sender;
            netMusicListBoxItem_OnUnselected(item);
        }

        /// <summary>
        /// The press is recorded only while the pointer is over the button. The flag is a single
        /// field shared by the play buttons of every row.
        /// </summary>
        void btnPlayMusicNet_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button play = (Button)sender;
            if (play.IsMouseOver)
            {
                _btnPlayMusicNet_isMouseLeftButtonDown = true;
            }
        }

        void btnPlayMusicNet_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("btnPlayMusNet_PreviewMouseLeftButtonUp");
            Button btnPlayMusNet = (Button)sender;
            // Only a release that follows a recorded press opens the popup. The flag is cleared
            // first, so one press gives at most one popup.
            if (_btnPlayMusicNet_isMouseLeftButtonDown)
            {
                _btnPlayMusicNet_isMouseLeftButtonDown = false;
                // The owning row is found by walking up the visual tree from the button, so the
                // popup plays that row's source rather than the selected one.
                DragDropListBoxItem item = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(btnPlayMusNet);
                OpenMusicPopup(item, true);
            }
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Same press tracking as the play button, using a separate flag for trim.
        /// </summary>
        void btnTrimMusicNet_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button trim = (Button)sender;
            if (trim.IsMouseOver)
            {
                _btnTrimMusicNet_isMouseLeftButtonDown = true;
            }
        }

        void btnTrimMusicNet_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("btnTrimMusicNet_PreviewMouseLeftButtonUp");
            Button btnTrimMusNet = (Button)sender;
            if (_btnTrimMusicNet_isMouseLeftButtonDown)
            {
                _btnTrimMusicNet_isMouseLeftButtonDown = false;
                DragDropListBoxItem item = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(btnTrimMusNet);
                // Trim opens the same popup player with false, so the player appears without
                // starting playback.
                OpenMusicPopup(item, false);
            }
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Shows the netbook player popup for a row and makes the popup's controls the current
        /// source through MusicSourceSelected. It wires the popup's play button and slider, and
        /// optionally starts playback. If the popup is already open, nothing happens.
        /// </summary>
        private void OpenMusicPopup(DragDropListBoxItem musicListBoxItem, bool bPlay)
        {
            if (false == popupMusicPlayerNet.IsOpen)
            {
                // Putting the row's data into conctrlMusicPlayer makes the popup render the same
                // source through its own template.
                conctrlMusicPlayer.Content = musicListBoxItem.DataContext;

                // On close, MusicSourceUnselected runs against _curMusicSourceCP, which stops the
                // preview started from the popup.
                popupMusicPlayerNet.Closed += (object e, EventArgs i) =>
                {
                    MusicSourceUnselected(_curMusicSourceCP);
                };
                popupMusicPlayerNet.PlacementTarget = musicListBoxItem;
                // The popup is opened before its ContentPresenter is searched for, so its content
                // is in the visual tree when the search runs.
                popupMusicPlayerNet.IsOpen = true;

                ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(conctrlMusicPlayer);
                MusicSourceSelected(cp);

                DataTemplate cpDataTemplate = cp.ContentTemplate;

                // This lookup has no null check on the template, unlike the row handlers, so the
                // popup content is expected to have one.
                Button btnPlayMus = (Button)cpDataTemplate.FindName("btnPlayMus", cp);
                // Each -= before += removes any earlier subscription of the same method, because
                // delegates to the same target and method compare equal. Repeated openings
                // therefore leave one handler, not a stack of them.
                btnPlayMus.Click -= new RoutedEventHandler(btnPlayMus_Click);
                btnPlayMus.Click += new RoutedEventHandler(btnPlayMus_Click);
                BoundedMediaTimelineSlider sldrMus = (BoundedMediaTimelineSlider)cpDataTemplate.FindName("sldrMus", cp);
                sldrMus.StartThumbDragStarted -= new RoutedEventHandler(sldrMus_StartThumbDragStarted);
                sldrMus.StartThumbDragStarted += new RoutedEventHandler(sldrMus_StartThumbDragStarted);
                sldrMus.StartThumbDragDelta -= new RoutedEventHandler(sldrMus_StartThumbDragDeltaEvent);
                sldrMus.StartThumbDragDelta += new RoutedEventHandler(sldrMus_StartThumbDragDeltaEvent);
                sldrMus.StartThumbDragCompleted -= new RoutedEventHandler(sldrMus_StartThumbDragCompleted);
                sldrMus.StartThumbDragCompleted += new RoutedEventHandler(sldrMus_StartThumbDragCompleted);
                sldrMus.EndThumbDragStarted -= new RoutedEventHandler(sldrMus_EndThumbDragStarted);
                sldrMus.EndThumbDragStarted += new RoutedEventHandler(sldrMus_EndThumbDragStarted);
                sldrMus.EndThumbDragDelta -= new RoutedEventHandler(sldrMus_EndThumbDragDeltaEvent);
                sldrMus.EndThumbDragDelta += new RoutedEventHandler(sldrMus_EndThumbDragDeltaEvent);
                sldrMus.EndThumbDragCompleted -= new RoutedEventHandler(sldrMus_EndThumbDragCompleted);
                sldrMus.EndThumbDragCompleted += new RoutedEventHandler(sldrMus_EndThumbDragCompleted);
                sldrMus.StartThumbAutoToolTipContentDelegate -= new BoundedMediaTimelineSlider.AutoToolTipContentDelegate(sldrMus_StartThumbTooltipString);
                sldrMus.StartThumbAutoToolTipContentDelegate += new BoundedMediaTimelineSlider.AutoToolTipContentDelegate(sldrMus_StartThumbTooltipString);
                sldrMus.EndThumbAutoToolTipContentDelegate -= new BoundedMediaTimelineSlider.AutoToolTipContentDelegate(sldrMus_EndThumbTooltipString);
                sldrMus.EndThumbAutoToolTipContentDelegate += new BoundedMediaTimelineSlider.AutoToolTipContentDelegate(sldrMus_EndThumbTooltipString);
                sldrMus.SeekThumbDragCompleted -= new RoutedEventHandler(sldrMus_SeekThumbDragCompleted);
                sldrMus.SeekThumbDragCompleted += new RoutedEventHandler(sldrMus_SeekThumbDragCompleted);


                // true starts playback at once, because PlayMusic with true sets the pause icon
                // and calls PlayPreviewSrcMus.
                if (bPlay)
                {
                    PlayMusic(btnPlayMus, true);
                }
            }
        }

        /// <summary>
        /// Enables or disables a netbook row's stackMusicControls panel and trim button. Every
        /// lookup is null-checked, so rows without these parts are skipped silently.
        /// </summary>
        private void EnableNetMusicItemActionLinks(bool bEnable, DragDropListBoxItem musicListBoxItem)
        {
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(musicListBoxItem);
            if (cp != null)
            {
                DataTemplate cpDataTemplate = cp.ContentTemplate;
                if (null != cpDataTemplate)
                {
                    StackPanel spMusLinks = (StackPanel)cpDataTemplate.FindName("stackMusicControls", cp);
                    if (null != spMusLinks)
                    {
                        spMusLinks.IsEnabled = bEnable;
                    }
                    Button trim = (Button)cpDataTemplate.FindName("btnTrimMusicNet", cp);
                    if (null != trim)
                    {
                        trim.IsEnabled = bEnable;
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides a netbook row's action links. The panel is Collapsed and takes no space,
        /// while the trim button is Hidden and keeps its space, so the row's layout around it does
        /// not shift.
        /// </summary>
        private void ShowNetMusicItemActionLinks (bool bShow, DragDropListBoxItem musicListBoxItem)
        {
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(musicListBoxItem);
            if (cp != null)
            {
                DataTemplate cpDataTemplate = cp.ContentTemplate;
                if (null != cpDataTemplate)
                {
                    StackPanel sp = (StackPanel)cpDataTemplate.FindName("stackMusicControls", cp);
                    if (null != sp)
                    {
                        sp.Visibility = (bShow ? Visibility.Visible : Visibility.Collapsed);
                    }
                    Button trim = (Button)cpDataTemplate.FindName("btnTrimMusicNet", cp);
                    if (null != trim)
                    {
                        trim.Visibility = (bShow ? Visibility.Visible : Visibility.Hidden);
                    }
                }
            }
        }

        /// <summary>
        /// A selected netbook row shows its action links.
        /// </summary>
        void netMusicListBoxItem_OnSelected(DragDropListBoxItem musicListBoxItem)
        {
            ShowNetMusicItemActionLinks(true, musicListBoxItem);
        }

        /// <summary>
        /// An unselected netbook row hides its action links again.
        /// </summary>
        void netMusicListBoxItem_OnUnselected(DragDropListBoxItem musicListBoxItem)
        {
            ShowNetMusicItemActionLinks(false, musicListBoxItem);
        }

        /// <summary>
        /// Collapses the play and trim buttons of one row during multi-selection. They are shown
        /// again through ShowNetMusicItemActionLinks when a single row is selected.
        /// </summary>
        void netMusicListBoxItem_OnMultiSelected(DragDropListBoxItem musicListBoxItem)
        {
            ContentPresenter cp = VisualTreeWalker.FindVisualChild<ContentPresenter>(musicListBoxItem);
            DataTemplate cpDataTemplate = cp.ContentTemplate;
            if (null != cpDataTemplate)
            {
                Button btnPlayMusNet = (Button)cpDataTemplate.FindName("btnPlayMusicNet", cp);
                btnPlayMusNet.Visibility = Visibility.Collapsed;

                Button btnTrimMusNet = (Button)cpDataTemplate.FindName("btnTrimMusicNet", cp);
                btnTrimMusNet.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The button removes its own row: the press comes before the row is selected.
        /// Shared by both layouts. After removal the popup player is closed and the list's drag
        /// state is cleared. The press is marked handled so the list does not treat it as the start
        /// of a drag.
        /// </summary>
        void btnRemoveMusic_Click(object sender, RoutedEventArgs e)
        {
            // The pressed button's DataContext is its row's MusicSource, so the removed source is
            // the one that owns the button, whatever is selected.
            RemoveMusic((MusicSource)((FrameworkElement)sender).DataContext);
            popupMusicPlayerNet.IsOpen = false;
            listboxMainMusic.IsDragStarted = false;
            e.Handled = true;
        }

    }
}
