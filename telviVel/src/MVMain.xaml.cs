/*
 * Handles the main window's events: startup wiring after first render, the close and closed
 * sequence, system suspend and resume, keyboard shortcuts, file drops, and the new, open and save
 * project flows. Most user actions pause App.mvThumbManager's thumbnail generation first and
 * resume it when they finish, stop early or are cancelled. Work that must wait is handed to
 * m_timer, with m_timerState saying which job it runs (ADD_MEDIA, ADD_PROJ_MEDIA,
 * ANALYZING_VIDFORSPLIT). Flags shared between handlers, such as m_bExitCancelled,
 * m_bFileDialogOpened, m_bLoadBeforeSaveProj and _bNeedRefreshPersonalizeDlg, carry state from one
 * handler to a later one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Resources;
using System.Windows.Media.Imaging;      //for saving grid as image
using System.Xml.Serialization;
using System.Security.AccessControl;
using Microsoft.Win32;

using mvAppSDKLib;
using Toolbox;
using System.Windows.Forms.Integration;
using System.Threading;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVMain.xaml
    /// </summary>
    public partial class MVMain : PowerAwareWindow
    {
        #region link to show watermark adjust guide

        /// <summary>
        /// Runs once the window content has rendered, so the slider and overlay exist when they are
        /// wired and placed. Watermark guides and the overlay are shown in turn: in the basic theme
        /// the overlay appears only when the guides are not showing, and the sync-sound include
        /// setup runs either way.
        /// </summary>
        private void MVMain_ContentRendered(object sender, EventArgs e)
        {
            // Preview (tunnelling) events reach this window before the slider handles the button
            // itself, so the drag flags are set before any value change from the drag arrives.
            sldrVolumeControl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(sldrVolumeControl_PreviewMouseLeftButtonUp);
            sldrVolumeControl.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(sldrVolumeControl_PreviewMouseLeftButtonDown);

            if (_bShowWatermarkGuides)
            {
                this.ShowWaterMarkGuides();
            }

            if (App.mvEngine.IsBasicTheme)
            {
                if (!_bShowWatermarkGuides)
                {
                    this.ShowMakeTalmedorOverlay(true);
                }
                this.InitSyncSoundInclude();            
            }
        }

        private void sldrVolumeControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // These flags stay set for the whole drag. The button-up handler clears only the pause
            // flag, after it has pushed the final value to the mixer. _bSetVolBySystem stays false
            // until other code sets it.
            _bPauseListeningVolNotification = true;
            _bSetVolBySystem = false;
        }

        private void sldrVolumeControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mute is decided before the level is applied. For example, _slidervol 0 mutes and
            // then sets level 0, and _slidervol 35 unmutes and then sets 35. Because the mixer is
            // only updated on release, dragging does not flood the mixer with changes.
            App.mvEngine.MuteVistaAppMixerVolume(_slidervol <= 0);
            App.mvEngine.AdjustVistaAppMixerVolume(_slidervol);
            _bPauseListeningVolNotification = false;
        }

        #endregion


        #region link to handle window closing
        /// <summary>
        /// Close sequence: a trial that has not started exits at once. Otherwise open dialogs are
        /// closed on session end, the close is refused while busy, playback is stopped, the user
        /// may save, and then window position, preview and registration/shortcut steps run before
        /// the window closes.
        /// </summary>
        private void MVMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Utils.MVLOG("closing.");
        
            // Returns without cancelling, saving or storing the window position. The launch count
            // is reset only when _nLaunchCount is exactly 1.
            if (_bTrialNotStarted)
            {
                if (_nLaunchCount == 1)
                    App.mvEngine.ResetAppLaunchCount();
                return;
            }                

            // When Windows is ending the session, owned dialogs are closed depth first before
            // anything else. This lets their own cancel logic run while the main window is still
            // alive.
            if (PowerAwareWindow._bWMEndingSession)
                CloseSecondaryDialogs(this);

            // In case exiting while exporting to app when clicking "Make Talmedor" button on starter dialog...
            if (_isFullScreen
                || App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_STYLE
                || App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_EXPORT
                || App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_IMPORT
                )
            {
                // The close is refused while in full screen or while the engine is loading a style
                // or exporting or importing an add-on. Each refused close also decrements the
                // shared _nCloseAppCount and sets m_bExitCancelled, which menuitemExit_Click reads
                // after calling Close.
                e.Cancel = true;
                m_bExitCancelled = true;   // "e.Cancel = true;" doesn't always work due to stacking
                PowerAwareWindow._nCloseAppCount--;
                return;
            }

            // Playback is stopped before the save prompt. PromptForSavingProj also returns Cancel
            // when the user picks Yes but the save fails or Save As is dismissed, so a failed save
            // keeps the window open too.
            StopMV();
            if (IsProjNeedSave() && PromptForSavingProj(true) == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
                m_bExitCancelled = true;   // "e.Cancel = true;" doesn't always work due to stacking
                PowerAwareWindow._nCloseAppCount--;
                return;
            }

            // Save window position, size to registry.
            App.mvEngine.SaveWinPosition();

            // The preview is shut down only if it was created, and the state is reset so nothing
            // later treats it as live.
            if (m_MVPreviewState != MV_PREVIEW_STATE.NULL)
            {
                App.mvEngine.ShutDownPreview();
                m_MVPreviewState = MV_PREVIEW_STATE.NULL;
            }

            // Registration and shortcut handling run only when IsForWhom(15u, 3u) holds.
            // Registration needs IsForWhom(10u) as well, while shortcut handling does not.
            if (App.mvEngine.IsForWhom(15u, 3u))
            {
                if (App.mvEngine.IsForWhom(10u))
                    HandleUserRegistration();
                HandleShortcutCreation();
            }
        }

        // We put clean up in Closed handler
        private void MVMain_Closed(object sender, EventArgs e)
        {
            // Order matters here: the MRU list is written and the events log uploaded (only when
            // m_nEnableBI is 1) while the engine is still running. After that the engine is shut
            // down, and the recovery measures end last.
            Utils.MVLOG("Closed MVMain");
            
            UpdateMRUProjList();

            if (App.mvEngine.m_nEnableBI == 1)
                App.mvEngine.UploadEventsLog();
            App.mvEngine.Shutdown();

            EndRecoveryMeasures();
            Utils.MVLOG("- done");
        }
        #endregion link to handle window closing

        #region links to handle mouse stuff

        /// <summary>
        /// In full screen, any mouse move shows the transport bar and arrow cursor. A hide timer is
        /// created only when none is pending, so later moves do not restart it. The bar hides about
        /// two seconds after the first move unless the pointer is over it.
        /// </summary>
        private void MVMain_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isFullScreen  && _mFullScrTransport != null)
            {
                _mFullScrTransport.Show();
                Cursor = Cursors.Arrow;

                if (_fullScrTransportTimer == null)
                {
                    int nInterval = 2000; 
                    // SystemIdle priority lets the tick run only after the dispatcher has no other
                    // queued work, so the 2000 ms is a minimum, not an exact delay.
                    _fullScrTransportTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
                    _fullScrTransportTimer.Interval = new TimeSpan(0, 0, 0, 0, nInterval);
                    _fullScrTransportTimer.Tick += fullScrTransportTimer_Tick;
                    _fullScrTransportTimer.Start();
                }
            }

        }

        /// <summary>
        /// Depth-first search for the element under the mouse. It returns the first child whose
        /// IsMouseOver is true and descends only into Panels. A hovered Panel with no hovered child
        /// yields null, not the Panel. A non-Panel container such as a Border is returned itself.
        /// </summary>
        private UIElement GetMouseOverObject(Panel CurrentPanel)
        {
            foreach (UIElement Child in CurrentPanel.Children)
            {
                if (Child.IsMouseOver)
                {
                    if (Child is Panel)
                        return GetMouseOverObject(Child as Panel);
                    else
                        return Child;
                }
            }
            return null;
        }

        /// <summary>
        /// The click that closes an open combobox dropdown does not reach the element under it.
        /// This handler replays that click: it toggles another combobox, or calls one of three
        /// button click handlers with null args, or opens super style settings. Clicks on the
        /// combobox that just closed (_lastCombobox) are ignored, so they do not reopen it.
        /// </summary>
        void MVMain_PreviewMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_isComboboxDropDownClosed)
            {
                _isComboboxDropDownClosed = false;
                UIElement MouseOverElemet = GetMouseOverObject(gridMain);
                if (MouseOverElemet != null && MouseOverElemet != _lastCombobox)
                {
                    if (MouseOverElemet is ComboBox)
                        (MouseOverElemet as ComboBox).IsDropDownOpen = !(MouseOverElemet as ComboBox).IsDropDownOpen;
                    else if (MouseOverElemet is Button)
                    {
                        // Only these three buttons are replayed. Any other button under the mouse
                        // gets no action from the replay.
                        if (MouseOverElemet == btnMainVisualExpand)
                            btnMainVisualExpand_Click(sender, null);
                        else if (MouseOverElemet == btnMainGetMoreStyles)
                            btnMainGetMoreStyles_Click(sender, null);
                        else if (MouseOverElemet == btnMainMusicAdd)
                            btnMainMusicAdd_Click(sender, null);
                    }
                    else if (btnSuperStyleSettings != null && btnSuperStyleSettings.IsMouseOver)
                    {
                        // This flag is set before the click handler is called, so that handler can
                        // tell it was reached through this replay path.
                        _isSuperStylesBtnPreviewMouseDown = true;
                        btnSuperStyleSettings_Click(sender, null);
                    }
                }
                // _lastCombobox and _isComboboxDropDownClosed are both cleared, so each dropdown
                // close replays at most one mouse-up.
                _lastCombobox = null;
            }
        }

        #endregion  

        #region links to handle notification

        /// <summary>
        /// Undoes what MVMain_SystemSuspending did: clears GoingToSleep and resumes thumbs only if
        /// they were left in THUMB_PAUSING. When the suspend handler stopped a voiceover, the
        /// personalize dialog is redrawn and the record device set up again. That path returns
        /// early, so the progress bar is not rebuilt on it.
        /// </summary>
        private void MVMain_SystemResuming(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG(".......system resuming........");
            App.mvEngine.GoingToSleep = false;

            if (App.mvThumbManager.CurState == ThumbManagerState.THUMB_PAUSING)
                App.mvThumbManager.ResumeThumbGenerating();
                
            if (_bNeedRefreshPersonalizeDlg)
            {
                Utils.MVLOG("resuming...refresh personalize dialog");
                _bNeedRefreshPersonalizeDlg = false;

                for (int i = 0; i < OwnedWindows.Count; i++)
                {
                    if (OwnedWindows[i].Name == "winPersonalize")
                    {
                        MVPersonalize pDlg = (MVPersonalize)OwnedWindows[i];
                        pDlg.InvalidateVisual();
                        App.mvEngine.SetupRecordDevice(); // for we may not have any record device after resuming. and we need the recording feature 
                        return;
                    }
                }

            }

            // The blocking progress bar closed at suspend is recreated with the label saved then.
            if (_bProgressBarWinOn)
            {
                SetupBlockingProgressBar(_sProgressLabel);
            }
        }

        private void MVMain_SystemSuspending(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG(".......system suspending........engine current state: " + App.mvEngine.EngineCurState.ToString());
            Utils.MVLOG(".......system suspending........thumb manager current progress: " + App.mvThumbManager.Progress.ToString());
            Utils.MVLOG(".......system suspending........main timer current progress: " + m_timerState.ToString());
                                    
            // GoingToSleep is set and the engine told before any dialog or progress window is
            // touched. Work that ends during the steps below can then see that the system is
            // suspending.
            App.mvEngine.GoingToSleep = true;
            
            App.mvEngine.BeginSystemSuspend();

            // progress bar should be able to remain in sleep, get current progress bar msg, close old one...
            if (_bProgressBarWinOn)
            {
                // The label and value are read before the window is closed, because the window is
                // not restored on resume. A new bar is built from _sProgressLabel instead.
                _sProgressLabel = m_blkProgBar.GetProgressLabel();
                _dProgressValue = m_blkProgBar.GetProgressBarValue();
                if (m_blkProgBar != null)
                    m_blkProgBarWin.Close();
            }


            if (App.mvThumbManager.Progress != 2) //sleeping mechanism will crush if loading is in process. 
            {
                #region pause thumbs, show progress bar, reset play buttons.

                // Clearing m_bLoadBeforeMake and hiding the analysis progress controls resets the
                // preview area to idle before thumbnail generation is paused.
                m_bLoadBeforeMake = false;

                prgbarMVProgress.Visibility = System.Windows.Visibility.Hidden;
                btnCancelAnalyse.Visibility = System.Windows.Visibility.Hidden;
                lblMainPreviewProgress.Content = "";

                App.mvThumbManager.PauseThumbGenerating();

                #endregion
            }
            else
                //...stop preview player if engine is playing...
                //...cancel it...
                switch (App.mvEngine.EngineCurState)
                {
                    // Media analysis is cancelled in the engine first. Then, if the personalize
                    // dialog is on its voiceover page, its own analysis and playback are stopped
                    // and a refresh is flagged for resume. Otherwise only its duration calculation
                    // is ended.
                    case ENGINE_STATE.ANALYZING_MEDIA:                        
                        //...1.evoke CancelMediaAnalysis...                        
                        this.CancelMediaAnalysis();                        

                        for (int i = 0; i < OwnedWindows.Count; i++)
                        {
                            if (OwnedWindows[i].Name == "winPersonalize")
                            {
                                MVPersonalize pDlg = (MVPersonalize)OwnedWindows[i];
                                if (pDlg.IsAtVoiceover())
                                {
                                    //...2.tell winPersonalize to cancel voice over media analysis.
                                    pDlg.CancelVoiceoverMediaAnalysis();
                                    //...3.stop voice over.
                                    pDlg.StopVO();

                                    _bNeedRefreshPersonalizeDlg = true;
                                }
                                else
                                {
                                    // drop "thinking..." on VO duration after cancel an analysis and close windows for system sleeping.
                                    pDlg.EndCalculateDur(true);
                                }

                                break;
                            }
                        }

                        break;
                   // Analysis started for video splitting is driven by m_timer, so the timer is
                   // stopped and its state reset to NORMAL. Otherwise the analysis belongs to the
                   // video dialog, which is closed. The engine analysis is cancelled in both
                   // cases.
                   case ENGINE_STATE.ANALYZING_HX:                        

                        if (m_timerState == TIMERSTATE.ANALYZING_VIDFORSPLIT)
                        {
                            CloseProgressBar();
                            m_timerState = TIMERSTATE.NORMAL;
                            m_timer.Stop();
                        }
                        else
                        {
                            for (int i = 0; i < OwnedWindows.Count; i++)
                            {
                                if (OwnedWindows[i].Name== "winVideoDialog")
                                {
                                    OwnedWindows[i].Close();
                                    Utils.MVLOG("system resume: close video dialog");
                                    break;
                                }
                            }                            
                        }

                        App.mvEngine.CancelAnalyseHXVid();

                        break;
                    // If the sleep came from a session disconnect while in full screen, playback
                    // is only paused and the suspend is ended here. The preview stays alive for
                    // the user's return. In every other case the preview is stopped and shut down,
                    // so it has to be rebuilt after resume.
                    case ENGINE_STATE.PLAYING_TALMEDOR:
                    case ENGINE_STATE.PAUSED_PLAYING_TALMEDOR:
                       if(_isFullScreen)
                        {                            
                            PowerAwareWindow pw = (PowerAwareWindow)sender;
                            if (pw._bSessDisconnect)//if sleep is caused by session disconnect.
                            {
                                PauseMV();
                                App.mvEngine.EndSystemSuspend();
                                return;
                            }
                            else
                            {
                                ExitFullScreen();
                            }                                    
                        }

                        StopMV();
                        App.mvEngine.ShutDownPreview(); // releases also the memory of the preview so we need to reinit on resume later
                        m_MVPreviewState = MV_PREVIEW_STATE.NULL;
                        break;
                    // Only the personalize dialog plays voiceover, so stopping it there and
                    // flagging _bNeedRefreshPersonalizeDlg lets the resume handler redraw it and
                    // set up recording again.
                    case ENGINE_STATE.PLAYING_VOICEOVER:
                        for (int i = 0; i < this.OwnedWindows.Count; i++)
                        {
                            if (this.OwnedWindows[i].Name == "winPersonalize")
                            {
                                MVPersonalize pDlg = (MVPersonalize)this.OwnedWindows[i];


                                Utils.MVLOG("StopVO In");
                                pDlg.StopVO();
                                Utils.MVLOG("StopVO Out");

                                _bNeedRefreshPersonalizeDlg = true;
                                break;
                            }
                        }
                        break;
                    // The progress bar is closed and the engine's splitting timer stopped. The
                    // split is not restarted on resume by this handler.
                    case ENGINE_STATE.SPLITTING_VID_BY_SHOTS:
                        CloseProgressBar();
                        App.mvEngine.StopVideoSplittingTimer();
                        break;
                }
        }


        /// <summary>
        /// Any open dialog will close prematurely upon sleep.  
        /// Hence, this function closes and performs the necessary cancel order prior to closing the close of windows.
        /// </summary>
        /// <param name="parent">App's main dialog.  All other visible secondary windows are only descendants of this window</param>
        private void CloseSecondaryDialogs(Window parent)
        {

            // Recurses before closing, so the deepest owned windows close first and each parent
            // closes after all its descendants. Each close is followed by a one-second sleep on
            // the calling thread, so closing three dialogs blocks the UI for at least three
            // seconds.
            for (int i = 0; i < parent.OwnedWindows.Count; i++)
            {
                Window ownedChild = parent.OwnedWindows[i];


                Utils.MVLOG("Closing secondary dialogs to exit, dlg="+ownedChild.Name);
                CloseSecondaryDialogs(ownedChild);  //this will allow you to get all children windows, then close them in the description order.

                ownedChild.Close();

                //the lines below are necessary for allowing the thumb generation to finish.
                System.Threading.Thread.Sleep(1000); //give it a 1 second before we resume thumb generation.                 
            }
        }
                       

        #endregion

        #region view size changes
        // Resize left column's width in order to make the left side contents centered.
        private void MVMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // SizeChanged can fire during initial layout before the window has loaded. Resizing
            // the column and moving the overlay are done only after load, when the elements they
            // measure exist.
            if (this.IsLoaded)
            {
                ResizeLeftColumnPanelToBestFit(e);

                //
                // Redo the position of make talmedor overlay
                //
                RelocateMakeTalmedorOverlay(true);
            }
        }
        #endregion

        #region link to shortcuts
        /// <summary>
        /// Escape leaves full screen, Delete removes the selected visual or music item, and F1
        /// opens help. The Ctrl shortcuts are tested after the switch, so a Ctrl key also passes
        /// through it harmlessly.
        /// </summary>
        private void MVMain_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    if (_isFullScreen)
                    {
                        ExitFullScreen();
                    }
                    break;
                case Key.Delete:
                    {
                        // GetIsSelectionActive is true only for the list holding keyboard focus,
                        // so Delete acts on one list at most. StopMV runs on every Delete, even
                        // when neither list is active.
                        if (Selector.GetIsSelectionActive(listboxMainVisual))
                        {
                            Utils.MVLOG("remove visual via delete key");
                            RemoveVisual();
                        }
                        else if (Selector.GetIsSelectionActive(listboxMainMusic))
                        {
                            // Thumbs are paused around music removal, so generation is not working
                            // on the music list while items are being removed from it.
                            App.mvThumbManager.PauseThumbGenerating();
                            Utils.MVLOG("remove music via delete key");
                            RemoveMusic();
                            App.mvThumbManager.ResumeThumbGenerating();
                        }
                        StopMV();
                    }
                    break;

                case Key.F1:
                    // during preview, the F1 key still displays welcome document.
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.WELCOME);
                    break;
            }

            // The modifier test is an exact match, so Ctrl+Shift+S, Ctrl+Alt+N and similar
            // combinations do nothing here.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key==Key.S)
            {
                App.mvThumbManager.PauseThumbGenerating();
                Utils.MVLOG("SaveProject from shortcut");
                SaveProject();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.N)
            {
                App.mvThumbManager.PauseThumbGenerating();
                Utils.MVLOG("NewProject from shortcut");
                TryNewProject();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.O)
            {
                Utils.MVLOG("OpenProject from shortcut");
                App.mvThumbManager.PauseThumbGenerating();
                OpenProject();
            }
        }
        #endregion

        #region link to handle files dropped to timeline (in Preview Generation part).
        // functions for adding Media files removed to TabMain.xaml.cs
        // They are all related to Media Browser (Timeline or Selected Media)

        private void MVMain_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Stopping thumbs if moving files from CD/DVD
            App.mvThumbManager.PauseThumbGenerating();
            PauseMV();

            // Non-file drops (text, other data) give null. Thumbs are resumed on every early
            // return, so a rejected drop leaves generation as it was.
            string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];

            if (files == null)
            {
                App.mvThumbManager.ResumeThumbGenerating();
                return;
            }

            // Only the first path is checked. A drop whose first item is on optical media is
            // rejected as a whole.
            if (files.GetLength(0) > 0 && IsPathFromCDRom(files[0]))
            {
                App.mvThumbManager.ResumeThumbGenerating();
                return; // Need to do nothing, folders from CD/DVD complicate DLL analysis job
            }

            if (!AppendMediaInQueue(files))
            {
                App.mvThumbManager.ResumeThumbGenerating();
                return;
            }

            // While the open-file dialog is up (m_bFileDialogOpened), no progress bar is shown.
            // OpenProject shows it after the dialog is dismissed if m_timerState is still
            // ADD_MEDIA.
            if (!m_bFileDialogOpened)
                SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);

            // The queued files are left to m_timer, started here with m_timerState set to
            // ADD_MEDIA. Thumbs are stopped rather than paused while the media is added.
            m_timerState = TIMERSTATE.ADD_MEDIA;
            App.mvThumbManager.StopThumbGenerating();
            m_timer.Start();
        }

        #endregion
        /// <summary>
        /// The transport stays visible while the pointer is over it. Either way the timer is
        /// stopped and dropped, so the next mouse move creates a fresh one.
        /// </summary>
        private void fullScrTransportTimer_Tick(object sender, EventArgs e)
        {
            if (_mFullScrTransport != null && !_mFullScrTransport.IsMouseOver)
            {
                _mFullScrTransport.Hide();
                Cursor = Cursors.None;
            }

            _fullScrTransportTimer.Stop();
            _fullScrTransportTimer = null;
        }

        /// <summary>
        /// When a save is needed, Cancel aborts and resumes thumbs. Yes with m_bLoadBeforeSaveProj
        /// set means DoSaveProject deferred the save until thumbs finish. In that case
        /// m_bLoadSaveBeforeNewProj is set and the new project is left for later. No, or a
        /// completed save, goes straight to NewProject.
        /// </summary>
        private void TryNewProject()
        {
            App.mvThumbManager.PauseThumbGenerating();
            PauseMV();
            if (IsProjNeedSave())
            {
                var result = PromptForSavingProj(false);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    App.mvThumbManager.ResumeThumbGenerating();
                    return;
                }
                else if (result == System.Windows.Forms.DialogResult.Yes && m_bLoadBeforeSaveProj)
                {
                    m_bLoadSaveBeforeNewProj = true;
                    return;
                }
            }

            NewProject();
        }
        /// <summary>
        /// Resets everything for a new project. Playback is stopped and the preview shut down
        /// before media is cleared, so no stale frame or flag survives. The engine then starts its
        /// new project, and after that the UI is set up from engine defaults.
        /// </summary>
        private void NewProject()
        {
            Utils.MVLOG("New project");

            //...new project will reset everything, so there is no need to try to save the previous project...

            StopMV();
            sldrMainTransportSlider.IsEnabled = false;

            App.mvEngine.ShutDownPreview(); // restart preview for new project so that the preview window
            // doesn't have previous preview frame and all flags are initialized...

            ClearMediaInput();

            App.mvEngine.NewProject();

            CloseTips();
            // Exact double comparison against 16.0 / 9.0. Only that ratio sends
            // ApplyAspectRatio(1) to the engine.
            if (AspectRatio == (16.0 / 9.0))
                App.mvEngine.ApplyAspectRatio(1);

            // Index 0 is selected first as a fallback. It is replaced below by the engine's
            // default style when one in MVStylesList has a matching InternalName. If several
            // match, the last one wins.
            listboxStyle.SelectedIndex = 0;
            this.Title = App.mvEngine.MvAppTitle();

            m_MVPreviewState = MV_PREVIEW_STATE.NULL;
            ctrlhostMVPreview.PaintBlackScreen(this);

                String styleInternalName;
                
                App.mvEngine.GetDefaultStyle(out styleInternalName);     // (Use SDK API instead)
                
                // Inital selected Style will be DEFAULT style
                Styles newProjectStyle = null;
                foreach (Styles st in App.mvEngine.MVStylesList)
                {
                    if (styleInternalName == st.InternalName)
                        newProjectStyle = st;
                }
                if (newProjectStyle != null)
                    listboxStyle.SelectedItem = newProjectStyle;
                else
                    listboxStyle.SelectedIndex = 0;

            if (App.mvEngine.IsBasicTheme)
            {
                DefaultSyncSoundIncludeUI();                
            }

            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Shows a single-select open dialog in the last project folder. On OK the file goes to
        /// LoadProjectFile. On cancel, an ADD_MEDIA job that was waiting gets its progress bar back
        /// (MVMain_Drop skipped it while the dialog was open); otherwise thumbs resume. The preview
        /// is blanked in both cases.
        /// </summary>
        private void OpenProject()
        {
            Utils.MVLOG("OpenProject from menu");
            App.mvThumbManager.PauseThumbGenerating();

            StopMV();
            sldrMainTransportSlider.IsEnabled = false;

            string lastProjFolder = null;
            App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.STORAGE_TYPE_PROJ, out lastProjFolder);

            if (m_openFileDlg != null)
            { m_openFileDlg = null; }

            // A new dialog is created on each call, so InitialDirectory always reflects the folder
            // stored at that moment.
            m_openFileDlg = new System.Windows.Forms.OpenFileDialog();
            m_openFileDlg.InitialDirectory = lastProjFolder;
            m_openFileDlg.Multiselect = false;
            m_openFileDlg.Title = Properties.Resources.MVMainOpenProj;
            m_openFileDlg.Filter = Properties.Resources.MVMainOpenFileDlgFilterOpenProjFormat(App.mvEngine.MvAppTitle());

            m_bFileDialogOpened = true;
            System.Windows.Forms.DialogResult result = m_openFileDlg.ShowDialog();
            Focus();
            if (System.Windows.Forms.DialogResult.OK == result)
            {
                LoadProjectFile(m_openFileDlg.FileName);
            }
            else
            {
                m_bFileDialogOpened = false;

                if (m_timerState == TIMERSTATE.ADD_MEDIA)
                {
                    SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);
                }
                else
                    App.mvThumbManager.ResumeThumbGenerating();
            }
            //...don't need to do unnecessary preview playing...
            //...because preview can be heavy and MEControl blocks other related process.
            m_MVPreviewState = MV_PREVIEW_STATE.NULL;
            ctrlhostMVPreview.PaintBlackScreen(this);

            Utils.MVLOG("- done");
        }

        #region Link to save project 
        /// <summary>
        /// Saves at once only when the thumb manager's Progress is 2 and its state is IDLE.
        /// Otherwise it sets m_bLoadBeforeSaveProj, shows a saving progress bar and resumes thumbs
        /// so they can finish first. It returns true in both cases, so true does not mean the file
        /// is already written.
        /// </summary>
        private bool DoSaveProject()
        {
            if (App.mvThumbManager.Progress != 2 || App.mvThumbManager.CurState != ThumbManagerState.IDLE)
            {
                m_bLoadBeforeSaveProj = true;
                SetupBlockingProgressBar(Properties.Resources.MVMainMsgSavingProj);
                App.mvThumbManager.ResumeThumbGenerating();
            }
            else
            {
                App.mvEngine.SaveProject(_visualSourceList, _musicList, false, false); 
            }
            return true;
        }

        /// <summary>
        /// Picks between Save and Save As. A null path (never saved), an empty path, or the
        /// crash-recovery project path all go to Save As, so recovered work is never written back
        /// over the recovery file.
        /// </summary>
        private bool SaveProject() // Should return the result of saving
        {
            App.mvThumbManager.PauseThumbGenerating();
            bool bRet = false;
            if (App.mvEngine.CurrentProject == null)
            //first save. goto save as
            {
                bRet = SaveProjectAs();
            }
            else if (App.mvEngine.CurrentProject == "")
            //old edition project. goto save as
            {
                bRet = SaveProjectAs();
            }
            else if (App.mvEngine.CurrentProject == _sCrashRecoverProj)
            //recovered project. goto save as
            {
                bRet = SaveProjectAs();
            }
            else
            //normal. do save
            {
                bRet = DoSaveProject();
            }
            return bRet;
        }

        /// <summary>
        /// Asks for a target path. It checks the folder can be written, forces a known extension,
        /// stores the folder, and updates the title and MRU list, then saves through DoSaveProject.
        /// It returns false if the dialog is cancelled or the folder is not writable; in both cases
        /// CurrentProject is unchanged.
        /// </summary>
        private bool SaveProjectAs()
        {
            string lastProjFolder = null;
            App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.STORAGE_TYPE_PROJ, out lastProjFolder);

            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog1.Filter = Properties.Resources.MVMainSaveFileDlgFilterSaveProjFormat(App.mvEngine.MvAppTitle());
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.Title = Properties.Resources.MVMainSaveProjAs;
            saveFileDialog1.InitialDirectory = lastProjFolder;

            System.Windows.Forms.DialogResult result = saveFileDialog1.ShowDialog();
            Focus();
            if (System.Windows.Forms.DialogResult.OK == result)
            {
                string sNewProjectFullPath = saveFileDialog1.FileName;
                // The folder keeps its trailing backslash: "C:\Proj\a.rvl" gives "C:\Proj\". It is
                // compared against the stored folder in the same form.
                string sNewProjectDir = sNewProjectFullPath.Substring(0, sNewProjectFullPath.LastIndexOf("\\") + 1);
                if (!App.mvEngine.IsFolderOKForWriting(sNewProjectDir))
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MVGeneralFolderAccessDeniedMsg, App.mvEngine.MvAppTitle());
                    return false;
                }
                App.mvEngine.CurrentProject = saveFileDialog1.FileName;

                string extension = System.IO.Path.GetExtension(App.mvEngine.CurrentProject);
                string sTmpFilter = @"*" + extension;
                string sDlgFilterList = Properties.Resources.MVMainSaveFileDlgFilterSaveProjFormat(App.mvEngine.MvAppTitle());
                // The extension is kept only if "*"+extension appears somewhere in the filter
                // text. "movie.txt" becomes "movie.txt.rvl" unless "*.txt" is in the filter. An
                // empty extension is tested separately, because "*" alone would match any filter.
                if (!sDlgFilterList.Contains(sTmpFilter) || extension == "")
                {
                    App.mvEngine.CurrentProject = App.mvEngine.CurrentProject + ".rvl";
                }
                //...save working dir as the lastest...
                if (sNewProjectDir != lastProjFolder)
                {
                    App.mvEngine.SetLastStoreFolder(STORAGE_TYPE.STORAGE_TYPE_PROJ, sNewProjectDir);
                }
                string sProjName = System.IO.Path.GetFileNameWithoutExtension(App.mvEngine.CurrentProject);
                this.Title = App.mvEngine.MvAppTitle() + " - " + sProjName;

                AddProjToMRUList(App.mvEngine.CurrentProject);

                return DoSaveProject();
            }
            return false; // User canceled operation
        }
    #endregion // link to save project


        /// <summary>
        /// Yes runs SaveProject and turns a failed or cancelled save into Cancel. No returns No
        /// without saving. While Windows is ending the session only Yes and No are offered, so the
        /// prompt cannot return Cancel by the user's choice then.
        /// </summary>
        private System.Windows.Forms.DialogResult PromptForSavingProj(bool isExiting) // true: exit app   false: new/load/burn
        {
            string sIfMsg = isExiting ? Properties.Resources.MVMainMsgClosingProjSavePrompt : Properties.Resources.MVMainMsgSharingSavePrompt;

            var result = System.Windows.Forms.MessageBox.Show(this,
                sIfMsg,
                Properties.Resources.MVMainMsgClosingProjSavePromptTitle,
                PowerAwareWindow._bWMEndingSession ? System.Windows.Forms.MessageBoxButtons.YesNo : System.Windows.Forms.MessageBoxButtons.YesNoCancel);
            if (result == System.Windows.Forms.DialogResult.Yes && !SaveProject())
            {
                return System.Windows.Forms.DialogResult.Cancel; // Cancel the auto saving/load project
            }

            return result;
        }

        internal bool LoadProjectFile(string projPath)
        {
            return LoadProjectFile(projPath,true);
        }

        /// <summary>
        /// Returns true without loading when the user cancels the save prompt, or when the path is
        /// already the current project (after a Yes save or with nothing to save). It returns false
        /// only when the engine fails to open the file. bStoreProjDir controls both the stored
        /// folder and the MRU entry.
        /// </summary>
        internal bool LoadProjectFile(string projPath, bool bStoreProjDir)
        {            
            
                StopMV();
                CloseTips();

                System.Windows.Forms.DialogResult prompt_res;
                if (IsProjNeedSave())
                {
                    prompt_res = PromptForSavingProj(false);
                    if (prompt_res == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return true;
                    }
                    else if (prompt_res == System.Windows.Forms.DialogResult.Yes && projPath == App.mvEngine.CurrentProject)
                    {
                        return true;
                    }
                }
                else if (projPath == App.mvEngine.CurrentProject)
                {
                    return true;
                }

                if (bStoreProjDir)
                {
                    // Same folder form as in SaveProjectAs: "D:\Work\clip.rvl" gives "D:\Work\".
                    // The setting is written only when it differs from the stored one.
                    string lastProjFolder = projPath;
                    lastProjFolder = lastProjFolder.Substring(0, lastProjFolder.LastIndexOf(@"\") + 1);
                    
                    String lastProjFolderInCfg = null;
                    App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.STORAGE_TYPE_PROJ, out lastProjFolderInCfg);
                    if (lastProjFolder != lastProjFolderInCfg)
                    {
                        App.mvEngine.SetLastStoreFolder(STORAGE_TYPE.STORAGE_TYPE_PROJ, lastProjFolder);
                    }
                }
                
                if (App.mvEngine.OpenProject(projPath,0))
                {                                       
                    if (bStoreProjDir)
                    {
                        AddProjToMRUList(projPath);
                    }
                    // Old media lists, watermark guides and preview state are cleared only after
                    // the engine has opened the new project. A failed open leaves the current
                    // project's UI as it was.
                    ClearMediaInput();
                    ClearAllWatermarkGuides();
                    MVPreviewState = MV_PREVIEW_STATE.NULL;
                    
                    string sProjName = System.IO.Path.GetFileNameWithoutExtension(projPath);
                    this.Title = App.mvEngine.MvAppTitle() + " - " + sProjName;
                    
                    // The style group is reset to the first entry, so the style lookup in the
                    // timer below searches the list shown for that group.
                    cmbMainStyleGroup.SelectedIndex = 0;
                    
                    ////After App.mvEngine.OpenProject(), the project may not be fully loaded yet.
                    ////At this point, Motion and some of the music tracks info are not loaded/aggr'ed.
                    ////The work around here is to do style loading on a timer (for a cheap 200ms) while giving MEControl a chance to execute Load aggregation.
                    DispatcherTimer setProjStyTimer = new DispatcherTimer();
                    setProjStyTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                    setProjStyTimer.Tick += new EventHandler((object e, EventArgs i) =>
                    {
                        if (App.mvEngine.m_bInitDone)
                        {
                            //...Style then music track...
                            String styleInProjName;
                            App.mvEngine.GetStyleInProj(out styleInProjName);
                            int lStyleCount = listboxStyle.Items.Count;
                            int cnt = 0;
                            setProjStyTimer.Stop();
                            for (cnt = 0; cnt < lStyleCount; cnt++)
                            {
                                Styles style = listboxStyle.Items.GetItemAt(cnt) as Styles;
                                if (style.InternalName == styleInProjName)
                                {
                                    listboxStyle.SelectedIndex = cnt;
                                    listboxStyle.ScrollIntoView(listboxStyle.SelectedItem);
                                    
                                    App.mvEngine.LoadStyleParamsInProj();

                                    return;
                                }
                            }
                        }
                    });
                    setProjStyTimer.Start();

                    //...Aspect Ratio...
                    uint ar = App.mvEngine.GetAspectRatio();
                    // The UI flag is true only when the engine reports aspect ratio value 0.
                    SetAspectRatioToUI(ar == 0u);

                    if (App.mvEngine.IsBasicTheme)
                    {
                        UpdateSyncSoundIncludeUI();
                    }

                    //...media...
                    App.mvEngine.GetSrcCountInProj(out m_lProjVisCount, out m_lProjMusCount);

                    // m_bFileDialogOpened is cleared first so the blocking bar is shown now,
                    // unlike drops made while the open dialog was up.
                    m_bFileDialogOpened = false;
                    SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);

                    m_lCounter = 0;
                    m_lFileCount = m_lProjMusCount + m_lProjVisCount;
                    m_timerState = TIMERSTATE.ADD_PROJ_MEDIA;
                    m_timer.Start();

                    return true;
                }
                else
                {                    
                    // The same resource text is logged and shown, and the caller gets false. The
                    // earlier folder update still stands.
                    Utils.MVLOG(Properties.Resources.MVMainProjCantLoadMsg);
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MVMainProjCantLoadMsg);
                    return false;
                }
        }

        /// <summary>
        /// Thumb generation is stopped before the lists are emptied. Durations and picture count
        /// are reset to zero and the missing-item flag is cleared, so totals start from zero for
        /// the next media added.
        /// </summary>
        private void ClearMediaInput()
        {
            App.mvThumbManager.StopThumbGenerating();
            _visualSourceList.TotalDuration = TimeSpan.FromSeconds(0);
            _visualSourceList.TotalPicture = 0;
            _visualSourceList.CleanAllUp();
            _visualSourceList.HasMissingItem = false;
            _musicList.TotalDuration = TimeSpan.FromSeconds(0);
            _musicList.Clear();
        }

        /// <summary>
        /// Acts only when the key dialog reports success and IsPurchased can be queried. A
        /// purchased status of 1 thanks the user, hides the menu item, updates trial UI for family
        /// 1u, and shows the registration page. Any other status falls back to trial messaging for
        /// SKUs 1, 2 and 4 only.
        /// </summary>
        private void EnterProductKey()
        {
            if (App.mvEngine.RunEnterProductKeyDlg(this))
            {
                int nPurchaseStatus = 0;
                if (!App.mvEngine.IsPurchased(out nPurchaseStatus))
                {
                    return;// no way
                }

                string sMessage = String.Empty;
                if (nPurchaseStatus == 1)
                {
                    #region registered
                    sMessage = Properties.Resources.UpgradeThanksForBuyingFormat(App.mvEngine.MvAppTitle());
                    System.Windows.Forms.MessageBox.Show(sMessage, App.mvEngine.MvAppTitle());
                    
                    menuitemEnterProdKey.Visibility = System.Windows.Visibility.Collapsed;
                    if (App.mvEngine.IsForFamily(1u))
                    {
                        bool bRet = this.UpdateBasicTrialDaysUI();
                        this.UpdateTrialLockOnShareButton(bRet);
                    }

                    #region registration page
                    UpgradeWinForm rgstDlg = new UpgradeWinForm(TYPE_OF_HTML.PRODUCT_REGISTRATION);
                    rgstDlg.SetOwnerForEnterKeyDialog(this);
                    Utils.ShowWinForm(rgstDlg, this);
                    #endregion
                    #endregion
                    return;
                }
                else //if nPurchaseStatus == 0 for trial product does not move forward
                {
                    int nSKU = 0; // SKU variables:xp=0,vista=1,premium=2,family=3, plus =4,basic =5.
                    if (!App.mvEngine.GetSKU(out nSKU))
                    {
                        //no way!
                        return;
                    }

                    if (nSKU == 1 || nSKU == 2 || nSKU == 4) // vista, premium and plus
                    {
                        int totalDays = 0;
                        int daysUsed = -1;
                        int trailType=0;// for message handling.. for trial enter key win 
                        if ( App.mvEngine.GetTrialPeriod(out totalDays, out daysUsed, out trailType))
                        {
                            // trailType 2 reports NumberOfDaysTrial days and trailType 3 reports a
                            // fixed 7 in the same message format. totalDays and daysUsed are not
                            // used for the message.
                            if (trailType == 2)
                            {
                                sMessage = String.Format(Properties.Resources.UpgradeEnjoyDays, this.NumberOfDaysTrial);
                            }
                            else if (trailType == 3)
                            {
                                sMessage = String.Format(Properties.Resources.UpgradeEnjoyDays, 7);
                            }
                            System.Windows.Forms.MessageBox.Show(sMessage, App.mvEngine.MvAppTitle());
                        }
                        return; // purchase type == 0: expired trial
                    }                    
                }
            }
        }

        #region link to menubar - all menu bar options except the main - I added it below
        private void menuitemFile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Each menu handler pauses thumb generation before its action and resumes it after. Thumbs
        /// therefore resume even on paths where the called method leaves them paused, such as a
        /// direct save.
        /// </summary>
        private void menuitemNewProj_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            Utils.MVLOG("NewProject from menu");            

            TryNewProject();
            

            Utils.MVLOG("NewProject from menu - done");

            App.mvThumbManager.ResumeThumbGenerating();

        }
        private void menuitemOpenProj_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            OpenProject();
            App.mvThumbManager.ResumeThumbGenerating();
        }
        private void menuitemSaveProj_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            Utils.MVLOG("SaveProject from menu");
            bool bRet = SaveProject();
            Utils.MVLOG("SaveProject from menu - done, bRet=" + bRet.ToString());

            App.mvThumbManager.ResumeThumbGenerating();

        }
        private void menuitemSaveProjAs_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            Utils.MVLOG("SaveProjectAs from menu");
            bool bRet = SaveProjectAs();
            Utils.MVLOG("SaveProjectAs from menu - done, bRet=" + bRet.ToString());
            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemSaveShare_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();            
            OpenMVShare();
            App.mvThumbManager.ResumeThumbGenerating();
        }

        /// <summary>
        /// m_bExitCancelled is cleared first because Close raises MVMain_Closing synchronously,
        /// which sets it when the close is refused. Thumbs resume only then; if the window really
        /// closes they stay paused.
        /// </summary>
        private void menuitemExit_Click(object sender, RoutedEventArgs e)
        {
            m_bExitCancelled = false;
            App.mvThumbManager.PauseThumbGenerating();            
            this.Close();
            if (m_bExitCancelled)
            {
                App.mvThumbManager.ResumeThumbGenerating();
            }
        }

        private void menuitemEnterProdKey_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();            
            EnterProductKey();
            App.mvThumbManager.ResumeThumbGenerating();
        }

        /// <summary>
        /// Pressing the Help menu pauses thumbs while it is open. Each Help item handler pauses
        /// again and resumes when its action returns.
        /// </summary>
        private void menuitemHelp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
        }

        private void menuitemUsingAP_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            
            App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.WELCOME);
            
            App.mvThumbManager.ResumeThumbGenerating();

        }

        private void menuitemOnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            
            // The engine is asked to open its server address for selector 2u with an empty extra
            // argument. Thumbs are resumed as soon as the call returns.
            App.mvEngine.OpenServerURL(2u, "");
            
            App.mvThumbManager.ResumeThumbGenerating();

        }

        #endregion // interact with menu bar options.
    }
}
