using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Toolbox;
using System.Windows.Threading;

namespace telviVel
{
    public partial class MVPersonalize : Dialog
    {
        private void tabWatermarkConclude()
        {
            // The slider holds transparency, so opacity is its complement; a slider value of 0.25
            // gives opacity 0.75.
            _curWatermarkData.dOpacity = 1.0 - this.sldrLogo1Trans.Value;
            _curWatermarkData.rcTarget = GetNormWatermarkTarget();
            // The crop rectangle is passed as four edges (left, top, right, bottom), while the
            // target is passed as left, top, width and height.
            App.mvEngine.ApplyWatermarkInfo(_curWatermarkData.sFile,
                                            _curWatermarkData.rcCrop.Left,
                                            _curWatermarkData.rcCrop.Top,
                                            _curWatermarkData.rcCrop.Right,
                                            _curWatermarkData.rcCrop.Bottom,
                                            _curWatermarkData.rcTarget.Left,
                                            _curWatermarkData.rcTarget.Top,
                                            _curWatermarkData.rcTarget.Width,
                                            _curWatermarkData.rcTarget.Height,
                                            _curWatermarkData.dOpacity);

            if (_bAllowCopyright)
            {
                // The engine takes flags as 1 or 0 rather than bool.
                _curCopyrightData.nEnabled = (bool)this.chkCopyrightInclude.IsChecked ? 1 : 0;
                _curCopyrightData.txtInfo.sText = this.txtCopyright.Text;
                _curCopyrightData.nTextEffectType =
                    (uint)MapToSDKCopyrightEffect((COPYRIGHT_EFFECT)
                    this.cmbCopyrightAnima.SelectedIndex);
                _curCopyrightData.nUseBgColor = (bool)this.chkCopyrightBkgrd.IsChecked ? 1 : 0;
                _curCopyrightData.dBgOpacity = 1.0 - this.sldrCopyrightBGTrans.Value;
                if (1 == _curCopyrightData.nEnabled)
                    _curCopyrightData.rcTarget = GetNormCopyrightTarget();
            }
            
            App.mvEngine.ApplyCopyrightInfo(_curCopyrightData.nEnabled,
                                            _curCopyrightData.txtInfo.sText,
                                            _curCopyrightData.txtInfo.nFontColor,
                                            _curCopyrightData.txtInfo.sLogFont,
                                            _curCopyrightData.nTextEffectType,
                                            _curCopyrightData.rcTarget,
                                            _curCopyrightData.nUseBgColor,
                                            _curCopyrightData.nBgColor,
                                            _curCopyrightData.dBgOpacity);
        }

        /// <summary>
        /// Loads the settings tab from _origSrcData. A flag equal to exactly 1 selects the "on"
        /// radio of each pair; any other value selects its "Non" partner.
        /// </summary>
        private void tabSettingsInit()
        {
            // Motion is selected first as a default, and the branch below then settles the actual
            // choice.
            this.rdoPersonalSettingsMotion.IsChecked = true;
            if (_origSrcData.nEnableKenBurns == 1)
            {
                this.rdoPersonalSettingsMotion.IsChecked = true;
            }
            else
            {
                this.rdoPersonalSettingsMotionNon.IsChecked = true;
            }

            if (_origSrcData.nEnableVarVideoSpeed == 1)
            {
                this.rdoPersonalSettingsSlowFast.IsChecked = true;
            }
            else
            {
                this.rdoPersonalSettingsSlowFastNon.IsChecked = true;
            }

            if (_origSrcData.nFadeMusic == 1)
            {
                this.rdoPersonalSettingsAudioFade.IsChecked = true;
            }
            else
            {
                this.rdoPersonalSettingsAudioFadeNon.IsChecked = true;
            }

            if (_origSrcData.nEnableZoomfit == 1)
            {
                this.rdoPersonalSettingsZoomfit.IsChecked = true;
            }
            else
            {
                this.rdoPersonalSettingsZoomfitNon.IsChecked = true;
            }

            // The volume sliders are shared with the voice-over tab, and SetupVolumeSliders fills
            // them only on the first call.
            SetupVolumeSliders();
        }

        /// <summary>
        /// Copies the radio choices into _curSrcData in every case, and pushes them to the engine
        /// only when bSetToEngine is true. Only the "on" radio of each pair is read, which relies
        /// on the radio group making "Non" its complement.
        /// </summary>
        private void tabSettingsConclude(bool bSetToEngine)
        {
            _curSrcData.nEnableKenBurns = (bool)this.rdoPersonalSettingsMotion.IsChecked ? 1 : 0;
            _curSrcData.nEnableVarVideoSpeed = (bool)this.rdoPersonalSettingsSlowFast.IsChecked ? 1 : 0;
            _curSrcData.nFadeMusic = (bool)this.rdoPersonalSettingsAudioFade.IsChecked ? 1 : 0;
            _curSrcData.nEnableZoomfit = (bool)this.rdoPersonalSettingsZoomfit.IsChecked ? 1 : 0;

            if (bSetToEngine)
            {
                // The full video-settings set is sent; apart from the four flags set above, every
                // argument is whatever _curSrcData already holds.
                App.mvEngine.SetVideoSettings(_curSrcData.nVideoSeqType,
                        _curSrcData.dblShuffle,
                        _curSrcData.nInterleavePic,
                        _curSrcData.nNoRepeatOrDropPic,
                        _curSrcData.videoSel.nUseStyleDefault,
                        _curSrcData.videoSel.nEnableFace,
                        _curSrcData.videoSel.dblFaceValue,
                        _curSrcData.videoSel.nEnableMotion,
                        _curSrcData.videoSel.dblMotionValue,
                        _curSrcData.videoSel.nEnableBrightness,
                        _curSrcData.videoSel.dblBrightnessValue,
                        _curSrcData.nEnableVarVideoSpeed,
                        _curSrcData.nEnableKenBurns,
                        _curSrcData.nEnableZoomfit);

                // Music fading is sent through a separate audio call, not with the video settings.
                App.mvEngine.SetAudioSetting(_curSrcData.nFadeMusic);
            }
            
        }

        /// <summary>
        /// Reads the basic audio mix from the engine once per dialog and shows it on the four
        /// sliders, keeping the read values as the original mix.
        /// </summary>
        private void SetupVolumeSliders()
        {
            if (!_isVolSlidersSetup)
            {
                App.mvEngine.GetAudioMix((int)MVSTYLE_MIX.MIX_BASIC,
                                        out _curAudiomixData.dMusic,
                                        out _curAudiomixData.dSoundtrack,
                                        out _curAudiomixData.dEffects,
                                        out _curAudiomixData.dVoiceover);
                _origAudiomixData = _curAudiomixData;
                // The slider ValueChanged handlers check _isVolSlidersSetup, which is still false
                // here, so filling the sliders does not echo the values back to the engine.
                this.sldrMusicVolume.Value = _origAudiomixData.dMusic;
                this.sldrSoundTrackVolume.Value = _origAudiomixData.dSoundtrack;
                this.sldrStyleSoundEffectsVolume.Value = _origAudiomixData.dEffects;
                this.sldrVoiceOverVolume.Value = _origAudiomixData.dVoiceover;
                // This flag is set last so that only user changes after this point reach
                // UpdateVolumeSliders.
                _isVolSlidersSetup = true;
            }
        }

        /// <summary>
        /// All four slider handlers do the same thing: they ignore changes until setup is done,
        /// then push the whole mix.
        /// </summary>
        private void sldrMusicVolume_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isVolSlidersSetup)
                return;
            UpdateVolumeSliders();
        }

        private void sldrSoundTrackVolume_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isVolSlidersSetup)
                return;
            UpdateVolumeSliders();
        }
        private void sldrVoiceOverVolume_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isVolSlidersSetup)
                return;
            UpdateVolumeSliders();
        }

        private void sldrStyleSoundEffectsVolume_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isVolSlidersSetup)
                return;
            UpdateVolumeSliders();
        }
        /// <summary>
        /// Reads all four sliders, not just the one that changed, and sends the complete mix. The
        /// resource type is 0 unless the voice-over tab is current, where SDK_AUDIO_VO is passed.
        /// </summary>
        private void UpdateVolumeSliders()
        {
            _curAudiomixData.dMusic = this.sldrMusicVolume.Value;
            _curAudiomixData.dSoundtrack = this.sldrSoundTrackVolume.Value;
            _curAudiomixData.dEffects = this.sldrStyleSoundEffectsVolume.Value;
            _curAudiomixData.dVoiceover = this.sldrVoiceOverVolume.Value;
            uint nResType = 0;
            if (_curTab == PERSONAL_SETTING_TAB.TAB_VOICEOVER)
                nResType = (uint)SDK_AUDIO_RESOURCE.SDK_AUDIO_VO;
            App.mvEngine.SetAudioMix(_curAudiomixData.dMusic,
                                    _curAudiomixData.dSoundtrack,
                                    _curAudiomixData.dEffects,
                                    _curAudiomixData.dVoiceover,
                                    nResType);
        }
        /// <summary>
        /// Prepares the voice-over tab. The grid is disabled when there are no visual sources and
        /// either the preview has no duration or the main window's preview state is NULL. For
        /// example, with a duration of 12.5, no visuals and a main preview state of NULL, the grid
        /// is disabled and the warning shown. With at least one visual source, the grid is always
        /// enabled.
        /// </summary>
        private void tabVoiceOverInit()
        {
            // Only the muted look is reapplied here; an unmuted state is left as it is.
            if (_isAudioMute)
                MuteAudio();

            SetupVolumeSliders();
            App.mvEngine.GetMVForPreviewDuration(out _voiceOverPreviewDuration);
            if ((0 >= _voiceOverPreviewDuration && 0 >= _visualSourceList.Count) ||
                (MV_PREVIEW_STATE.NULL == _mainWindow.MVPreviewState && 0 >= _visualSourceList.Count))
            {
                this.gridVoiceOver.IsEnabled = false;
                tbkVOWarning.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridVoiceOver.IsEnabled = true;
                tbkVOWarning.Visibility = Visibility.Hidden;
            }
            
        }

        /// <summary>
        /// When the preview has no duration there is nothing to confirm, so the engine is not
        /// called; otherwise isAccept is passed to the engine as 1 or 0.
        /// </summary>
        private void tabVoiceOverConclude(bool isAccept)
        {
            App.mvEngine.GetMVForPreviewDuration(out _voiceOverPreviewDuration);
            if (0 >= _voiceOverPreviewDuration)
                return;
            App.mvEngine.ConfirmAllRecords(isAccept ? 1 : 0);
        }

        /// <summary>
        /// The first call hooks the timer events, binds the preview window and goes through
        /// MakeMVForVoiceOver with its media checks. Later calls skip those checks and only remake
        /// the timeline, until ResetVoiceOverControls(false) clears _isVoiceOverPreviewSetup again.
        /// </summary>
        private void SetupVoiceOverPreview()
        {
            if (!_isVoiceOverPreviewSetup)
            {
                Utils.MVLOG("setup preview window");
                _isVoiceOverPreviewSetup = true;
                // Removing each handler before adding it keeps a handler from being attached twice
                // if setup runs again.
                App.mvEngine.evTimerUpdate -= mvEngine_evTimerUpdateVoiceOver;
                App.mvEngine.evTimerUpdate += mvEngine_evTimerUpdateVoiceOver;
                App.mvThumbManager.evTimerUpdate -= mvThumbManager_evTimerUpdate;
                App.mvThumbManager.evTimerUpdate += mvThumbManager_evTimerUpdate;
                App.mvEngine.SetPreviewWndHandle(ctrlhostVoiceOverPreview.Handler);
                App.mvEngine.PreviewWinX = 0;
                App.mvEngine.PreviewWinY = 0;
                // The preview size comes from the host's laid-out ActualWidth and ActualHeight,
                // truncated to int, so the host must already be measured.
                App.mvEngine.PreviewWinW = (int)ctrlhostVoiceOverPreview.ActualWidth;
                App.mvEngine.PreviewWinH = (int)ctrlhostVoiceOverPreview.ActualHeight;
                App.mvEngine.SetupPreviewForVO = true;
                MakeMVForVoiceOver();
            }
            else
            {
                Utils.MVLOG("just make VO timeline");
                // Thumb-manager Progress equal to exactly 2 with CurState IDLE is taken as media
                // fully loaded. Any other value defers making to mvThumbManager_evTimerUpdate
                // through _bLoadBeforeMake.
                if (2 != App.mvThumbManager.Progress || App.mvThumbManager.CurState != ThumbManagerState.IDLE)
                {
                    // Making is deferred: mvThumbManager_evTimerUpdate adds the media and starts
                    // MakeMV once thumb loading reaches 1.0.
                    SetupBlockingProgressBar(telviVel.Properties.Resources.MVMainMsgLoadingMedia);
                    _bLoadBeforeMake = true;
                }
                else
                {
                    _bLoadBeforeMake = false;
                    SetupBlockingProgressBar(telviVel.Properties.Resources.MVRTLMsgAnalysingMedia);

                    // Visuals and music must be added before MakeMV. PlayAfterMake is set so the
                    // engine goes on to play, which leads to the PLAYING_VOICEOVER ticks.
                    App.mvEngine.AddMVVisual(_visualSourceList);
                    App.mvEngine.AddMVMusic(_musicList);
                    App.mvEngine.PlayAfterMake = true;
                    App.mvEngine.MakeMV(true, true, true);
                }
            }
            Utils.MVLOG("-done");
        }

        /// <summary>
        /// Once Progress reaches 1.0 or more, starts a deferred make a single time and clears the
        /// flag so later ticks do nothing. Below 1.0 it updates the loading bar or, if the user
        /// cancelled, removes the bar and resets the preview state so the next play starts setup
        /// again.
        /// </summary>
        private void mvThumbManager_evTimerUpdate()
        {
            // Ticks can arrive before the source list exists; such ticks are ignored.
            if (_visualSourceList == null)
                return;
            if (App.mvThumbManager.Progress >= 1.0)
            {
                if (_bLoadBeforeMake)
                {
                    _prgbarPersonal.SetProgressLabel(telviVel.Properties.Resources.MVRTLMsgAnalysingMedia);
                    App.mvEngine.AddMVVisual(_visualSourceList);
                    App.mvEngine.AddMVMusic(_musicList);
                    App.mvEngine.PlayAfterMake = true;
                    App.mvEngine.MakeMV(true, true, true);
                    // The flag is cleared so that later ticks at full progress do not start a
                    // second make.
                    _bLoadBeforeMake = false;
                }
                return;
            }
            if (_bLoadBeforeMake)
            {
                if (!_prgbarPersonal.IsCancelled)
                {
                    _prgbarPersonal.SetProgressBarValue(App.mvThumbManager.Progress);
                }
                else
                {
                    gridPersonalize.Children.Remove(_prgbarPersonal);
                    _voiceOverPreviewState = MV_PREVIEW_STATE.NULL;
                }
            }
        }

        /// <summary>
        /// Checks run in order: the media limit, at least one visual (a message is shown when there
        /// are none), and supported media; any failure stops here without making. The load-or-make
        /// branch that follows is the same as the later-call branch in SetupVoiceOverPreview.
        /// </summary>
        private void MakeMVForVoiceOver()
        {
            if (_mainWindow.ExceedMediaLimit(true, true, true))
                return;
            if (0 == _visualSourceList.Count)
            {
                MessageBox.Show(telviVel.Properties.Resources.MVMainMsgVisualNeeded);
                return;
            }

            if (!_mainWindow.CheckUnsupportedSourceMedia())
            {
                return;
            }

            // This uses the same readiness test as SetupVoiceOverPreview, with the same deferral
            // through _bLoadBeforeMake.
            if (2 != App.mvThumbManager.Progress || App.mvThumbManager.CurState != ThumbManagerState.IDLE)
            {
                SetupBlockingProgressBar(telviVel.Properties.Resources.MVMainMsgLoadingMedia);
                _bLoadBeforeMake = true;
            }
            else
            {
                _bLoadBeforeMake = false;
                SetupBlockingProgressBar(telviVel.Properties.Resources.MVRTLMsgAnalysingMedia);

                App.mvEngine.AddMVVisual(_visualSourceList);
                App.mvEngine.AddMVMusic(_musicList);
                App.mvEngine.PlayAfterMake = true;
                App.mvEngine.MakeMV(true, true, true);
            }
        }

        private void SetupBlockingProgressBar(string sLabel)
        {
            SetupBlockingProgressBar(sLabel, false);
        }

        /// <summary>
        /// Builds a fresh blocking bar on every call. It spans every row and column of
        /// gridPersonalize and has z-index 2, so it covers the dialog. The top margin is 200 when
        /// centred, otherwise 340.
        /// </summary>
        private void SetupBlockingProgressBar(string sLabel, bool bCentre)
        {
            // Only the field is cleared here; removing an earlier bar from the grid is left to the
            // cancel, error and playback paths.
            if (_prgbarPersonal != null)
                _prgbarPersonal = null;

            int nTop = bCentre ? 200 : 340;

            _prgbarPersonal = new BlockingProgressBar();
            _prgbarPersonal.DialogMargin = new Thickness(0, nTop, 0, 0);
            Grid.SetColumnSpan(_prgbarPersonal, gridPersonalize.ColumnDefinitions.Count);
            Grid.SetRowSpan(_prgbarPersonal, gridPersonalize.RowDefinitions.Count);
            gridPersonalize.Children.Add(_prgbarPersonal);
            Canvas.SetZIndex(_prgbarPersonal, 2);
            _prgbarPersonal.SetProgressLabel(sLabel);
        }


        /// <summary>
        /// True only while the dialog is loaded and the voice-over tab is the current tab.
        /// </summary>
        public bool IsAtVoiceover()
        {
            return (this.IsLoaded && (PERSONAL_SETTING_TAB.TAB_VOICEOVER ==
                CurrentTab));
        }

        /// <summary>
        /// Marks the bar cancelled and removes it at once, then resets the preview state to NULL.
        /// The next ANALYZING_MEDIA tick sees IsCancelled and calls CancelAnalyzeMedia on the
        /// engine.
        /// </summary>
        public void CancelVoiceoverMediaAnalysis()
        {
            if (_prgbarPersonal != null)
            {
                _prgbarPersonal.IsCancelled = true;
                gridPersonalize.Children.Remove(_prgbarPersonal);
                _prgbarPersonal.SetProgressBarValue(App.mvEngine.MainUIProgress);
            }
            _voiceOverPreviewState = MV_PREVIEW_STATE.NULL;
        }

        /// <summary>
        /// Drives the voice-over tab from engine timer ticks, with the behaviour chosen by the
        /// engine state passed in. The analysis and making states assume that _prgbarPersonal was
        /// created by SetupBlockingProgressBar before the make.
        /// </summary>
        private void mvEngine_evTimerUpdateVoiceOver(ENGINE_STATE nState)
        {
            switch (nState)
            {
                case ENGINE_STATE.ANALYZING_MEDIA:
                    // Cancellation is checked on every analysis tick; a cancelled bar stops the
                    // analysis and resets the tab's controls.
                    if (_prgbarPersonal.IsCancelled)
                    {
                        App.mvEngine.CancelAnalyzeMedia();
                        gridPersonalize.Children.Remove(_prgbarPersonal);
                        _voiceOverPreviewState = MV_PREVIEW_STATE.NULL;
                        ResetVoiceOverControls(false);
                    }
                    else
                    {
                        // Once analysis is running, the loading phase is over, so a deferred make
                        // is no longer pending.
                        if (_bLoadBeforeMake)
                            _bLoadBeforeMake = false;
                    }
                    // The bar value is updated even after a cancel, although the bar is no longer
                    // in the grid.
                    _prgbarPersonal.SetProgressBarValue(App.mvEngine.MainUIProgress);
                    break;
                // Analysis failed: the preview is reset and the failed media paths are listed.
                // Answering Yes removes the failed items from the visual list by ID and tries the
                // make again.
                case ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS:
                    {
                        gridPersonalize.Children.Remove(_prgbarPersonal);
                        _voiceOverPreviewState = MV_PREVIEW_STATE.NULL;
                        ResetVoiceOverControls(false);
                        uint failedAnalysisMediaCount = App.mvEngine.FailedAnalysisMediaCount;
                        uint failedMediaIndex = 0;
                        int nFailedID = 0;
                        string sFailedMediaPath;
                        int nFailedType;
                        // The message is the localized text, a blank line, and then one failed
                        // path per line.
                        string sMsg = telviVel.Properties.Resources.MVMainFailedAnalyzingMediaMsg;
                        sMsg += "\n";
                        for (failedMediaIndex = 0; failedMediaIndex < failedAnalysisMediaCount; ++failedMediaIndex)
                        {
                            App.mvEngine.GetFailedAnalysisMedia(failedMediaIndex, out nFailedID, out sFailedMediaPath, out nFailedType);
                            sMsg += "\n";
                            sMsg += sFailedMediaPath;
                        }
                        MessageBoxResult result = MessageBox.Show(sMsg, telviVel.Properties.Resources.MVRTLMsgAnalysingMedia, MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            for (failedMediaIndex = 0; failedMediaIndex < failedAnalysisMediaCount; ++failedMediaIndex)
                            {
                                // The failed media are fetched again because the first loop kept
                                // only the path text, not the IDs.
                                App.mvEngine.GetFailedAnalysisMedia(failedMediaIndex, out nFailedID, out sFailedMediaPath, out nFailedType);
                                int j = 0;
                                {
                                    for (j = 0; j < _visualSourceList.Count; ++j)
                                    {
                                        VisualSource mediaSrc = _visualSourceList[j];
                                        // Failed media are matched to visual sources by ID, not by
                                        // path.
                                        if (mediaSrc.ID == nFailedID)
                                        {
                                            _visualSourceList.Remove(mediaSrc);
                                        }
                                    }
                                }
                            }
                            // The retry goes back through every check, so if removal leaves no
                            // visuals, the visual-needed message is shown instead of a make.
                            MakeMVForVoiceOver();
                        }
                    }
                    break;
                // On the first playing tick, the state switches to PLAYING and the pause icon is
                // shown. Every tick then updates the position, advances recording and handles the
                // end of playback.
                case ENGINE_STATE.PLAYING_VOICEOVER:
                    if (_voiceOverPreviewState != MV_PREVIEW_STATE.PLAYING)
                    {
                        PreventXPPowerManagement = true;
                        _voiceOverPreviewState = MV_PREVIEW_STATE.PLAYING;
                        pathVoiceOverPlay.Data = (Geometry)Application.Current.Resources["VideoPauseGeometry"];
                        btnVoiceOverPlay.ToolTip = telviVel.Properties.Resources.MVGeneralBtnPause;
                    }
                    double currentPos;
                    App.mvEngine.GetPreviewPosVO(out currentPos);

                    // The blocking bar is removed only once the position has moved past 0, that
                    // is, once playback has visibly begun.
                    if (gridPersonalize.Children.Contains(_prgbarPersonal) && currentPos > 0)
                    {
                        _prgbarPersonal.SetProgressBarIndeterminate(false);
                        gridPersonalize.Children.Remove(_prgbarPersonal);
                    }

                    // While the user drags the thumb or a seek is flagged, the tick does not
                    // overwrite the slider, so it does not fight the user. The seek flag is
                    // cleared, so the next tick resumes updating.
                    if (this.sldrVoiceOver.Thumb.IsMouseCaptured ||
                        this.sldrVoiceOver.IsSeeking)
                    {
                        sldrVoiceOver.IsSeeking = false;
                    }
                    else
                    {
                        UpdateDurationDisplay(currentPos);
                        sldrVoiceOver.Value = currentPos;
                    }
                    // Recording steps happen on these ticks: START runs StartRecording, RECORDING
                    // extends the bar through Recording, and STOP runs StopRecording.
                    switch (_voiceOverRecordingState)
                    {
                        case VO_RECORD_STATE.START:
                        {
                            StartRecording();
                            break;
                        }
                        case VO_RECORD_STATE.RECORDING:
                        {
                            Recording();
                            break;
                        }
                        case VO_RECORD_STATE.STOP:
                        {
                            StopRecording();
                            break;
                        }
                        default:
                            break;
                    }
                    // At the end of the preview, an active recording is flagged to stop and
                    // StopRecording runs in this same tick, before the preview is marked stopped.
                    if (App.mvEngine.PreviewStopped)
                    {
                        if (_voiceOverRecordingState == VO_RECORD_STATE.RECORDING)
                        {
                            StopRecord();
                            StopRecording();
                        }
                        StopVoiceOverPreview();
                    }
                    break;

                // Making the timeline: at full progress, the bar switches to buffering, the slider
                // range is set to the preview duration, segment bounds are loaded and the controls
                // are enabled. Before that, the bar shows an indeterminate making label.
                case ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY:
                    if (App.mvEngine.MainUIProgress >= 1.0)
                    {
                        _prgbarPersonal.SetProgressLabel(telviVel.Properties.Resources.MVMainPreviewBuffering);
                        // Cancel is disabled in both branches of the making stage.
                        _prgbarPersonal.EnableCancelBtn(false);
                        App.mvEngine.GetMVForPreviewDuration(out _voiceOverPreviewDuration);
                        // The slider range uses the same units as the preview position, which
                        // UpdateDurationDisplay treats as seconds.
                        sldrVoiceOver.Maximum = _voiceOverPreviewDuration;
                        LoadSegmentBoundary();
                        UpdateControlVoiceOver();
                        ResetVoiceOverControls(true);
                    }
                    else
                    {
                        if (_prgbarPersonal != null)
                        {
                            _prgbarPersonal.SetProgressLabel(telviVel.Properties.Resources.MVRTLMsgMakingTalmedor);
                            _prgbarPersonal.EnableCancelBtn(false);
                            _prgbarPersonal.SetProgressBarIndeterminate(true);
                        }
                        
                    }
                    break;

                case ENGINE_STATE.ANALYZING_MEDIA_FOR_SAVE:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds _dcSegBoundList from the engine on every call; a count of 0 gives an empty
        /// collection.
        /// </summary>
        private void LoadSegmentBoundary()
        {
            uint nSegBoundCount;
            App.mvEngine.GetTLSegBoundCount(out nSegBoundCount);
            _dcSegBoundList = new DoubleCollection();
            for (uint i = 0; i < nSegBoundCount; ++i)
            {
                double dBound;
                App.mvEngine.GetTLSegBoundInfo(i, out dBound);
                _dcSegBoundList.Add(dBound);
            }
        }

        /// <summary>
        /// With true, enables the transport and shows the preview host. With false, it also resets
        /// both state machines, the undo and redo buttons, the play and record visuals and the
        /// slider.
        /// </summary>
        private void ResetVoiceOverControls(bool isEnabled)
        {
            this.btnVoiceOverForward.IsEnabled = isEnabled;
            this.btnVoiceOverBack.IsEnabled = isEnabled;
            this.sldrVoiceOver.IsEnabled = isEnabled;
            ShowPreviewHostWnd(ctrlhostVoiceOverPreview, isEnabled);
            if (!isEnabled)
            {
                _voiceOverPreviewState = MV_PREVIEW_STATE.NULL;
                _voiceOverRecordingState = VO_RECORD_STATE.NULL;
                this.btnVoiceOverUndo.IsEnabled = false;
                this.btnVoiceOverRedo.IsEnabled = false;
                pathVoiceOverPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                btnVoiceOverPlay.ToolTip = telviVel.Properties.Resources.MVGeneralBtnPlay;
                tbkRecord.Text = telviVel.Properties.Resources.MVPersonalizeBtnStartRecord;
                ellipseStartRecord.Visibility = Visibility.Visible;
                rectStopRecord.Visibility = Visibility.Collapsed;
                sldrVoiceOver.Value = 0;
                // Clearing this flag makes the next SetupVoiceOverPreview take its first-time
                // path, re-hooking the events and re-checking the media.
                _isVoiceOverPreviewSetup = false;
            }
        }

        private void UpdateDurationDisplay(double currentPos)
        {
            // The position is in seconds; for example, 75.5 becomes a TimeSpan of 1 minute 15.5
            // seconds before formatting.
            TimeSpan ts = TimeSpan.FromSeconds(currentPos);
            lblVODuration.Content = Utils.FormatDuration(ts);
        }

        /// <summary>
        /// Only the flag, icon and tooltip change in these mute helpers; the engine is not called.
        /// </summary>
        private void ToggleAudio()
        {
            if (_isAudioMute)
            {
                UnmuteAudio();
            }
            else
            {
                MuteAudio();
            }
        }

        private void UnmuteAudio()
        {
            _isAudioMute = false;
            ImageBrush imgVolumeBrush = (ImageBrush)Application.Current.Resources["VolumeBrush"];
            iconVolumeControl.Background = imgVolumeBrush;
            btnMainTransportMuteAudio.ToolTip = telviVel.Properties.Resources.MVGeneralBtnMute;
        }

        private void MuteAudio()
        {
            _isAudioMute = true;
            ImageBrush imgVolumeMuteBrush = (ImageBrush)Application.Current.Resources["VolumeMuteBrush"];
            iconVolumeControl.Background = imgVolumeMuteBrush;
            btnMainTransportMuteAudio.ToolTip = telviVel.Properties.Resources.MVGeneralBtnUnmute;
        }

        /// <summary>
        /// An exact value of 0 mutes; any other value, however small, unmutes.
        /// </summary>
        private void AdjustAudio(System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue == 0)
            {
                MuteAudio();
            }
            else
            {
                UnmuteAudio();
            }
        }

        /// <summary>
        /// NULL starts the full preview setup, PLAYING pauses, and PAUSED or STOPPED resumes play;
        /// any other state is ignored.
        /// </summary>
        private void PlayPausePreview()
        {
            switch (_voiceOverPreviewState)
            {
                case MV_PREVIEW_STATE.NULL:
                    {
                        // perform open
                        SetupVoiceOverPreview();
                    }
                    break;
                case MV_PREVIEW_STATE.PLAYING:
                    {
                        PauseVoiceOverPreview();
                    }
                    break;
                case MV_PREVIEW_STATE.PAUSED:
                case MV_PREVIEW_STATE.STOPPED:
                    {
                        PlayVoiceOverPreview();
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Has an effect only while playing, so a repeated pause does nothing.
        /// </summary>
        private void PauseVoiceOverPreview()
        {
            if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
            {
                App.mvEngine.PausePreviewVO();
                _voiceOverPreviewState = MV_PREVIEW_STATE.PAUSED;
                pathVoiceOverPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                btnVoiceOverPlay.ToolTip = telviVel.Properties.Resources.MVGeneralBtnPlay;
            }
        }

        /// <summary>
        /// Resumes only from PAUSED or STOPPED, and sets PreventXPPowerManagement as the playing
        /// tick does.
        /// </summary>
        private void PlayVoiceOverPreview()
        {
            if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED || _voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
            {
                App.mvEngine.PlayPreviewVO();
                PreventXPPowerManagement = true;
                _voiceOverPreviewState = MV_PREVIEW_STATE.PLAYING;
                pathVoiceOverPlay.Data = (Geometry)Application.Current.Resources["VideoPauseGeometry"];
                btnVoiceOverPlay.ToolTip = telviVel.Properties.Resources.MVGeneralBtnPause;
            }
        }

        /// <summary>
        /// Changes only the state and UI, with no engine call; an active recording is flagged as
        /// STOP for the tick handler to finish.
        /// </summary>
        internal void StopVoiceOverPreview()
        {
            if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED || _voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING )
            {
                _voiceOverPreviewState = MV_PREVIEW_STATE.STOPPED;
                pathVoiceOverPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                btnVoiceOverPlay.ToolTip = telviVel.Properties.Resources.MVGeneralBtnPlay;
                sldrVoiceOver.Value = 0;
                if (_voiceOverRecordingState == VO_RECORD_STATE.RECORDING) 
                {
                    StopRecord();
                }
            }
        }

        /// <summary>
        /// Hard stop: stops and shuts down a playing preview, cancels an active recording at the
        /// engine, and resets the controls, so the next play runs the full setup.
        /// </summary>
        public void StopVO()
        {
            StopVoiceOverPreviewForPowerSaver();
            if (_voiceOverRecordingState == VO_RECORD_STATE.RECORDING)
            {
                StopRecordForPowerSaver();
            }
            ResetVoiceOverControls(false);
        }

        /// <summary>
        /// Acts only on a PLAYING preview; a paused preview is left as it is here and is only reset
        /// by ResetVoiceOverControls in StopVO.
        /// </summary>
        private void StopVoiceOverPreviewForPowerSaver()
        {
            if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
            {
                _voiceOverPreviewState = MV_PREVIEW_STATE.STOPPED;
                pathVoiceOverPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                btnVoiceOverPlay.ToolTip = telviVel.Properties.Resources.MVGeneralBtnPlay;
                sldrVoiceOver.Value = 0;
                App.mvEngine.StopPreviewVO();
                App.mvEngine.ShutdownPreviewVO();
            }
        }

        /// <summary>
        /// Undoes the lockout applied by StartRecording, cancels the record at the engine, drops
        /// the temporary bar and clears _bTabVoiceOverVisited.
        /// </summary>
        private void StopRecordForPowerSaver()
        {
            _bTabVoiceOverVisited = false;

            _voiceOverRecordingState = VO_RECORD_STATE.NULL;
            tbkRecord.Text = telviVel.Properties.Resources.MVPersonalizeBtnStartRecord;
            ellipseStartRecord.Visibility = Visibility.Visible;
            rectStopRecord.Visibility = Visibility.Collapsed;
            sldrVoiceOver.Thumb.IsEnabled = true;
            sldrVoiceOver.IsMoveToPointEnabled = true;
            this.btnVoiceOverBack.IsEnabled = true;
            this.btnVoiceOverForward.IsEnabled = true;
            this.btnVoiceOverPlay.IsEnabled = true;
            this.tabCredits.IsEnabled = true;
            this.tabTitle.IsEnabled = true;
            this.tabSettings.IsEnabled = true;
            this.tabDuration.IsEnabled = true;
            this.tabWatermark.IsEnabled = true;
            App.mvEngine.CancelRecord();
            sldrVoiceOver.RemoveTempBar();
            UpdateControlVoiceOver();
        }

        /// <summary>
        /// With no preview yet, arms recording and builds the preview, so recording starts on the
        /// first playing tick. With a preview, a NULL record state arms recording and either starts
        /// at once while playing or resumes playback, and RECORDING asks to stop. Other record
        /// states are ignored.
        /// </summary>
        private void ToggleRecord()
        {
            if (_voiceOverPreviewState == MV_PREVIEW_STATE.NULL)
            {
                StartRecord();
                SetupVoiceOverPreview();
            }
            else
            {
                switch (_voiceOverRecordingState)
                {
                    case VO_RECORD_STATE.NULL:
                        {
                            StartRecord();
                            if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
                            {
                                StartRecording();
                            }
                            if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED || _voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
                            {
                                PlayVoiceOverPreview();
                            }
                            break;
                        }
                    case VO_RECORD_STATE.RECORDING:
                        {
                            StopRecord();
                            break;
                        }
                    default:
                        break;
                }
                
            }
        }

        private void StartRecord()
        {
            _voiceOverRecordingState = VO_RECORD_STATE.START;
        }

        /// <summary>
        /// Runs only from START and passes through STARTING while the UI is locked, so a repeated
        /// call does nothing. The slider, transport, undo, redo and the other tabs are disabled,
        /// but btnRecord stays enabled so the user can stop.
        /// </summary>
        private void StartRecording()
        {
            if (_voiceOverRecordingState != VO_RECORD_STATE.START)
                return;
            _voiceOverRecordingState = VO_RECORD_STATE.STARTING;
            
            PreventXPPowerManagement = true;
            tbkRecord.Text = telviVel.Properties.Resources.MVPersonalizeBtnStopRecord;
            ellipseStartRecord.Visibility = Visibility.Collapsed;
            rectStopRecord.Visibility = Visibility.Visible;
            sldrVoiceOver.Thumb.IsEnabled = false;
            sldrVoiceOver.IsMoveToPointEnabled = false;
            this.btnVoiceOverBack.IsEnabled = false;
            this.btnVoiceOverForward.IsEnabled = false;
            this.btnVoiceOverRedo.IsEnabled = false;
            this.btnVoiceOverUndo.IsEnabled = false;
            this.btnVoiceOverPlay.IsEnabled = false;
            this.tabCredits.IsEnabled = false;
            this.tabTitle.IsEnabled = false;
            this.tabSettings.IsEnabled = false;
            this.tabDuration.IsEnabled = false;
            this.tabWatermark.IsEnabled = false;
            Brush newFill = (Brush)FindResource("CommonVoiceOverBrush");

            double start, end;
            App.mvEngine.GetPreviewPosVO(out start);
            // The tiny end offset gives the temporary bar a width above zero; Recording then
            // stretches it on each tick.
            end = start + 0.000001;
            sldrVoiceOver.CreateTempBar(start, end, MagicMomentBarType.VoiceOver, newFill);
            App.mvEngine.StartRecord();
            _voiceOverRecordingState = VO_RECORD_STATE.RECORDING;
            btnRecord.IsEnabled = true;
        }

        /// <summary>
        /// Extends the temporary recording bar to the current preview position on each playing
        /// tick.
        /// </summary>
        private void Recording()
        {
            double position;
            App.mvEngine.GetPreviewPosVO(out position);
            sldrVoiceOver.UpdateTempBar(position);
        }

        /// <summary>
        /// Only sets the request; the next PLAYING_VOICEOVER tick calls StopRecording.
        /// </summary>
        private void StopRecord()
        {
            _voiceOverRecordingState = VO_RECORD_STATE.STOP;
        }
    }
}
