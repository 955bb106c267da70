/*
 * Reacts to periodic timer ticks from the engine and the thumbnail manager, and keeps the main
 * window in step with what they report. The engine tick switches on the reported state. Depending
 * on that state it advances video splitting, finishes startup loading, reports failed analysis,
 * completes a make, syncs playback sliders, or reports make errors. The thumbnail tick finishes
 * the work that was waiting for thumbnails: a make when m_bLoadBeforeMake is set, or a save, and
 * possibly a new project, when m_bLoadBeforeSaveProj is set. The remaining helpers cover purchase,
 * registration and shortcut prompts, buffering display, folder scanning, decoding images from
 * native buffers, and sizing the left grid column against its frame parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using System.Windows.Threading;
using System.Runtime.InteropServices;
using Toolbox;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using System.Diagnostics;

namespace telviVel
{
    public partial class MVMain : PowerAwareWindow
    {
        /// <summary>
        /// Called on each engine timer tick with the engine's current state. Most branches read
        /// progress or flags from App.mvEngine and update controls. Several branches stop the
        /// engine timer or restore the main UI when their work ends, so no later tick repeats that
        /// work. States without a case fall to the default branch and do nothing.
        /// </summary>
        internal void mvEngine_evTimerUpdate(ENGINE_STATE nState)
        {
            switch (nState)
            {
                // While idle, only the main progress display is refreshed.
                case ENGINE_STATE.IDLE:
                    UpdateMainProgress();
                    break;
                // Splitting is driven one step per tick. SplitVidByShotBound returns -1 when
                // nothing is left to split, and otherwise returns how many pieces it advanced.
                case ENGINE_STATE.SPLITTING_VID_BY_SHOTS:
                    {
                        //update progress bar
                        string text = string.Format(telviVel.Properties.Resources.MVVideoDialogMsgSplitPercent, App.mvEngine.MainUIProgress.ToString("P0"));
                        // The label and the bar both show the engine's MainUIProgress. The label
                        // formats it with "P0", so 0.42 shows as "42 %" or the culture's
                        // equivalent.
                        m_blkProgBar.SetProgressLabel(text);
                        m_blkProgBar.SetProgressBarValue(App.mvEngine.MainUIProgress);
                        // A progress of exactly 0 marks the first tick of a split session. The
                        // first split uses the source video itself, not the cache.
                        if (App.mvEngine.MainUIProgress == 0)
                        {
                            // this is a new session
                            int retProceed = this.SplitVidByShotBound(App.mvEngine._vidForSplit);
                            // A successful first split moves _splitIndex forward by the count
                            // returned and ends this tick. Later ticks continue from the cache.
                            if (retProceed != -1)
                            {
                                App.mvEngine._splitIndex += retProceed;
                                return;
                            }
                            else
                            {
                                // When the first split returns -1, _splitIndex is set to
                                // _splitTotal, which marks the session as complete. Control then
                                // falls through to the cache check below.
                                App.mvEngine._splitIndex = App.mvEngine._splitTotal;
                            }
                        }
                        // Each later tick splits the next part from _vsSplitCache until the call
                        // returns -1. A cancelled progress dialog or a null cache ends the session
                        // at once.
                        if (!m_blkProgBar.IsCancelled && App.mvEngine._vsSplitCache != null)
                        {
                            int retProceed = this.SplitVidByShotBound(App.mvEngine._vsSplitCache);
                            // The progress bar is closed and the splitting timer stopped only when
                            // the cache reports nothing left. Otherwise the next tick continues.
                            if (retProceed == -1)
                            {
                                CloseProgressBar();
                                App.mvEngine.StopVideoSplittingTimer();
                            }
                        }
                        else
                        {
                            // A cancel, or a missing cache, closes the dialog and stops the timer
                            // here instead.
                            CloseProgressBar();
                            App.mvEngine.StopVideoSplittingTimer();
                        }
                    }
                    break;
                // The purchase check runs only when IsForWhom(47u) holds or ForWhom equals
                // "Netbook". In every other case the code goes straight to menu setup and addon
                // import.
                case ENGINE_STATE.LOADING_ADDON_IMPORT:
                    {
                        // The flag is computed once here. It is used both for the purchase gate
                        // and for the menu display below.
                        bool bIsForHP = App.mvEngine.IsForWhom(47u);
                        if (bIsForHP || App.mvEngine.ForWhom == "Netbook")
                        {
                            // IsPurchased writes 1 for a purchased copy. Any other value leads to
                            // the unpurchased handling.
                            int isPurchased = 0;
                            App.mvEngine.IsPurchased(out isPurchased);
                            if (isPurchased != 1)
                            {
                                // HandleUnpurchased decides through bExit whether the window must
                                // close.
                                bool bExit = false;
                                HandleUnpurchased(out bExit);
                                if (bExit)
                                {
                                    // Closing breaks out before HandleHPMenuDisplay and
                                    // InitImportAddon, so an exiting window never imports addons.
                                    this.Close();
                                    break;
                                }
                            }
                            else
                            {
                                // A purchased copy hides the menu item for entering a product key.
                                menuitemEnterProdKey.Visibility = Visibility.Collapsed;
                            }
                        }

                        // Menu items are adjusted before the addon import starts.
                        HandleHPMenuDisplay(bIsForHP);

                        InitImportAddon();
                    }
                    break;
                // Style groups are enumerated when the engine reaches this loading stage.
                case ENGINE_STATE.LOADING_STYLE:
                    EnumStylesGroup();
                    break;
                // Export addons loading is the last startup stage. Tips, crash recovery, the
                // command-line project and the update check all run from here.
                case ENGINE_STATE.LOADING_ADDON_EXPORT:
                    App.mvEngine.UpdateUnsupportedFormat();
                    // The tips are shown only when _nLaunchCount is exactly 2, so other launch
                    // counts skip them.
                    if (_nLaunchCount == 2)
                    {
                        ShowBizIntelliTips();
                    }
                    Utils.MVLOG("Application loaded complete");
                    // Recovery runs before the command-line project so a recovered crash project
                    // wins; the command-line file loads only when no crash project was recovered.
                    // The recovery prompt is asked here: it is modal, and asked earlier the start
                    // ticks would run under it and load before the answer.
                    DetectAutoRecovery();
                    DoAutoRecovery();
                    // An empty StartupProjPath means no project was given on the command line.
                    if (StartupProjPath != "" && !_bRecoverCrashProj)
                    {
                        Utils.MVLOG("Load project specified in command-line");
                        LoadProjectFile(StartupProjPath);
                        Utils.MVLOG("Load project specified in command-line - done");
                    }
                    // The trial lock on the share button is refreshed only for family 1u. It uses
                    // the trial-days value that UpdateBasicTrialDaysUI returns.
                    if (App.mvEngine.IsForFamily(1u))
                    {
                        UpdateTrialLockOnShareButton(UpdateBasicTrialDaysUI());
                    }
                    // The update check at start: the user chooses first when the engine asks for
                    // it, then a due check runs while checks are enabled.
                    int nCallinDue, nCallinNotify, nCallinEnabled;
                    App.mvEngine.IsCallinDue(out nCallinDue, out nCallinNotify, out nCallinEnabled);
                    // When the engine asks for the user's choice, that choice replaces the
                    // engine's enabled flag for this start.
                    if (nCallinNotify != 0)
                    {
                        uint nPref = GetCallinUserPreference();
                        App.mvEngine.SetCallinPreference(nPref);
                        // Any preference other than MVCALLIN_PERMISSION_DISABLE counts as enabled.
                        // For example, choosing disable sets nCallinEnabled to 0, so a due check
                        // is skipped.
                        nCallinEnabled = (nPref != (uint)mvLifeSaver.CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_DISABLE) ? 1 : 0;
                    }
                    // The check runs only when it is both due and enabled.
                    if (nCallinDue != 0 && nCallinEnabled != 0)
                    {
                        DoCallinNow(false);
                    }
                    break;
                // Analysis failed for some media. The progress controls are hidden first, so they
                // do not stay visible under the message box.
                case ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS:
                    btnCancelAnalyse.Visibility = Visibility.Hidden;
                    prgbarMVProgress.Visibility = Visibility.Hidden;
                    this.lblMainPreviewProgress.Content = "";

                    // The count is read once, and both loops below use the same index range, 0 to
                    // count - 1.
                    uint count = App.mvEngine.FailedAnalysisMediaCount;
                    uint i;
                    // The message starts with the resource text and a blank line. Each failed file
                    // name then follows on its own line.
                    string sampledMediaDisplay = telviVel.Properties.Resources.MVMainFailedAnalyzingMediaMsg;
                    sampledMediaDisplay = sampledMediaDisplay + "\n";
                    for (i = 0; i < count; i++)
                    {
                        int nmediaid = 0;
                        string sMediaFileName;
                        int nErrHR;
                        App.mvEngine.GetFailedAnalysisMedia(i, out nmediaid, out sMediaFileName, out nErrHR);

                        sampledMediaDisplay = sampledMediaDisplay + "\n";
                        sampledMediaDisplay = sampledMediaDisplay + sMediaFileName;
                    }

                    // Yes means continue without the failed media. No means abandon the make.
                    Forms::DialogResult results = Forms::MessageBox.Show(sampledMediaDisplay, telviVel.Properties.Resources.MVRTLMsgAnalysingMedia, Forms::MessageBoxButtons.YesNo);
                    if (results == Forms::DialogResult.Yes)
                    {
                        // Failed entries are fetched again by index, this time to match their
                        // media IDs against the visual source list.
                        for (i = 0; i < count; i++)
                        {
                            int nmediaid = 0;
                            string sMediaFileName;
                            int nErrHR;
                            App.mvEngine.GetFailedAnalysisMedia(i, out nmediaid, out sMediaFileName, out nErrHR);

                            // Each matching VisualSource is removed by its ID.
                            for (int j = 0; j < _visualSourceList.Count; j++)
                            {
                                VisualSource vs = _visualSourceList[j];
                                if (vs.ID == nmediaid)
                                {
                                    _visualSourceList.Remove(vs);
                                }
                            }
                        }

                        // If any sources remain, they are handed to the engine again and a new
                        // timeline is made for play.
                        if (_visualSourceList.Count > 0)
                        {
                            // The engine receives the pruned list before its timer is stopped and
                            // the timeline is rebuilt.
                            App.mvEngine.AddMVVisual(_visualSourceList);

                            // reset the timers
                            App.mvEngine.TimerStop();

                            App.mvEngine.MakeTLForPlay();
                        }
                        else
                        {
                            // With every source removed, nothing is left to make, so the timer
                            // stops and the UI returns to editing.
                            App.mvEngine.TimerStop();
                            RestorePreviewAndEnableMainUI();
                        }
                    }
                    else
                    {
                        // Declining stops the engine timer and restores the preview and main UI,
                        // with no media removed.
                        App.mvEngine.TimerStop();
                        RestorePreviewAndEnableMainUI();
                    }

                    break;

                // During analysis, progress is shown and the cancel button is visible. Editing is
                // disabled until analysis ends.
                case ENGINE_STATE.ANALYZING_MEDIA:
                    UpdateMainProgress();
                    // Enable cancel btn
                    this.btnCancelAnalyse.Visibility = Visibility.Visible;
                    prgbarMVProgress.Visibility = Visibility.Visible;
                    // False disables the main UI, so edits cannot change the sources while they
                    // are analysed.
                    EnableMainUIForMake(false);
                    DisplayAnalysisPanel();
                    break;
                // Making runs with an indeterminate bar and no cancel button. Completion is
                // detected when MainUIProgress reaches 1.0.
                case ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY:
                    {
                        // The bar is indeterminate because only the engine's progress text is
                        // shown during a make.
                        prgbarMVProgress.IsIndeterminate = true;
                        this.lblMainPreviewProgress.Content = App.mvEngine.MainUIProgressText;
                        EnableMainUIForMake(false);
                        DisplayAnalysisPanel();
                        prgbarMVProgress.Visibility = Visibility.Visible;
                        this.btnCancelAnalyse.Visibility = Visibility.Hidden;

                        // Progress of 1.0 or more means the make finished. Earlier ticks only
                        // refresh the label.
                        if (App.mvEngine.MainUIProgress >= 1.0)
                        {
                            // bNeedTimer asks for a delayed refresh of the transport button after
                            // the make.
                            bool bNeedTimer = false;
                            // play only when engine want play
                            if (App.mvEngine.PlayAfterMake)
                            {
                                // Auto-play sets the preview state to PLAYING and shows the
                                // preview host. It then updates the transport button with both
                                // arguments false.
                                this.m_MVPreviewState = MV_PREVIEW_STATE.PLAYING;
                                this.ctrlhostMVPreview.Visibility = Visibility.Visible;
                                UpdateTransportPlayBtn(false, false);
                            }
                            else if (App.mvEngine.PosAfterMake > 0.0)
                            {
                                // A positive PosAfterMake keeps the preview host visible and
                                // schedules the delayed button refresh.
                                this.ctrlhostMVPreview.Visibility = Visibility.Visible;
                                bNeedTimer = true;
                            }
                            else
                            {
                                // Without auto-play or a stored position, the earlier preview
                                // state decides. STOPPED schedules the refresh and hides the
                                // preview. PAUSED only hides the preview. Any other state changes
                                // nothing here.
                                switch (m_MVPreviewState)
                                {
                                    case MV_PREVIEW_STATE.STOPPED:
                                        bNeedTimer = true;  // update the pos slider
                                        this.ctrlhostMVPreview.Visibility = Visibility.Hidden;
                                        break;
                                    case MV_PREVIEW_STATE.PAUSED:
                                        this.ctrlhostMVPreview.Visibility = Visibility.Hidden;
                                        break;
                                }
                            }

                            // A one-shot DispatcherTimer delays the transport update by 200 ms on
                            // the UI thread.
                            if (bNeedTimer)
                            {
                                System.Windows.Threading.DispatcherTimer oTimer = new System.Windows.Threading.DispatcherTimer();
                                oTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                                oTimer.Tick += delegate(object s, EventArgs a)
                                {
                                    // The timer stops on its first tick, so the update runs
                                    // exactly once.
                                    oTimer.Stop();
                                    UpdateTransportPlayBtn(true, false);
                                };
                                oTimer.Start();

                            }

                            // The progress bar and label are cleared whatever branch was taken
                            // above.
                            prgbarMVProgress.Visibility = Visibility.Hidden;
                            this.lblMainPreviewProgress.Content = "";

                            // Post-make tips are skipped for the netbook and basic themes.
                            if (!App.mvEngine.IsNetbookTheme && !App.mvEngine.IsBasicTheme)
                            {
                                ShowPostMakeTips();
                            }

                            // Each completed make caches a project for auto-recovery.
                            CacheAutoRecoverProject();

                            // Only unabled UI for edit when preview end, Otherwise disabled it
                            if (this.m_MVPreviewState == MV_PREVIEW_STATE.PLAYING)
                            {
                                EnableMainUIForMake(false);
                                sldrMainTransportSlider.IsEnabled = true;
                            }
                            else
                            {
                                RestorePreviewAndEnableMainUI(true);
                                sldrMainTransportSlider.IsEnabled = true;
                            }
                        }
                    }
                    break;
                case ENGINE_STATE.LAUNCH_ADDON_TAB:
                    this.LaunchAddonTab();
                    break;
                case ENGINE_STATE.PLAYING_TALMEDOR:
                    {
                        // The first playing tick switches the preview state to PLAYING and updates
                        // the transport button.
                        if (this.m_MVPreviewState != MV_PREVIEW_STATE.PLAYING)
                        {
                            this.m_MVPreviewState = MV_PREVIEW_STATE.PLAYING;
                            UpdateTransportPlayBtn(false, false);
                        }

                        // A pending full-screen request is consumed once. The flag is cleared
                        // before entering full screen, so the request does not repeat on the next
                        // tick.
                        if (_isSetFullScreen == true)
                        {
                            _isSetFullScreen = false;
                            BeginFullScreen();

                            // If the preview is paused after entering full screen, the rest of
                            // this tick is skipped.
                            if (this.m_MVPreviewState == MV_PREVIEW_STATE.PAUSED)
                            {
                                return;
                            }
                        }

                        // The engine's preview position drives buffering detection, both sliders
                        // and the duration display.
                        double curPos = 0.0;
                        App.mvEngine.GetPreviewPos(out curPos);

                        // A position of 0 is treated as buffering. See CheckForBuffering.
                        CheckForBuffering(curPos);
                        // The full-screen transport slider is updated only while full screen is
                        // active and its transport exists.
                        if (_isFullScreen == true && _mFullScrTransport != null)
                        {
                            if (_mFullScrTransport.sldrTransport.Thumb.IsMouseCaptured || _mFullScrTransport.sldrTransport.IsSeeking == true)
                            {
                                // if user is pressing mouse on thumb, we are not updating

                                // this is both posible when always on-top building becomes foreground and user would like 
                                // to drag the bar. When user releases the mouse button, his left over mouse event will be 
                                // passed on to our thumb. This makes it thinking that it is being dragged. As we need the
                                // the thumb to respons the drag drop, this minor correction is done to revert this abnormal
                                // resume.
                                _mFullScrTransport.sldrTransport.IsSeeking = false;
                            }
                            else
                            {
                                // Setting the slider value and the duration display from curPos
                                // keeps the full-screen transport in step with the engine.
                                _mFullScrTransport.sldrTransport.Value = curPos;
                                UpdateDurationDisplay(curPos);
                            }
                        }
                        // The main slider follows the same rule. A captured thumb or a seek in
                        // progress skips the update for this tick and clears IsSeeking.
                        if (sldrMainTransportSlider.Thumb.IsMouseCaptured || sldrMainTransportSlider.IsSeeking == true)
                        {
                            // if user is pressing mouse on thumb, we are not updating

                            // this is both posible when always on-top building becomes foreground and user would like 
                            // to drag the bar. When user releases the mouse button, his left over mouse event will be 
                            // passed on to our thumb. This makes it thinking that it is being dragged. As we need the
                            // the thumb to respons the drag drop, this minor correction is done to revert this abnormal
                            // resume.
                            sldrMainTransportSlider.IsSeeking = false;
                        }
                        else
                        {
                            // Otherwise the main slider and the duration text follow the engine
                            // position.
                            sldrMainTransportSlider.Value = curPos;
                            UpdateDurationDisplay(curPos);
                        }

                        // Update current pos image
                        HighlightThumbnails();

                        // When the engine reports that the preview stopped, playback is stopped
                        // and thumbnail highlighting is cleared. This runs after the highlight
                        // update, so the last highlight does not remain.
                        if (App.mvEngine.PreviewStopped == true)
                        {
                            StopMV();

                            ClearHighlightThumbnails();
                        }
                    }
                    break;
                // While source music plays, only the music duration display is refreshed.
                case ENGINE_STATE.PLAYING_SOURCE_MUS:
                    this.UpdateMusicDurDisplay();
                    break;

                // This state covers analysis of a video before it is split. Completion is detected
                // when MainUIProgress reaches 1.0.
                case ENGINE_STATE.ANALYZING_HX:
                    // On completion m_timer stops and m_timerState returns to NORMAL, so this
                    // branch does not run again.
                    if (App.mvEngine.MainUIProgress >= 1.0)
                    {
                        m_timer.Stop();
                        m_timerState = TIMERSTATE.NORMAL;
                        // Without a video waiting to be split, completion only stops the timer.
                        if (this._vidForSplit != null)
                        {
                            //everything done, close the progress bar
                            _vidForSplit.IsAnalysed = true;
                            CloseProgressBar();
                            //only now the source is ready to split
                            App.mvEngine.LoadShotBoundary(this._vidForSplit);
                            // Shot boundaries are loaded first, because CanSplit is read only
                            // after LoadShotBoundary has run.
                            if (this._vidForSplit.CanSplit)
                            {
                                // _bMultiSplit selects splitting at every shot through
                                // StartSplitVidByShots, with _bReady2Split set. Otherwise a single
                                // split is made at _singleSplitLoc.
                                if (_bMultiSplit)
                                {
                                    App.mvEngine._bReady2Split = true;
                                    this.StartSplitVidByShots(_vidForSplit);
                                }
                                else
                                {
                                    this.SplitVidByLoc(this._vidForSplit, this._singleSplitLoc);
                                }
                            }
                            else
                            {
                                // A video that cannot be split gets a message box instead of a
                                // split.
                                CloseProgressBar();
                                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgCantAutoSplit);
                            }
                        }
                    }
                    else
                    {
                        // Before completion, a cancelled dialog cancels the engine analysis and
                        // closes the dialog.
                        if (m_blkProgBar.IsCancelled)
                        {
                            //cancel analysing
                            App.mvEngine.CancelAnalyseHXVid();
                            CloseProgressBar();
                        }
                        else
                        {
                            // Otherwise the dialog shows the progress both as a bar value and as a
                            // formatted percentage.
                            m_blkProgBar.SetProgressBarValue(App.mvEngine.MainUIProgress);
                            string text = telviVel.Properties.Resources.MVVideoDialogMsgAnalysingPercentFormat(App.mvEngine.MainUIProgress.ToString("P0"));
                            m_blkProgBar.SetProgressLabel(text);
                        }
                    }
                    break;
                // The make-error states below show a titled message where a resource text exists,
                // and return the UI to editing.
                case ENGINE_STATE.ERR_MAKE_LIMITED_VISUAL:
                    System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMakingErrLimitedMedia, telviVel.Properties.Resources.MVMainMakingErrTitle);
                    RestorePreviewAndEnableMainUI();
                    break;
                // An internal make error shows its message and restores the preview and main UI.
                case ENGINE_STATE.ERR_MAKE_INTERNAL_ERROR:
                    System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMakingErrInternalErr, telviVel.Properties.Resources.MVMainMakingErrTitle);
                    RestorePreviewAndEnableMainUI();
                    break;
                // A missing file during a make also triggers a scan of the sources for missing
                // files.
                case ENGINE_STATE.ERR_MAKE_FILE_NOTFOUND:
                    System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgFileMissingDuringMake, telviVel.Properties.Resources.MVMainMakingErrTitle);
                    RestorePreviewAndEnableMainUI();
                    // The scan runs after the UI is restored, so its own prompts appear over an
                    // enabled window.
                    this.CheckSourcesForMissing();
                    break;
                // No message box for this error; the restored UI is followed by a session check
                // for missing files with flag value 24u.
                case ENGINE_STATE.ERR_MAKE_TC_BGIMG_MISSING:
                    RestorePreviewAndEnableMainUI();
                    // The flag value 24u is passed to the session check unchanged.
                    this.CheckMissingFilesInSession(24u);
                    break;
                case ENGINE_STATE.ERR_MAKE_WATERMARK_IMAGE_MISSING:
                    RestorePreviewAndEnableMainUI();
                    // The same session check runs with flag value 64u for a missing watermark
                    // image.
                    this.CheckMissingFilesInSession(64u);
                    break;
                // A missing voice-over shows its message and restores the UI, with no file check.
                case ENGINE_STATE.ERR_MAKE_VO_MISSING:
                    System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgVOMissingDuringMake, telviVel.Properties.Resources.MVMainMakingErrTitle);
                    RestorePreviewAndEnableMainUI();
                    break;
                // A file missing during play only restores the preview and main UI.
                case ENGINE_STATE.ERR_PLAYINGMV_FILEMISSING:
                    RestorePreviewAndEnableMainUI();
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Called on each thumbnail manager tick. The pending flags decide what happens when
        /// Progress reaches 1.0. Before that, progress is only shown.
        /// </summary>
        public void mvThumbManager_evTimerUpdate()
        {
            // With no visual source list there is nothing to load, so the tick is ignored.
            if (this._visualSourceList == null)
            {
                return;
            }

            // Progress of 1.0 or more means thumbnails are ready.
            if (App.mvThumbManager.Progress >= 1.0)
            {
                // The make path is checked first. If both pending flags were set, only the make
                // runs on this tick.
                if (m_bLoadBeforeMake)
                {
                    prgbarMVProgress.Visibility = Visibility.Hidden;
                    prgbarMVProgress.Value = 0;
                    this.btnCancelAnalyse.Visibility = Visibility.Hidden;
                    this.lblMainPreviewProgress.Content = "";

                    // CheckUnsupportedMedia gates the make. When it returns false, the pending
                    // make is dropped and editing is re-enabled.
                    if (this.CheckUnsupportedMedia())
                    {
                        if (!this._curStyle.IsUsed)
                        {
                            this._curStyle.IsUsed = true;
                        }

                        if (this._curStyle.RunPreview)
                        {
                            this._curStyle.RunPreview = false;
                        }

                        // Visuals and music are passed to the engine before MakeMV, so the make
                        // uses the current lists.
                        App.mvEngine.AddMVVisual(this._visualSourceList);

                        App.mvEngine.AddMVMusic(this._musicList);

                        // PlayAfterMake makes the MAKING_TALMEDOR_FOR_PLAY state start playback
                        // once the make completes.
                        App.mvEngine.PlayAfterMake = true;
                        // Which part left should be analysed can be check in SDK
                        App.mvEngine.MakeMV(true, true);

                        // The flag is cleared after MakeMV, so the next tick does not start a
                        // second make.
                        m_bLoadBeforeMake = false;
                    }
                    else
                    {
                        // The flag is also cleared when the make is declined, and the main UI is
                        // enabled again.
                        m_bLoadBeforeMake = false;
                        this.EnableMainUIForMake(true);
                    }
                }
                else if (m_bLoadBeforeSaveProj)
                {
                    // The save path closes its progress dialog only if one exists.
                    if(m_blkProgBar != null)
                        CloseProgressBar();

                    // The project is saved with the current visual and music lists.
                    App.mvEngine.SaveProject(this._visualSourceList, this._musicList, false, false);

                    m_bLoadBeforeSaveProj = false;

                    // A save requested ahead of a new project is followed by NewProject, and then
                    // both chained flags are cleared.
                    if (this.m_bLoadSaveBeforeNewProj == true)
                    {
                        this.NewProject();
                        this.m_bLoadSaveBeforeNewProj = false;
                    }

                }
                else
                {
                    // With nothing pending, completed thumbnails may show the wide-video tip. The
                    // tip shows at most once, because ShowWideVideoTip clears _firstTimeWideVid.
                    ShowWideVideoTip();
                }
            }
            else
            {
                // Before completion, the active pending operation shows thumbnail progress on its
                // own bar.
                if (m_bLoadBeforeMake)
                {
                    // A pending make shows progress on the main preview bar.
                    prgbarMVProgress.Value = App.mvThumbManager.Progress;
                }
                else if (m_bLoadBeforeSaveProj)
                {
                    // A pending save uses the dialog instead, and only when one exists.
                    if (m_blkProgBar != null)
                    {
                        m_blkProgBar.SetProgressBarValue(App.mvThumbManager.Progress);
                        // Cancelling the dialog clears both the save and the new-project flags, so
                        // neither runs when thumbnails finish.
                        if (m_blkProgBar.IsCancelled)
                        {
                            this.CloseProgressBar();
                            m_bLoadBeforeSaveProj = false;
                            m_bLoadSaveBeforeNewProj = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a one-time tip when wide video is added to a project at exactly a 4:3 aspect
        /// ratio.
        /// </summary>
        private void ShowWideVideoTip()
        {
            // The ratio is compared for exact equality with 4/3 as a double. A computed ratio that
            // differs in the last bit would not match.
            if (this.AspectRatio == 1.3333333333333333 &&
                _firstTimeWideVid &&
                _visualSourceList.HasWideVideo)
            {
                tbkTipsTitle.Text = "";
                tbkTips.Text = telviVel.Properties.Resources.MVMainTooltipFirstWideVideo;
                txtblkhyplnkTipsMore.Text = "";
                ShowTips();
                _firstTimeWideVid = false;
            }
        }

        /// <summary>
        /// For the build that IsForWhom(47u) selects, the free-registration item stays visible
        /// while the ask-again value is nonzero. Other builds hide both the quick tour and the
        /// free-registration items.
        /// </summary>
        private void HandleHPMenuDisplay(bool bIsForHP)
        {
            if (bIsForHP)
            {
                // A value of 0 from GetAskForRegAgain hides the free-registration item.
                uint ulAskAgainData = 0;
                App.mvEngine.GetAskForRegAgain(out ulAskAgainData);
                if (ulAskAgainData == 0)
                {
                    this.menuitemFreeRegistration.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Other builds never show the quick tour or free registration.
                this.menuitemQuickTour.Visibility = Visibility.Collapsed;
                this.menuitemFreeRegistration.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the upgrade form, then decides from the SKU whether the application must exit.
        /// bExit is true only for SKU 4 with a fit-locked form, or SKU 1 without lifted limits.
        /// </summary>
        private void HandleUnpurchased(out bool bExit)
        {
            // The form is shown before the SKU is read, so its outcome, such as IsFitLocked, is
            // known by the time of the checks below.
            UpgradeWinForm frm = new UpgradeWinForm(TYPE_OF_HTML.NORMAL);
            frm.SetOwnerForEnterKeyDialog(this);
            Utils.ShowWinForm(frm, this);
            // bExit starts as false. Any SKU other than 4, 1 or 2 leaves it false.
            bExit = false;

            int sku = 0;
            App.mvEngine.GetSKU(out sku);
            // For SKU 4, a fit-locked form marks the trial as not started and requests exit.
            if (sku == 4)
            {
                if (frm.IsFitLocked())
                {
                    this._bTrialNotStarted = true;
                    bExit = true;
                }
            }
            else if (sku == 1)
            {
                // For SKU 1, IsLimitsLifted writing 0 marks the trial as not started and requests
                // exit.
                int ret = 0;
                App.mvEngine.IsLimitsLifted(out ret);
                if (ret == 0)
                {
                    this._bTrialNotStarted = true;
                    bExit = true;
                }
            }
            else if (sku == 2)
            {
                // SKU 2 never requests exit. If limits are not lifted and the trial state is 1, it
                // shows a not-activated message instead.
                int ret = 0;
                App.mvEngine.IsLimitsLifted(out ret);
                if (ret == 0)
                {
                    int trialUsed = 0;
                    int trialLasts = 0;
                    int trialState = 0;
                    App.mvEngine.GetTrialPeriod(out trialUsed, out trialLasts, out trialState);
                    // Only trialState is used here. trialUsed and trialLasts are read but not
                    // examined.
                    if (trialState == 1)
                    {
                        // Builds that IsForWhom(4u) selects skip this message.
                        if (!App.mvEngine.IsForWhom(4u))
                        {
                            string title = telviVel.Properties.Resources.MVHPTrialNotActivated;
                            System.Windows.Forms.MessageBox.Show(title, App.mvEngine.MvAppTitle(), System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Offers the shortcut dialog once. It is shown only when no shortcut exists and the stored
        /// ask value is 0.
        /// </summary>
        private void HandleShortcutCreation()
        {
            int exist = 0;
            App.mvEngine.ShortcutAlreadyExist(out exist);
            if (exist == 0)
            {
                uint ulShortcut = 0;
                App.mvEngine.GetAskForCreateShortcut(out ulShortcut);
                // A stored value of 0 means the dialog has not been offered yet.
                if (ulShortcut == 0)
                {
                    MVAddShortcut dlg = new MVAddShortcut();
                    dlg.Owner = this;
                    dlg.ShowDialog();
                    // The pre-increment stores 1 after the dialog closes, so later starts skip the
                    // dialog whatever the user chose.
                    App.mvEngine.SetAskForCreateShortcut(++ulShortcut);
                }
            }
        }

        /// <summary>
        /// Shows the registration form when the stored state asks for it. It then writes a new
        /// ask-again value from the form's flags. Later checks overwrite earlier ones, so the
        /// register flag wins over register-later, and no flag at all stores 0.
        /// </summary>
        private void HandleUserRegistration()
        {
            // The bool return and the stored value are combined differently for each build below.
            uint ulAskAgainData = 0;
            bool bRegister = App.mvEngine.GetAskForRegAgain(out ulAskAgainData);

            bool bAsk = false;
            // For builds that IsForWhom(10u) selects, the form shows when GetAskForRegAgain
            // returns false or the stored value is exactly 1.
            if (App.mvEngine.IsForWhom(10u))
            {
                bAsk = !bRegister || (ulAskAgainData == 1);
            }
            else
            {
                // For other builds, the form shows only when the call returns true and the stored
                // value is nonzero. For example, true with 0 means never ask again.
                bAsk = bRegister && (ulAskAgainData != 0);
            }

            if (bAsk)
            {
                UpgradeWinForm regForm = new UpgradeWinForm(TYPE_OF_HTML.PRODUCT_REGISTRATION);
                regForm.SetOwnerForEnterKeyDialog(this);
                Utils.ShowWinForm(regForm, this);
                // Don't-ask-again stores 0.
                if (regForm.GetDontAskAgainFlag())
                {
                    App.mvEngine.SetAskForRegAgain(0);
                }

                // Register-later decrements the stored value for builds that IsForWhom(16u, 3u)
                // selects, for example 3 becomes 2. Other builds store 1, so the form shows again
                // on a later start.
                if (regForm.GetRegisterLaterFlag())
                {
                    if (App.mvEngine.IsForWhom(16u, 3u))
                    {
                        App.mvEngine.SetAskForRegAgain(--ulAskAgainData);
                    }
                    else
                    {
                        App.mvEngine.SetAskForRegAgain(1);
                    }
                }

                // Registering stores 0, overriding any register-later value written just above.
                if (regForm.GetRegisterFlag())
                {
                    App.mvEngine.SetAskForRegAgain(0);
                }

                // Closing the form without any flag also stores 0, so the prompt is not repeated.
                if (!regForm.GetDontAskAgainFlag() && !regForm.GetRegisterLaterFlag() && !regForm.GetRegisterFlag())
                {
                    App.mvEngine.SetAskForRegAgain(0);
                }
            }
        }

        /// <summary>
        /// Uses the preview position to toggle a buffering display. Exactly 0 counts as buffering;
        /// a positive value ends it, and a negative value changes nothing.
        /// </summary>
        private void CheckForBuffering(double curPos)
        {
            // At position 0 the buffering state is entered only when the label is empty. This
            // check keeps the UI from being reset on every tick, and a null Content is left alone.
            if (curPos == 0)
            {
                if (lblMainPreviewProgress.Content != null && lblMainPreviewProgress.Content.ToString().Equals(""))
                {
                    lblMainPreviewProgress.Content = telviVel.Properties.Resources.MVMainPreviewBuffering;
                    prgbarMVProgress.IsIndeterminate = true;
                    EnableMainUIForMake(false);
                    prgbarMVProgress.Visibility = Visibility.Visible;
                    this.btnCancelAnalyse.Visibility = Visibility.Hidden;
                }
                return;
            }
            else if (curPos > 0)
            {
                // Once playback moves, a non-empty label is cleared and the bar leaves
                // indeterminate mode.
                if (lblMainPreviewProgress.Content != null && !lblMainPreviewProgress.Content.ToString().Equals(""))
                {
                    lblMainPreviewProgress.Content = "";
                    prgbarMVProgress.IsIndeterminate = false;
                    prgbarMVProgress.Visibility = Visibility.Hidden;
                }

                // Only unabled UI for edit when preview end, Otherwise disabled it
                RestorePreviewAndEnableMainUI(true);
            }
        }

        // Loot directory
        private void LootDirectory(string file)
        {
            // Adds a folder's subfolders, then its files, to the media queue. A failed listing
            // shows the error and sets m_lCounter to m_lFileCount before returning.
            string[] dirs;
            try
            {
                dirs = System.IO.Directory.GetDirectories(file);
            }
            catch (Exception ex)
            {
                Forms.MessageBox.Show(ex.Message);
                m_lCounter = m_lFileCount;

                return;
            }

            int lenFiles = 0;
            // Process Directorys
            lenFiles = dirs.GetLength(0);
            // Subfolders are queued before files. If AppendMediaInQueue returns false, the files
            // of this folder are not listed at all.
            if (lenFiles > 0)
            {
                if (!AppendMediaInQueue(dirs))
                {
                    return;
                }
            }

            string[] files;
            try
            {
                // Process Files
                files = System.IO.Directory.GetFiles(file);
            }
            catch (Exception ex)
            {
                Forms.MessageBox.Show(ex.Message);
                m_lCounter = m_lFileCount;

                return;
            }

            // Files are appended last, and the result of this append is not checked.
            lenFiles = files.GetLength(0);
            if (lenFiles > 0)
            {
                AppendMediaInQueue(files);
            }
        }

        /// <summary>
        /// Checks whether a folder holds a file with the given name, ignoring case. If the folder
        /// cannot be listed, the error is shown and the method returns false.
        /// </summary>
        private bool IsFileInDirectory(string sFolder, string sMissingFile)
        {
            string[] files;
            try
            {
                files = System.IO.Directory.GetFiles(sFolder);
            }
            catch (Exception ex)
            {
                Forms.MessageBox.Show(ex.Message);

                return false;
            }

            int lenFiles = 0;
            lenFiles = files.GetLength(0);
            if (lenFiles > 0)
            {
                foreach (string file in files)
                {
                    // The name is the text after the last backslash. A path without a backslash
                    // gives LastIndexOf -1, so the whole string is used.
                    string sFileName = file.Substring((file.LastIndexOf("\\") + 1), file.Length - file.LastIndexOf("\\") - 1);
                    // Both names are lowercased before comparing, so "C:\\media\\Clip.AVI" matches
                    // "clip.avi".
                    if (sFileName.ToLower() == sMissingFile.ToLower())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes an image from size bytes at the native address buf. It returns null for size 0
        /// or when decoding throws.
        /// </summary>
        BitmapImage BmpFromBuffer(uint buf, uint size)
        {
            // A zero size yields null without touching the pointer.
            if (size == 0)
                return null;

            IntPtr bufPtr = new IntPtr(buf);
            int nLen = (int)size;
            Byte[] bufM = new Byte[nLen];
            // The bytes are copied into a managed array first, so the bitmap does not depend on
            // the native memory after the copy.
            Marshal.Copy(bufPtr, bufM, 0, nLen);

            // The stream wraps the copied array and becomes the bitmap's StreamSource.
            MemoryStream ms = new MemoryStream(bufM);

            BitmapImage bitmap = new BitmapImage();
            try
            {
                // BeginInit, StreamSource and EndInit must run in this order; decoding happens at
                // EndInit.
                bitmap.BeginInit();
                bitmap.StreamSource = ms;
                bitmap.EndInit();
            }
            catch (Exception)
            {
                // Any decoding exception becomes a null result, so callers must handle null.
                return null;
            }

            return bitmap;
        }

        /// <summary>
        /// Measures a frame part's horizontal width, including margins. A Panel sums its visible
        /// children. Any other FrameworkElement uses its own width. Anything else gives 0.
        /// </summary>
        private double GetMVMainFramePartWidth(object part)
        {
            // Get ActualWidth
            double horizontalWidth = 0;

            // Spanel
            Panel p = part as Panel;
            // For a Panel, only children whose Visibility is Visible count; Hidden and Collapsed
            // children are ignored.
            if (p != null)
            {
                UIElementCollection uiItems = p.Children;
                FrameworkElement fe = null;

                int count = uiItems.Count;
                for (int i = 0; i < count; i++)
                {
                    fe = uiItems[i] as FrameworkElement;
                    // Each visible child adds its ActualWidth plus its left and right margins. For
                    // example, children of 100 and 50 with margins of 5 on each side give 170.
                    if (fe != null && fe.Visibility == Visibility.Visible)
                    {
                        horizontalWidth += fe.ActualWidth;
                        horizontalWidth += fe.Margin.Left + fe.Margin.Right;
                    }
                }
            }
            else // border
            {
                // A non-panel part adds its own margins in the same way.
                FrameworkElement fe = part as FrameworkElement;
                if (fe != null)
                {
                    horizontalWidth = fe.ActualWidth;
                    horizontalWidth += fe.Margin.Left + fe.Margin.Right;
                }
            }


            // Widths are ActualWidth values, so a part not yet laid out contributes 0.
            return horizontalWidth;
        }

        /// <summary>
        /// Called on a size change. It widens the left grid column when it is narrower than its
        /// frame content needs. Otherwise it restores the default column proportions when the left
        /// column falls below its default share.
        /// </summary>
        private void ResizeLeftColumnPanelToBestFit(SizeChangedEventArgs e)
        {
            // Resize the Left Column width
            double headerActualWidth = 0;
            // Set default border width
            double border = ((double)Application.Current.Resources["MainUIFrameBorderSize"]);
            // for main frame? no header!
            if (frameMainMusic.Header != null)
            {
                // The music frame header gives the starting width when it exists.
                headerActualWidth = GetMVMainFramePartWidth(frameMainMusic.Header);
            }

            // The netbook and basic themes take the wider of the music header and the style
            // header. The default theme adds the style footer width to the music header width
            // instead.
            double topActual;
            // BASIC & NETBOOK main frame has no header
            if (App.mvEngine.IsNetbookTheme || App.mvEngine.IsBasicTheme)
            {
                // The style header counts only when it is wider than the music header.
                if (frameMainStyle.Header != null)
                {
                    topActual = GetMVMainFramePartWidth(frameMainStyle.Header);
                    if (topActual > headerActualWidth)
                    {
                        headerActualWidth = topActual;
                    }
                }
                // Both layouts add a border on each side, using the MainUIFrameBorderSize
                // resource.
                headerActualWidth += 2 * border;
            }
            else
            {
                // The default theme adds the style footer width to the header width instead of
                // taking the maximum.
                if (frameMainStyle.Footer != null)
                {
                    headerActualWidth += GetMVMainFramePartWidth(frameMainStyle.Footer);
                }

                // After the two borders, the default theme also adds the MainUIFrameSlopeWidth
                // resource.
                headerActualWidth += 2 * border;

                // One more slope width in default theme
                headerActualWidth += ((double)Application.Current.Resources["MainUIFrameSlopeWidth"]);
            }

            // Column 1 is the left panel and column 3 is the right one.
            ColumnDefinition cdWest = gridMain.ColumnDefinitions[1];
            ColumnDefinition cdEast = gridMain.ColumnDefinitions[3];

            // Get default sizes in resource.xaml
            GridLength lWestWidth = (GridLength)Application.Current.Resources["MainUILeftPanelWidth"];
            // The defaults come from application resources. Their Value is compared as a ratio
            // below.
            GridLength lEastWidth = (GridLength)Application.Current.Resources["MainUIRightPanelWidth"];

            // defined in resouce.xaml

            double verticalMoveDelta;
            // A negative delta means the window is shrinking.
            verticalMoveDelta = e.NewSize.Width - e.PreviousSize.Width;

            // Left Column width now must be above the maxium width of left & right side.
            if (cdWest.ActualWidth < headerActualWidth || (cdWest.ActualWidth == headerActualWidth && verticalMoveDelta < 0))
            {
                // A left column narrower than needed is pinned to the needed pixel width, and the
                // right column takes the rest. An exact fit stays pinned while the window shrinks.
                cdWest.Width = new GridLength(headerActualWidth, GridUnitType.Pixel);
                cdEast.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // default
                if ((((double)(cdWest.ActualWidth) / (double)(cdEast.ActualWidth))) < (lWestWidth.Value / lEastWidth.Value))
                {
                    // If the left-to-right ratio falls below the default ratio, both defaults are
                    // restored. For example, 200/800 = 0.25 against defaults of 1 and 3 (0.333)
                    // resets the widths.
                    cdWest.Width = lWestWidth;
                    cdEast.Width = lEastWidth;
                }
            }
        }
    }
}
