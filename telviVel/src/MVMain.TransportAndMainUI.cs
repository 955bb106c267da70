/*
 * Drives the preview area and transport controls of the main window. It keeps an owned overlay
 * window aligned with the preview frame, fits the preview to the current aspect ratio, swaps the
 * play/pause and mute/unmute buttons, and moves the preview surface into and out of a borderless
 * full-screen layout. BeginFullScreen saves the window's style, state, bounds and background into
 * fields that ExitFullScreen reads back, so the two calls must alternate. Make and analysis phases
 * disable controls through EnableMainUIForMake and show App.mvEngine progress, and
 * RestorePreviewAndEnableMainUI reverses that. Aspect-ratio changes animate AspectRatio and then
 * remake the preview from the playback state it had before.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Shell;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using Toolbox;
using mvCommon;


namespace telviVel
{
    // Interaction logic for MVMain.xaml
    public partial class MVMain : PowerAwareWindow
    {
        # region windows control event
        /// <summary>
        /// Aligns _makeOverlay with bodrMVPreview in screen coordinates. It does nothing while the
        /// overlay is kept hidden, has not been created, or the preview frame is not visible. With
        /// bCheckOverlayVisible it also skips an overlay that is hidden. With bSkipCacheCheck all
        /// four bounds are written and cachedPosition is reset to them. Otherwise only the
        /// position, width or height that differs from cachedPosition is written, which avoids
        /// repeated window moves when nothing changed.
        /// </summary>
        private void RelocateMakeTalmedorOverlay(bool bSkipCacheCheck, bool bCheckOverlayVisible)
        {
            if (_bKeepMakeOverlayHidden)
                return;

            if (_makeOverlay != null)
            {
                if (bCheckOverlayVisible && _makeOverlay.Visibility == Visibility.Hidden)
                    return;

                if (bodrMVPreview != null && bodrMVPreview.Visibility == Visibility.Visible)
                {
                    // Any other visible owned window stops the relocation, so the overlay keeps
                    // its place while that window is open. Only the overlay itself and the block
                    // progress bar are ignored by name.
                    for (int i = 0; i < OwnedWindows.Count; ++i)
                    {
                        if (OwnedWindows[i].Name != "winMakeOverlay" && OwnedWindows[i].Name != "winBlockProgressBar" && OwnedWindows[i].IsVisible)
                            return;
                    }

                    // re-calculate scaling factor
                    if (_dpiScaleX <= 0 || _dpiScaleY <= 0)
                        GetDPIScalingFactor(out _dpiScaleX, out _dpiScaleY);

                    // PointToScreen gives device pixels, while Window.Left and Top are in
                    // device-independent units, so the point is divided by the scale. Example: at
                    // 120 DPI the scale is 1.25, so a screen point of 250,125 becomes 200,100.
                    Point ptPos = bodrMVPreview.PointToScreen(new Point(0,0));
                    ptPos.X /= _dpiScaleX;
                    ptPos.Y /= _dpiScaleY;

                    if (bSkipCacheCheck)
                    {
                        _makeOverlay.Width = bodrMVPreview.ActualWidth;
                        _makeOverlay.Height = bodrMVPreview.ActualHeight;
                        _makeOverlay.Left = ptPos.X;
                        _makeOverlay.Top = ptPos.Y;
                        cachedPosition.X = ptPos.X;
                        cachedPosition.Y = ptPos.Y;
                        cachedPosition.Width = bodrMVPreview.ActualWidth;
                        cachedPosition.Height = bodrMVPreview.ActualHeight;
                        return;
                    }

                    // The whole top-left point is compared, so a change in either X or Y rewrites
                    // both Left and Top.
                    if (cachedPosition.TopLeft != ptPos)
                    {
                        cachedPosition.X = ptPos.X;
                        cachedPosition.Y = ptPos.Y;
                        _makeOverlay.Left = ptPos.X;
                        _makeOverlay.Top = ptPos.Y;
                    }

                    if (cachedPosition.Width != bodrMVPreview.ActualWidth)
                    {
                        cachedPosition.Width = bodrMVPreview.ActualWidth;
                        _makeOverlay.Width = bodrMVPreview.ActualWidth;
                    }

                    if (cachedPosition.Height != bodrMVPreview.ActualHeight)
                    {
                        cachedPosition.Height = bodrMVPreview.ActualHeight;
                        _makeOverlay.Height = bodrMVPreview.ActualHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Called from RelocateMakeTalmedorOverlay with the _dpiScaleX and _dpiScaleY fields as out
        /// targets. The scale is therefore computed once and reused until a cached value is not
        /// positive.
        /// </summary>
        private void GetDPIScalingFactor(out double scaleX, out double scaleY)
        {
            Point dpi = Utils.GetDPI(this);
            // 96 DPI is scale 1.0. Example: 120 DPI gives 1.25. A non-positive result falls back
            // to 1 so the division in RelocateMakeTalmedorOverlay stays valid.
            scaleX = dpi.X / 96;
            scaleY = dpi.Y / 96;

            if (_dpiScaleX <= 0 || _dpiScaleY <= 0)
            {
                scaleX = 1;
                scaleY = 1;
            }
        }
        /// <summary>
        /// Moving the window shifts the preview's screen position, so the overlay is realigned.
        /// </summary>
        private void MVMain_LocationChanged(object sender, EventArgs e)
        {
            RelocateMakeTalmedorOverlay(true);
        }

        /// <summary>
        /// A size change of the preview host can change the frame's bounds, so the overlay is
        /// realigned.
        /// </summary>
        private void ctrlhostMVPreview_SizeChanged(object sender, EventArgs e)
        {
            RelocateMakeTalmedorOverlay(true);
        }

        /// <summary>
        /// The frame's new size can change which dimension limits the preview, so it is refitted.
        /// </summary>
        private void bodrMVPreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FitPreviewToAspectRatio();
        }

        /// <summary>
        /// Fits the preview (gridMVPreview, which holds ctrlhostMVPreview) into its frame at
        /// AspectRatio, centred; SetupMVWindow hands its size to the engine.
        /// </summary>
        private void FitPreviewToAspectRatio()
        {
            // The width is the smaller of the frame width and the width the frame height allows at
            // AspectRatio, and the height then follows from that width. Example: a 800x400 frame
            // at 16:9 gives min(800, 711.1) = 711.1 wide and 400 high. A 800x600 frame gives 800
            // wide and 450 high.
            gridMVPreview.Width = Math.Min(bodrMVPreview.ActualWidth, bodrMVPreview.ActualHeight * AspectRatio);
            gridMVPreview.Height = gridMVPreview.Width / AspectRatio;
        }

        /// <summary>
        /// Creates the overlay lazily and only once the main window is visible; before that, a call
        /// does nothing. Owner keeps the overlay above the main window and lists it in
        /// OwnedWindows, which RelocateMakeTalmedorOverlay filters by name. The overlay is hidden
        /// when bShow is false or _bKeepMakeOverlayHidden is set, and nothing happens at all unless
        /// _bAllowMakeOverlay is set.
        /// </summary>
        private void ShowMakeTalmedorOverlay(bool bShow)
        {
            if (!_bAllowMakeOverlay)
                return;

            if (_makeOverlay == null)
            {
                if (Visibility != Visibility.Visible)
                    return;
                _makeOverlay = new MVMainMake();
                _makeOverlay.Owner = this;
            }

            if (bShow && !_bKeepMakeOverlayHidden)
            {
                // Realigning before Show makes the overlay appear at the current preview bounds.
                // Passing false writes only the bounds that differ from the cache.
                RelocateMakeTalmedorOverlay(false);
                _makeOverlay.Show();
            }
            else
            {
                _makeOverlay.Hide();
            }
        }
        #endregion
        #region private functions
        /// <summary>
        /// With bReadyToPlay true, Play is shown and Pause collapsed; false does the reverse. In
        /// full screen the full-screen transport's buttons are changed only when bApplyFullScr is
        /// set. Outside full screen in the basic theme, the overlay's visibility follows
        /// bReadyToPlay, so the overlay shows whenever the Play button does.
        /// </summary>
        private void UpdateTransportPlayBtn(bool bReadyToPlay, bool bApplyFullScr)
        {
            Visibility vbShow;
            Visibility vbHide;
            if (bReadyToPlay)
            {
                vbShow = Visibility.Visible;
                vbHide = Visibility.Collapsed;
            }
            else
            {
                vbShow = Visibility.Collapsed;
                vbHide = Visibility.Visible;
            }

            btnMainTransportPlay.Visibility = vbShow;
            btnMainTransportPause.Visibility = vbHide;

            if (_isFullScreen)
            {
                if (bApplyFullScr && _mFullScrTransport != null)
                {
                    _mFullScrTransport.btnFullScrTransportPlay.Visibility = vbShow;
                    _mFullScrTransport.btnFullScrTransportPause.Visibility = vbHide;
                }
            }
            else
            {
                if (App.mvEngine.IsBasicTheme)
                {
                    ShowMakeTalmedorOverlay(bReadyToPlay);
                }
            }
        }

        /// <summary>
        /// currentPos is treated as a fraction of MuveeDuration seconds. Example: 0.25 of a
        /// 120-second duration shows 30 seconds against 120, each formatted by
        /// Utils.FormatDuration. When the duration is not positive, the label shows the resource
        /// text instead.
        /// </summary>
        private void UpdateDurationDisplay(double currentPos)
        {
            if (App.mvEngine.MuveeDuration > 0)
            {
                double duration = App.mvEngine.MuveeDuration;
                TimeSpan tsCurrentPos = TimeSpan.FromSeconds(currentPos * duration);
                TimeSpan tsDuration = TimeSpan.FromSeconds(duration);
                lblMainPreviewDuration.Content = string.Format("{0} / {1}", Utils.FormatDuration(tsCurrentPos), Utils.FormatDuration(tsDuration));
            }
            else
            {
                lblMainPreviewDuration.Content = Properties.Resources.MVGeneralLblDuration;
            }

            if (_isFullScreen && null != _mFullScrTransport)
            {
                // The full-screen slider is moved only while the user is neither dragging its
                // thumb nor seeking, so playback updates do not fight a drag.
                if (_mFullScrTransport.sldrTransport.Thumb.IsMouseCaptured == false && _mFullScrTransport.sldrTransport.IsSeeking == false)
                {
                    _mFullScrTransport.UpdateSliderTransport(currentPos);
                }
            }
        }

        /// <summary>
        /// Enters full screen. It refuses with a message when there are no visuals. Next comes the
        /// trial check with its optional upgrade form. It then saves the window's look and bounds,
        /// hides the UI frames, and re-parents the preview surface into gridMain over all rows and
        /// columns. Finally it sizes the window and surface from App.mvEngine and shows the
        /// full-screen transport window.
        /// </summary>
        private void BeginFullScreen()
        {
            if (_visualSourceList.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MVMainMsgVisualNeeded, Properties.Resources.MVMainMsgVisualNeededTitle);
                return;
            }

            #region if not upgraded and reached the time limit, lead users to upgrade
            int nRemaining = 0;
            // Only nRemaining is read; a value of 1 leads to the upgrade form.
            App.mvEngine.IsLimited(NumberOfDaysTrial, out nRemaining);

            if (1 == nRemaining)
            {
                UpgradeWinForm upgradeForm = new UpgradeWinForm(TYPE_OF_HTML.FULL_SCREEN_PREVIEW);
                upgradeForm.SetOwnerForEnterKeyDialog(this);
                Utils.ShowWinForm(upgradeForm, this);
            }

            // run-time check
            App.mvEngine.IsLimited(NumberOfDaysTrial, out nRemaining);
            // This value comes from a second query after Utils.ShowWinForm returns. Entry stops
            // here only if nRemaining is still 1.
            if (1 == nRemaining)
                return;
            #endregion

            // With _isHideDuringFullScreenEnabled, the window stays hidden while its style and
            // size change and is shown again once Width and Height are set.
            if (_isHideDuringFullScreenEnabled)
                Hide();

            // remove main window with all UI and paint it black later for faster preview
            DisplayMainUIFrames(false);

            // This brush and the m_wsPrevious fields below are the only record ExitFullScreen uses
            // to restore the window. A second BeginFullScreen before ExitFullScreen would
            // overwrite them with full-screen values.
            m_brPreviousWinBrush = Background;
            Background = Brushes.Black;

            // Hide the Preview until it's resized
            ctrlhostMVPreview.IsResizeAllowed = false;
            ctrlhostMVPreview.Visibility = Visibility.Hidden;

            // Make the Main Window Borderless
            m_wsPreviousWinStyle = WindowStyle;
            WindowStyle = WindowStyle.None;

            // Make the MainWindow Normal - if it where Minimized or Maximized then full screen would not work properly
            m_wsPreviousWinState = WindowState;
            WindowState = WindowState.Normal;

            // store the previous location and width/height of Window.
            m_wsPreviousWinLeft = Left;
            m_wsPreviousWinTop = Top;
            m_wsPreviousWinWidth = ActualWidth;
            // The rendered size is stored and later assigned to Width and Height on exit.
            m_wsPreviousWinHeight = ActualHeight;

            // Reset the location to 0,0
            Left = 0;
            Top = 0;

            // Ensure no resizing while main window is borderless
            ResizeMode = ResizeMode.NoResize;

            // Move the preview surface from its frame to the main grid
            gridActualPreviewWin.Children.Remove(ctrlhostMVPreview);
            // Remove must come before Add, because a WPF element can have only one parent panel
            // and adding it while it is still in gridActualPreviewWin throws.
            gridMain.Children.Add(ctrlhostMVPreview);

            // Stretch the surface over the whole screen
            Grid.SetRowSpan(ctrlhostMVPreview, gridMain.RowDefinitions.Count);
            Grid.SetColumnSpan(ctrlhostMVPreview, gridMain.ColumnDefinitions.Count);

            // Get the size of the screen and of the full screen preview
            int lYOffset, lXOffset, lPreviewWidth, lScreenWidth, lScreenHeight, lPreviewHeight;
            // The engine gets 1 for 16:9 and 0 otherwise. The test is an exact comparison, so any
            // mid-animation AspectRatio value maps to 0.
            uint aspectRatioForFullScreenPreview = (AspectRatio == 16.0 / 9.0)
                                                         ? 1u
                                                         : 0u;

            App.mvEngine.GetRectsForFullScreenPreview(aspectRatioForFullScreenPreview,
                                                      out lScreenWidth, out lScreenHeight,
                                                      out lXOffset, out lYOffset,
                                                      out lPreviewWidth, out lPreviewHeight);

            // The engine's screen size becomes the window size, and its preview size is applied to
            // the host below.
            Width = lScreenWidth;
            Height = lScreenHeight;

            // Show the window after the size change
            if (_isHideDuringFullScreenEnabled)
            {
                Show();
                UpdateLayout();
            }

            // Renable the Preview, and lock it back to Full screen dimensions
            ctrlhostMVPreview.IsResizeAllowed = true;
            ctrlhostMVPreview.Width = lPreviewWidth;
            ctrlhostMVPreview.Height = lPreviewHeight;
            ctrlhostMVPreview.Visibility = Visibility.Visible;
            ctrlhostMVPreview.UpdateLayout();
            // _isFullScreen is set before the transport window exists. UpdateTransportPlayBtn and
            // UpdateMuteAudioBtn therefore check _mFullScrTransport for null as well as this flag.
            _isFullScreen = true;

            App.mvEngine.SwitchMESFullScreen(1);

            //show the preview tranport bar
            if (_mFullScrTransport == null)
            {
                // An existing instance is reused, but ExitFullScreen clears this field, so each
                // normal entry builds a new one. Owner is assigned on every entry.
                _mFullScrTransport = new MVFullScrTransport();
            }
            _mFullScrTransport.Owner = this;
            _mFullScrTransport.Show();

            Utils.MVLOG("entered fullscreen");

            Focus();
        }

        /// <summary>
        /// Leaves full screen in roughly the reverse order of BeginFullScreen. It uses
        /// _mFullScrTransport without a null check, so a prior BeginFullScreen is required. With
        /// _isHideDuringFullScreenEnabled, the flag and engine mode are switched off before hiding.
        /// Otherwise they are switched off only after SetupMVWindow, once the surface is back in
        /// its frame.
        /// </summary>
        internal void ExitFullScreen()
        {
            // The cursor is forced back to Arrow, whatever it was set to during full screen.
            Cursor = System.Windows.Input.Cursors.Arrow;

            _mFullScrTransport.Hide();

            if (_isHideDuringFullScreenEnabled)
            {
                _isFullScreen = false;
                App.mvEngine.SwitchMESFullScreen(0);
                Hide();
            }

            // Disable resizing and make invisible as we move it around
            ctrlhostMVPreview.IsResizeAllowed = false;
            ctrlhostMVPreview.Visibility = Visibility.Hidden;

            // Restore the previous settings on the main window so it's back to
            // the same dimensions and size
            WindowStyle = m_wsPreviousWinStyle;
            WindowState = m_wsPreviousWinState;
            Background = m_brPreviousWinBrush;
            // ResizeMode was not saved at entry, so it is set to CanResize regardless of its
            // earlier value.
            ResizeMode = ResizeMode.CanResize;
            Left = m_wsPreviousWinLeft;
            Top = m_wsPreviousWinTop;
            Width = m_wsPreviousWinWidth;
            Height = m_wsPreviousWinHeight;

            // Show the window after the size change
            if (_isHideDuringFullScreenEnabled)
            {
                Show();
                UpdateLayout();
            }

            // Put the rendering surface back to it's original position
            ctrlhostMVPreview.IsResizeAllowed = true;

            // Remove surface and put it back
            gridMain.Children.Remove(ctrlhostMVPreview);
            // The surface returns to its frame, and ClearValue drops the spans and fixed size set
            // at entry so the frame's layout sizes it again.
            gridActualPreviewWin.Children.Add(ctrlhostMVPreview);
            ctrlhostMVPreview.ClearValue(Grid.RowSpanProperty);
            ctrlhostMVPreview.ClearValue(Grid.ColumnSpanProperty);
            ctrlhostMVPreview.ClearValue(WidthProperty);
            ctrlhostMVPreview.ClearValue(HeightProperty);

            // Re-display the main UI frames
            DisplayMainUIFrames(true);
            ctrlhostMVPreview.Visibility = Visibility.Visible;
            ctrlhostMVPreview.UpdateLayout();

            // Runs after the surface's UpdateLayout, so it sees the restored in-frame size rather
            // than the full-screen one.
            SetupMVWindow();
            if (!_isHideDuringFullScreenEnabled)
            {
                _isFullScreen = false;
                App.mvEngine.SwitchMESFullScreen(0);
            }

            // The Play button shows unless the preview is PLAYING. false skips the full-screen
            // transport, which is hidden and released here.
            UpdateTransportPlayBtn(m_MVPreviewState != MV_PREVIEW_STATE.PLAYING, false);
            _mFullScrTransport = null;

            Utils.MVLOG("exited fullscreen");

        }

        /// <summary>
        /// Hiding stores each gridMain child's Visibility by index in _mainUIFramesVisibility, then
        /// turns Visible children Hidden and leaves Collapsed ones alone. The snapshot is retaken
        /// only when the array length differs from the child count; with an unchanged count the
        /// earlier snapshot is reused. Showing writes the stored values back by index when the
        /// lengths match, otherwise it makes every child Visible. Example: five children, three
        /// Visible and two Collapsed, become three Hidden and then return to their exact states.
        /// The preview host joins gridMain only after the hide and leaves before the show, so the
        /// counts match.
        /// </summary>
        private void DisplayMainUIFrames(bool isShow)
        {
            int nLengthOfVisibility = 0;
            if (null != _mainUIFramesVisibility)
                nLengthOfVisibility = _mainUIFramesVisibility.GetLength(0);

            int nLengthOfChildren = gridMain.Children.Count;
            int i;

            if (isShow == false)
            {
                if (nLengthOfChildren > 0)
                {
                    if (nLengthOfVisibility != nLengthOfChildren)
                    {
                        _mainUIFramesVisibility = new Visibility[nLengthOfChildren];

                        i = 0;

                        for (i = 0; i < nLengthOfChildren; i++)
                        {
                            UIElement ui = gridMain.Children[i];
                            _mainUIFramesVisibility[i] = ui.Visibility;
                        }
                    }
                }

                foreach (UIElement ui in gridMain.Children)
                {
                    if (ui.Visibility == Visibility.Visible)
                        ui.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (null != _mainUIFramesVisibility)
                {
                    if (nLengthOfVisibility == nLengthOfChildren)
                    {
                        i = 0;
                        for (i = 0; i < nLengthOfChildren; i++)
                        {
                            UIElement ui = gridMain.Children[i];
                            ui.Visibility = _mainUIFramesVisibility[i];
                        }
                        return;
                    }
                }

                foreach (UIElement ui in gridMain.Children)
                {
                    ui.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Sets one enabled state on every transport, sharing, personalisation, menu and slider
        /// control. Theme checks decide which controls exist to be touched: basic-only controls and
        /// netbook-or-basic panels are switched only in those themes, and the default personalise
        /// button only in other themes. Controls that may not be built yet (the style buttons and
        /// the overlay) are touched only when non-null and loaded.
        /// </summary>
        private void EnableMainUI(bool isEnabled)
        {
            btnMainVisualExpand.IsEnabled = isEnabled;

            btnMainTransportPlay.IsEnabled = isEnabled;
            btnMainTransportPause.IsEnabled = isEnabled;
            btnMainTransportStop.IsEnabled = isEnabled;

            btnAspectRatio.IsEnabled = isEnabled;

            if (App.mvEngine.IsBasicTheme)
            {
                btnAspectRatio16x9.IsEnabled = isEnabled;

                if (conctrlDetailedStyle != null)
                    conctrlDetailedStyle.IsEnabled = isEnabled;

                lblMainPicAndVidNum.IsEnabled = isEnabled;
                lblMusicDuration.IsEnabled = isEnabled;
            }

            btnFullScreen.IsEnabled = isEnabled;
            btnMainTransportMuteAudio.IsEnabled = isEnabled;
            btnMainTransportUnmuteAudio.IsEnabled = isEnabled;

            // enable the panels in net-book theme
            if (App.mvEngine.IsNetbookTheme ||
                App.mvEngine.IsBasicTheme)
            {
                btnMainVisualExpandBasic.IsEnabled = isEnabled;
                btnMainPersonalizeDurationNet.IsEnabled = isEnabled;
                btnMainPersonalizeTitleCreditNet.IsEnabled = isEnabled;
                btnMainPersonalizeLogoNet.IsEnabled = isEnabled;
                btnMainPersonalizeAudioNet.IsEnabled = isEnabled;

                btnShwupNet.IsEnabled = isEnabled;
                btnFacebookNet.IsEnabled = isEnabled;
                btnYouTubeNet.IsEnabled = isEnabled;
                btnMainShareNet.IsEnabled = isEnabled;

                btnLearnReveal.IsEnabled = isEnabled;

                if(App.mvEngine.IsBasicTheme)
                {
                    stackPersonalizeBasic.IsEnabled = isEnabled;
                    btnComputer.IsEnabled = isEnabled;
                    btnipod.IsEnabled = isEnabled;
                }

                // Only selected music items have their action links toggled, through the container
                // each one's ListBox item generated.
                foreach (MusicSource mSource in listboxMainMusic.SelectedItems)
                {
                    DragDropListBoxItem musicItem = (DragDropListBoxItem)listboxMainMusic.ItemContainerGenerator.ContainerFromItem(mSource);
                    EnableNetMusicItemActionLinks(isEnabled, musicItem);
                }
            }
            else
            {
                btnMainPersonalizeDefault.IsEnabled = isEnabled;
            }

            btnMainMusicAdd.IsEnabled = isEnabled;
            btnMainShare.IsEnabled = isEnabled;

            // sorting order of photos and videos
            cmbArrange.IsEnabled = isEnabled;

            cmbMainMusicAdd.IsEnabled = isEnabled;
            cmbMainStyleGroup.IsEnabled = isEnabled;
            cmbMainVisualAdd.IsEnabled = isEnabled;

            // menu items
            menuitemFile.IsEnabled = isEnabled;
            menuitemHelp.IsEnabled = isEnabled;

            // slider of preview duration and volume
            sldrMainTransportSlider.IsEnabled = isEnabled;
            sldrVolumeControl.IsEnabled = isEnabled;

            // more styles btn (hyper link btn)
            if ((null != btnMainGetMoreStyles) && btnMainGetMoreStyles.IsLoaded)
            {
                btnMainGetMoreStyles.IsEnabled = isEnabled;
            }

            // super styles configuration button
            if ((null != btnSuperStyleSettings) && btnSuperStyleSettings.IsLoaded)
            {
                btnSuperStyleSettings.IsEnabled = isEnabled;
            }

            // super styles usage tip button
            if ((null != btnSuperStyleUsageTip) && btnSuperStyleUsageTip.IsLoaded)
            {
                btnSuperStyleUsageTip.IsEnabled = isEnabled;
            }

            // disable the make talmedor overlay
            if ((null != _makeOverlay) && _makeOverlay.IsLoaded)
            {
                _makeOverlay.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// false enters the make state: controls are disabled, the temporary cover is shown, and
        /// the cancel button and progress bar appear. In the netbook and basic themes dockProgress
        /// also appears and the slider is hidden. true hides the cancel, progress and analysis
        /// elements and shows the duration label again. It restores the slider and transport bar
        /// only outside the basic theme; dockProgress is collapsed by
        /// RestorePreviewAndEnableMainUI, not here.
        /// </summary>
        private void EnableMainUIForMake(bool isEnabled)
        {
            EnableMainUI(isEnabled);
            ShowTempCoverAtMake(!isEnabled);

            if (isEnabled)
            {
                btnCancelAnalyse.Visibility = Visibility.Hidden;
                prgbarMVProgress.Visibility = Visibility.Hidden;
                lblMainPreviewDuration.Visibility = Visibility.Visible;

                bdrAnalysisProgressBackground.Visibility = Visibility.Collapsed;
                analysisPrg.Visibility = Visibility.Hidden;

                // restore the preview slider and transport bar
                if (!App.mvEngine.IsBasicTheme)
                {
                    bdrMainTransportSlider.Visibility = Visibility.Visible;
                    bdrMainTransport.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (App.mvEngine.IsNetbookTheme ||
                    App.mvEngine.IsBasicTheme)
                {
                    dockProgress.Visibility = Visibility.Visible;
                    bdrMainTransportSlider.Visibility = Visibility.Hidden;
                }

                btnCancelAnalyse.Visibility = Visibility.Visible;
                prgbarMVProgress.Visibility = Visibility.Visible;
            }
            
        }

        /// <summary>
        /// Treats the end as an unsuccessful make, so no post-make tips are shown and the add-on
        /// launch flags are cleared.
        /// </summary>
        private void RestorePreviewAndEnableMainUI()
        {
            RestorePreviewAndEnableMainUI(false);
        }

        /// <summary>
        /// Ends a make or cancel. In the netbook and basic themes, dockProgress is collapsed only
        /// if it is still showing; in that case post-make tips are shown on success, or the tips
        /// button is hidden. _bMakeForLoadAddon survives only a successful make, and
        /// _bMakeForARChange is always cleared before the controls are enabled again.
        /// </summary>
        private void RestorePreviewAndEnableMainUI(bool bMakeSuccess)
        {
            if (App.mvEngine.IsNetbookTheme ||
                App.mvEngine.IsBasicTheme)
            {
                if (dockProgress.Visibility != Visibility.Collapsed)
                {
                    dockProgress.Visibility = Visibility.Collapsed;
                    bdrMainTransportSlider.Visibility = Visibility.Visible;

                    // show stage tips after make
                    if (bMakeSuccess)
                    {
                        ShowPostMakeTips();
                    }
                    else
                    {
                        btnMVTipsNet.Visibility = Visibility.Hidden;
                    }
                }
            }

            if (_bMakeForLoadAddon)
            {
                if (!bMakeSuccess)
                    _bMakeForLoadAddon = false;

                // needs to be set even after make ever fails to cleanup for subsequent successful makes.
                App.mvEngine.LaunchAddonAfterMake = bMakeSuccess;
            }

            if (_bMakeForARChange)
            {
                _bMakeForARChange = false;
            }

            EnableMainUIForMake(true);
        }

        /// <summary>
        /// Collapses the duration label. Unless the slider is already hidden and the analysis panel
        /// visible, it also fades the transport bar to transparent over 200 ms and hides the slider
        /// at once. FillBehavior.Stop returns Opacity to its base value when the fade ends, which
        /// is why the completion handler hides the bar.
        /// </summary>
        private void DisplayAnalysisPanel()
        {
            lblMainPreviewDuration.Visibility = Visibility.Collapsed;
            if (bdrMainTransportSlider.Visibility !=
                Visibility.Hidden || analysisPrg.Visibility != Visibility.Visible)
            {
                DoubleAnimation adMainTransportFadeOut = new DoubleAnimation();
                adMainTransportFadeOut.To = 0.0;
                adMainTransportFadeOut.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                adMainTransportFadeOut.FillBehavior = FillBehavior.Stop;
                adMainTransportFadeOut.Completed += new EventHandler(bdrMainTransport_FadeOut_Completed);
                bdrMainTransport.BeginAnimation(OpacityProperty, adMainTransportFadeOut);

                bdrMainTransportSlider.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Removes the finished fade-in clock from its controller so it no longer holds Opacity.
        /// </summary>
        void bdrAnalysisProgressBackground_FadeIn_Completed(object sender, EventArgs e)
        {
            AnimationClock ac = sender as AnimationClock;
            if (ac != null && ac.Controller != null)
                ac.Controller.Remove();
        }

        /// <summary>
        /// Hides the faded transport bar so it does not reappear at full opacity. The analysis
        /// background fades from 0 to 1 over 500 ms, and analysisPrg appears as the fade starts.
        /// The fade runs only if the background was not yet visible, so repeated calls do not
        /// restart it.
        /// </summary>
        void bdrMainTransport_FadeOut_Completed(object sender, EventArgs e)
        {
            bdrMainTransport.Visibility = Visibility.Hidden;

            AnimationClock ac = sender as AnimationClock;
            if (ac != null && ac.Controller != null)
                ac.Controller.Remove();

            if (bdrAnalysisProgressBackground.Visibility != Visibility.Visible)
            {
                bdrAnalysisProgressBackground.Visibility = Visibility.Visible;

                DoubleAnimation adAnimProgressFadeIn = new DoubleAnimation();
                adAnimProgressFadeIn.From = 0.0;
                adAnimProgressFadeIn.To = 1.0;
                adAnimProgressFadeIn.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                adAnimProgressFadeIn.FillBehavior = FillBehavior.Stop;
                adAnimProgressFadeIn.Completed += bdrAnalysisProgressBackground_FadeIn_Completed;

                bdrAnalysisProgressBackground.BeginAnimation(OpacityProperty, adAnimProgressFadeIn);

                analysisPrg.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// During ANALYZING_MEDIA, progress is rescaled against the lowest value seen since
        /// analysis began, held in _initialAnalysisProg. Example: after a reset to 1.0, a first
        /// reading of 0.4 sets the baseline to 0.4 and shows 0. A later 0.7 shows (0.7 - 0.4) / 0.6
        /// = 0.5. The 1.0 guard avoids dividing by zero. Outside analysis, the panel is cleared and
        /// the baseline reset so the next analysis takes a fresh one. The progress bar gets the
        /// rescaled value during analysis and the raw value otherwise.
        /// </summary>
        private void UpdateMainProgress()
        {
            double progress = App.mvEngine.MainUIProgress;

            if (App.mvEngine.EngineCurState == ENGINE_STATE.ANALYZING_MEDIA)
            {
                if (_initialAnalysisProg > progress)
                    _initialAnalysisProg = progress;

                if (1.0 > _initialAnalysisProg)
                    progress = (progress - _initialAnalysisProg) / (1.0 - _initialAnalysisProg);

                int lUniqueID = 0;
                uint nSrcType;
                BitmapSource thumbnail = GetCurrentAnalysisThumbnail(out lUniqueID, out nSrcType);
                // Source type 3 is shown as music, the same type GetCurrentAnalysisThumbnail
                // treats as audio. Every other type is shown as visual.
                analysisPrg.SetProgress(progress, (nSrcType == 3) ? ProgressItemType.Music : ProgressItemType.Visual, lUniqueID, thumbnail);
            }
            else
            {
                analysisPrg.Clear();
                _initialAnalysisProg = 1.0;
            }

            prgbarMVProgress.Value = progress;
            lblMainPreviewProgress.Content = App.mvEngine.MainUIProgressText;
        }

        /// <summary>
        /// Set the Aspect Ratio related UI state accordingly
        /// </summary>
        /// <param name="b4x3"></param>
        private void SetAspectRatioToUI(bool b4x3)
        {
            // Assigning AspectRatio sets its base value to the exact ratio. An animation with
            // FillBehavior.Stop falls back to this value when it ends. The basic theme keeps two
            // buttons with one visible at a time, while other themes relabel one button with the
            // ratio it switches to.
            if (b4x3)
            {
                AspectRatio = 4.0 / 3.0;

                if (App.mvEngine.IsBasicTheme)
                {
                    btnAspectRatio.Visibility = Visibility.Collapsed;
                    btnAspectRatio16x9.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAspectRatio.Content = "16:9";
                    btnAspectRatio.ToolTip = Properties.Resources.MVMainSwitchToWideScreen;
                }
            }
            else
            {
                AspectRatio = 16.0 / 9.0;
                if (App.mvEngine.IsBasicTheme)
                {
                    btnAspectRatio16x9.Visibility = Visibility.Collapsed;
                    btnAspectRatio.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAspectRatio.Content = "4:3";
                    btnAspectRatio.ToolTip = Properties.Resources.MVMainSwitchToNormalScreen;
                }
            }
        }

        /// <summary>
        /// true selects the 4:3 ratio in ChangeAspectRatio.
        /// </summary>
        private void SetPreviewToNormalScreen()
        {
            ChangeAspectRatio(true);
        }

        /// <summary>
        /// false selects the 16:9 ratio in ChangeAspectRatio.
        /// </summary>
        private void SetPreviewToWideScreen()
        {
            ChangeAspectRatio(false);
        }

        /// <summary>
        /// Does nothing when AspectRatio already equals the target exactly. If a preview exists, it
        /// is paused, the make state is entered, and _bSkipPostMakeStatus is set from
        /// IsSessionDiffFromLastMake. AspectRatio then animates to the target while the engine is
        /// told at once. When the animation completes, the preview is remade: PLAYING and PAUSED
        /// remake at the current position and resume only if it was PLAYING, and STOPPED remakes
        /// from 0 without playing.
        /// </summary>
        private void ChangeAspectRatio(bool bNormalAR)
        {
            double newAR = bNormalAR ? 4.0 / 3.0 : 16.0 / 9.0;

            if (AspectRatio != newAR)
            {
                // Captured before PauseMV runs, so the completion handler acts on the state from
                // before this change, whatever PauseMV does to m_MVPreviewState.
                MV_PREVIEW_STATE lastState = m_MVPreviewState;
                if (lastState != MV_PREVIEW_STATE.NULL )
                {
                    PauseMV();
		            EnableMainUIForMake(false);

		            _bSkipPostMakeStatus = !IsSessionDiffFromLastMake();
                }

                // The animation starts from AspectRatio's current value and ends at newAR after
                // 300 ms. With FillBehavior.Stop the property drops back to its base value, so
                // SetAspectRatioToUI sets that base value first in the handler.
                DoubleAnimation daResizeForNewAR = new DoubleAnimation(newAR, new Duration(TimeSpan.FromMilliseconds(300)));
                daResizeForNewAR.FillBehavior = FillBehavior.Stop;

                daResizeForNewAR.Completed += (object sender, EventArgs e) =>
                {
                    SetAspectRatioToUI(bNormalAR);
                    this.UpdateLayout();
                    ctrlhostMVPreview.UpdateLayout();
                    RelocateMakeTalmedorOverlay(false);

                    switch (lastState)
                    {
                        case MV_PREVIEW_STATE.PLAYING:
                        case MV_PREVIEW_STATE.PAUSED:
                            double previewPos = 0;
                            App.mvEngine.GetPreviewPos(out previewPos);
                            // The flag is set before MakeMV and is cleared by
                            // RestorePreviewAndEnableMainUI when the make ends.
                            _bMakeForARChange = true;
                            MakeMV(previewPos, MV_PREVIEW_STATE.PLAYING == lastState);
                            break;
                        case MV_PREVIEW_STATE.STOPPED:
                            _bMakeForARChange = true;
                            MakeMV(0.0, false);
                            break;
                        default:
                            if (App.mvEngine.IsBasicTheme)
                            {
                                ctrlhostMVPreview.Visibility = Visibility.Visible;
                                ShowMakeTalmedorOverlay(true);
                            }
                            break;

                    }
                };

                // In the basic theme the host and overlay are hidden during the animation. The
                // default branch shows them again when there was no preview; the other states
                // become visible again through MakeMV.
                if( App.mvEngine.IsBasicTheme )
                {
                    ctrlhostMVPreview.Visibility = Visibility.Hidden;
                    ShowMakeTalmedorOverlay(false);
                }

                BeginAnimation(AspectRatioProperty, daResizeForNewAR);
                // The engine gets 0 for 4:3 and 1 for 16:9, the same encoding as the full-screen
                // request. It is told right after the animation starts, not when it completes.
                App.mvEngine.ApplyAspectRatio(bNormalAR ? 0u : 1u);
            }
        }

        /// <summary>
        /// During analysis, this cancels the engine's analysis and resets the progress baseline;
        /// otherwise it only clears m_bLoadBeforeMake. Both paths then clear the progress text and
        /// restore the UI as an unsuccessful make.
        /// </summary>
        private void CancelMediaAnalysis()
        {
            if (App.mvEngine.EngineCurState == ENGINE_STATE.ANALYZING_MEDIA)
            {
                App.mvEngine.CancelAnalyzeMedia();
                _initialAnalysisProg = 1.0;
            }
            else if (m_bLoadBeforeMake)
            {
                m_bLoadBeforeMake = false;
            }

            lblMainPreviewProgress.Content = "";
            prgbarMVProgress.Visibility = Visibility.Hidden;
            btnCancelAnalyse.Visibility = Visibility.Hidden;

            RestorePreviewAndEnableMainUI();
        }

        /// <summary>
        /// Returns the thumbnail of the item being analysed and passes out its ID and source type;
        /// an ID of 0 returns null. For type 3, the music item with that ID gives its album art, or
        /// _musicIcon when it has none and the icon exists. For types 1 and 2, an existing
        /// thumbnail file is loaded first. If the file is missing, the visual with that ID is used
        /// instead.
        /// </summary>
        private BitmapSource GetCurrentAnalysisThumbnail(out int lUniqueID, out uint nSrcType)
        {
            int currentUniqueID = 0;
            string strMediaTitle = "";

            string strMediaThumbnailPath = "";

            nSrcType = 0;

            App.mvEngine.GetAnalysisDetails(ref currentUniqueID, out strMediaTitle, out strMediaThumbnailPath, out nSrcType);
            lUniqueID = currentUniqueID;

            if(0 == lUniqueID)
                return null;

            if (3 == nSrcType) // Audio
            {
                foreach (MusicSource music in _musicList)
                {
                    if (music.ID == lUniqueID)
                    {
                        return (!music.HasAlbumArt && _musicIcon != null) ? _musicIcon : music.AlbumArt;
                    }
                }
            }
            else if (1 == nSrcType || 2 == nSrcType) // images or video
            {
                if (System.IO.File.Exists(strMediaThumbnailPath))
                {
                    BitmapImage i = new BitmapImage();
                    i.BeginInit();
                    i.UriSource = new Uri(strMediaThumbnailPath);
                    // Decodes at 160 pixels wide, with height scaled to keep proportions, and
                    // caches the decoded image in memory.
                    i.DecodePixelWidth = 160;
                    i.CacheOption = BitmapCacheOption.OnLoad;
                    i.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile;
                    i.EndInit();
                    return i;
                }

                foreach (VisualSource visual in _visualSourceList)
                {
                    if (visual.ID == lUniqueID)
                    {
                        // A thumbnail is returned only for the pairs (type 2, not video) and (type
                        // 1, video). Any other pair stops at the first ID match and returns null.
                        // A non-zero RotateOrder picks the transformed thumbnail.
                        if ((2 == nSrcType && !visual.IsVideo) || 
                            (1 == nSrcType && visual.IsVideo))
                            return (0 != visual.RotateOrder) ? visual.ThumbTransImg : visual.ThumbImg;
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing if already muted. The engine volume drops to 0 only when the change did not
        /// come from the system volume. The button then shows Unmute.
        /// </summary>
        internal void MuteAudio()
        {
            if (!_isAudioMute)
            {
                _isAudioMute = true;
                if (!_bSetVolBySystem)
                {
                    App.mvEngine.SetPreviewVolume(0);
                }
                UpdateMuteAudioBtn(false);
            }

        }


        /// <summary>
        /// Unlike MuteAudio, the slider volume is sent to the engine on every call, even when not
        /// muted. That lets AdjustAudio apply each non-zero slider move. The button flips only when
        /// the mute state actually changes.
        /// </summary>
        internal void UnmuteAudio()
        {
            if (!_bSetVolBySystem)
            {
                App.mvEngine.SetPreviewVolume(sldrVolumeControl.Value);
            }
            
            if (_isAudioMute)
            {
                _isAudioMute = false;

                UpdateMuteAudioBtn(true);
            }

        }

        /// <summary>
        /// true shows Mute and collapses Unmute; false does the reverse. While in full screen, the
        /// full-screen transport's buttons are mirrored.
        /// </summary>
        internal void UpdateMuteAudioBtn(bool bReadyToMute)
        {
            Visibility vbShow = bReadyToMute ? Visibility.Visible : Visibility.Collapsed;
            Visibility vbHide = bReadyToMute ? Visibility.Collapsed : Visibility.Visible;

            btnMainTransportMuteAudio.Visibility = vbShow;
            btnMainTransportUnmuteAudio.Visibility = vbHide;
            if (_isFullScreen && _mFullScrTransport != null)
            {
                _mFullScrTransport.btnFullMute.Visibility = vbShow;
                _mFullScrTransport.btnFullUnmute.Visibility = vbHide;
            }
        }

        internal void ToggleAudio()
        {
            if (_isAudioMute)
            {
                UnmuteAudio();
            }
            else
            {
                MuteAudio();
            }
            // The mute state after the toggle is also handed to the engine's mixer call.
            App.mvEngine.MuteVistaAppMixerVolume(_isAudioMute);
        }

        /// <summary>
        /// _slidervol records the new slider value. 0 mutes, and any other value unmutes and
        /// applies the slider's volume.
        /// </summary>
        internal void AdjustAudio(RoutedPropertyChangedEventArgs<double> e)
        {
            _slidervol = e.NewValue;
            if (e.NewValue == 0)
            {
                MuteAudio();
            }
            else
            {
                UnmuteAudio();
            }
        }

        # endregion

        # region event handler of the Control
        private void btnMainTransportPlay_Click(object sender, RoutedEventArgs e)
        {

            PlayPauseMV();

        }

        private void btnMainTransportStop_Click(object sender, RoutedEventArgs e)
        {
            StopMV();
        }

        /// <summary>
        /// The comparison is exact, so any value other than exactly 16:9, including one
        /// mid-animation, switches to wide screen. The "done" entries are logged when the animation
        /// starts, before it completes.
        /// </summary>
        private void btnAspectRatio_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Change AR");
            if (AspectRatio == 16.0 / 9.0)
            {
                SetPreviewToNormalScreen();
                Utils.MVLOG("- done, in 4x3");
            }
            else // normal AR
            {
                SetPreviewToWideScreen();
                Utils.MVLOG("- done, in 16x9");
            }
        }

        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            _isSetFullScreen = true;
            PreviewMV();
        }

        private void btnMainTransportMuteAudio_Click(object sender, RoutedEventArgs e)
        {
            // Clearing this flag first makes MuteAudio and UnmuteAudio change the engine volume
            // themselves.
            _bSetVolBySystem = false;

            // Volume sync gets disabled temporarily when muting via the UI.
            _bPauseListeningVolNotification = true;
            ToggleAudio();
            _bPauseListeningVolNotification = false;            
        }

        private void btnCancelAnalyse_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Cancel analysis");
            CancelMediaAnalysis();
            Utils.MVLOG("- done");

        }

        private void sldrVolumeControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the slider's initial value is applied during window
            // construction. Changes before the window has loaded are ignored.
            if (!IsLoaded)
                return;

            AdjustAudio(e);
        }
        #endregion
    }
}
