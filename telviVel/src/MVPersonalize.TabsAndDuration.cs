/*
 * Reads the engine's video, audio-fade, duration, title and credits settings into working copies
 * and keeps a second copy of each as the originals. It builds each tab the first time it is shown,
 * and finishes the Duration, Settings and Watermark tabs when they are left. On OK it writes the
 * working copies back to the engine. On Cancel, or when the close box is used, it writes the
 * originals back instead. The per-tab visited flags are the state shared by every step, and they
 * decide what is built, concluded, committed or restored. The Duration tab part maps three radio
 * buttons to the engine's DurationCategory and builds each category's sub-tab once. It turns two
 * localized phrases in its description text into hyperlinks.
 */
using Microsoft.Win32;
using telviVel.Properties;
using mvAppSDKLib;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Documents;
using WMPLib;
using Toolbox;
using MessageBox = System.Windows.MessageBox;
using System.Resources;

namespace telviVel
{
    public partial class MVPersonalize : Dialog
    {
        #region Initialization

        /// <summary>
        /// Fills the _cur structs from the engine and then sets each _orig struct to what was just
        /// read. The _orig values are what RestoreSettings sends back on Cancel, and what the
        /// Duration tab reads when it first sets its controls.
        /// </summary>
        private void InitData()
        {
            // Starting values set before GetVideoSettings fills the same fields through its out
            // parameters.
            _curSrcData.nVideoSeqType = 0;
            _curSrcData.nNoRepeatOrDropPic = 0;
            _curSrcData.videoSel.nUseStyleDefault = 1;  // AI default is Mixed mode
            _curSrcData.videoSel.nEnableFace = 0;
            _curSrcData.videoSel.nEnableMotion = 0;
            _curSrcData.videoSel.nEnableBrightness = 0;
            _curSrcData.videoSel.dblFaceValue = 0.5;
            _curSrcData.videoSel.dblMotionValue = 0.5;
            _curSrcData.videoSel.dblBrightnessValue = 0.5;
            _curSrcData.nEnableVarVideoSpeed = 0;
            _curSrcData.nEnableKenBurns = 1;
            _curSrcData.nEnableZoomfit = 0;
            // The 14 out arguments come in a fixed order. SetVideoSettings in ConfirmSettings,
            // RestoreSettings and tabDurationConclude passes the same fields in the same order, so
            // adding a field means changing all four calls together.
            App.mvEngine.GetVideoSettings(out _curSrcData.nVideoSeqType,
                                          out _curSrcData.dblShuffle,
                                          out _curSrcData.nInterleavePic,
                                          out _curSrcData.nNoRepeatOrDropPic,
                                          out _curSrcData.videoSel.nUseStyleDefault,
                                          out _curSrcData.videoSel.nEnableFace,
                                          out _curSrcData.videoSel.dblFaceValue,
                                          out _curSrcData.videoSel.nEnableMotion,
                                          out _curSrcData.videoSel.dblMotionValue,
                                          out _curSrcData.videoSel.nEnableBrightness,
                                          out _curSrcData.videoSel.dblBrightnessValue,
                                          out _curSrcData.nEnableVarVideoSpeed,
                                          out _curSrcData.nEnableKenBurns,
                                          out _curSrcData.nEnableZoomfit);
            // The music fade flag is kept in the source struct. It is saved and restored together
            // with the video settings under the Duration/Settings visited check.
            App.mvEngine.GetAudioSetting(out _curSrcData.nFadeMusic); 

            // Original source settings, written back by RestoreSettings when either the Duration
            // or the Settings tab was visited.
            _origSrcData = _curSrcData;

            // nPicMinSec is later used directly as a combo box SelectedIndex, so it must be a
            // valid index for cmbDurMusicPicDuration and cmbDurPicVidPicDuration.
            _curDurData.nDurSec = 0;
            _curDurData.nPicMinSec = 1;
            App.mvEngine.GetMuveeDurationSetting(out _curDurData.nDurType,
                                                 out _curDurData.nDurSec,
                                                 out _curDurData.nPicMinSec);

            // The Duration tab reads nDurType and nPicMinSec from this original copy, not from
            // _curDurData, when it first sets its radio buttons and combo boxes.
            _origDurData = _curDurData;


            // retrieve Title edited, modified or imported data
            _curTitleData.nBgType = (uint)MVPERSONAL_TEXT_BG.MVPERSONAL_TEXT_BG_COLOR;
            // Background defaults set before the engine read. The same pattern is repeated for
            // credits below.
            _curTitleData.sBgImage = "";
            // The title mode value selects which text block the engine reports. The credits read
            // below uses the same call with the credits mode.
            App.mvEngine.GetTextSettings((int)SDK_TXT_MODE_TYPE_VAL.SDK_TXT_MODE_TITLE,
                                         out _curTitleData.txtInfo.sText,
                                         out _curTitleData.nFontType,
	                                     out _curTitleData.txtInfo.nFontColor,
                                         out _curTitleData.txtInfo.sLogFont,
                                         out _curTitleData.nBgType,
		                                 out _curTitleData.nBgColor,
                                         out _curTitleData.sBgImage,
                                         out _curTitleData.nUseDefaultTE,
		                                 out _curTitleData.nTextEffectType,
                                         out _curTitleData.nEnabled);

            // Original title text settings, sent back through SetTextSettings on Cancel only if
            // the Title tab was visited.
            _origTitleData = _curTitleData;

            // retrieve Credits edited, modified or imported data
            _curCreditsData.nBgType = (uint)MVPERSONAL_TEXT_BG.MVPERSONAL_TEXT_BG_COLOR;
            _curCreditsData.sBgImage = "";
            App.mvEngine.GetTextSettings((int)SDK_TXT_MODE_TYPE_VAL.SDK_TXT_MODE_CREDITS,
                                         out _curCreditsData.txtInfo.sText,
                                         out _curCreditsData.nFontType,
		                                 out _curCreditsData.txtInfo.nFontColor,
                                         out _curCreditsData.txtInfo.sLogFont,
                                         out _curCreditsData.nBgType,
		                                 out _curCreditsData.nBgColor,
                                         out _curCreditsData.sBgImage,
                                         out _curCreditsData.nUseDefaultTE,
		                                 out _curCreditsData.nTextEffectType,
                                         out _curCreditsData.nEnabled);

            // Original credits text settings, restored on Cancel only if the Credits tab was
            // visited.
            _origCreditsData = _curCreditsData;
        }

        // initialize the tab on first-visit
        //
        private void InitTab(PERSONAL_SETTING_TAB tabSel)
        {
            // These run on every tab entry, including revisits, so previews and the recording
            // device are released before the new tab sets anything up. Later code in this switch
            // can set up the voice-over device again.
            ShutdownPreviews();
            ExitRecordDevice();

            // Each visited flag makes its tab's init method run at most once per dialog instance.
            // The Title and Credits tabs set PreventXPPowerManagement to true, and every other tab
            // handled here sets it to false.
            switch (tabSel)
            {
                case PERSONAL_SETTING_TAB.TAB_DURATION:
                    {
                        PreventXPPowerManagement = false;
                        if (!_bTabDurationVisited)
                        {
                            _bTabDurationVisited = true;
                            tabDurationInit();
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_TITLE:
                    {
                        // The value is written only when it is false, which leaves it true either
                        // way.
                        if (!PreventXPPowerManagement)
                        {
                            PreventXPPowerManagement = true;
                        }
                        if (!_bTabTitleVisited)
                        {
                            _bTabTitleVisited = true;
                            tabTitleInit();
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_CREDITS:
                    {
                        if (!PreventXPPowerManagement)
                        {
                            PreventXPPowerManagement = true;
                        }
                        if (!_bTabCreditsVisited)
                        {
                            _bTabCreditsVisited = true;
                            tabCreditsInit();
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_SETTINGS:
                    {
                        PreventXPPowerManagement = false;
                        if (!_bTabSettingsVisited)
                        {
                            _bTabSettingsVisited = true;
                            tabSettingsInit();
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_WATERMARK:
                    {
                        PreventXPPowerManagement = false;
                        if (!_bTabWatermarkVisited)
                        {
                            _bTabWatermarkVisited = true;

                            // The Watermark tab has no init method here. Its LayoutUpdated handler
                            // is attached once, and the visited flag keeps it from being added
                            // again on a later visit.
                            bodrWatermarkPreview.LayoutUpdated += new EventHandler(bodrWatermarkPreview_LayoutUpdated);
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_VOICEOVER:
                    {

                        PreventXPPowerManagement = false;
                        if (!_bTabVoiceOverVisited)
                        {
                            _bTabVoiceOverVisited = true;
                            tabVoiceOverInit();
                        }
                        // These three calls sit outside the visited check, so the duration label,
                        // recording device and voice-over controls are reset on every entry to the
                        // Voice-over tab.
                        lblVODuration.Content = telviVel.Properties.Resources.MVGeneralLblDuration;
                        SetupRecordDevice();
                        ResetVoiceOverControls(false);

                        break;
                    }
            }
        }
        #endregion

        #region Tab handling

        private void ExitTab(PERSONAL_SETTING_TAB tabSel)
        {
            // Only the Duration, Settings and Watermark tabs do work when left. Passing true makes
            // the Duration and Settings conclusions write to the engine right away.
            switch (tabSel)
            {
                case PERSONAL_SETTING_TAB.TAB_DURATION:
                    {
                        if (_bTabDurationVisited)
                        {
                            tabDurationConclude(true);
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_SETTINGS:
                    {
                        if (_bTabSettingsVisited)
                        {
                            tabSettingsConclude(true);
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_WATERMARK:
                    {
                        if (_bTabWatermarkVisited)
                        {
                            tabWatermarkConclude();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Shared by OK, Cancel and the close box. isSaved picks between committing the working
        /// copies and restoring the originals.
        /// </summary>
        private void ConcludeSettings(bool isSaved)
        {
            // Set before anything else. When Close() later raises MVPersonalize_Closing, that
            // handler sees the flag and skips its own ConcludeSettings(false).
            _isCancelCloseHandled = true;

            // An active recording is stopped on both paths. StopRecording is called in addition
            // only when saving.
            if (_voiceOverRecordingState == VO_RECORD_STATE.RECORDING)
            {
                StopRecord();
                if (isSaved)
                {
                    StopRecording();
                }
            }

            if (isSaved)
            {
                // save all elements essential
                ConfirmSettings();
            }
            else
            {
                // restore all elements essential
                RestoreSettings();
            }
        }

        // current setting applied to engine. It is for case that user invokes OK 
        // and back to tab duration
        //
        private void ConfirmSettings()
        {
            // commit local variable in visited tabs
            //
            if (_bTabDurationVisited)
            {
                // false keeps each tab conclusion to updating the local structs. The engine writes
                // happen once, below, after all tabs have concluded.
                tabDurationConclude(false);
            }
            if (_bTabTitleVisited)
            {
                tabTitleConclude(false);
            }
            if (_bTabCreditsVisited)
            {
                tabCreditsConclude(false);
            }
            if (_bTabSettingsVisited)
            {
                tabSettingsConclude(false);
            }
            if (_bTabWatermarkVisited)
            {
                tabWatermarkConclude();
            }
            if (_bTabVoiceOverVisited)
            {
                // The voice-over conclusion gets true here and false in RestoreSettings, so that
                // one method handles both keeping and discarding.
                tabVoiceOverConclude(true);
            }

            // Duration, video and audio-fade values are written together whenever either of these
            // two tabs was visited.
            if (_bTabDurationVisited || _bTabSettingsVisited)
            {
                App.mvEngine.SetMuveeDurationSetting(_curDurData.nDurType,
                                                     _curDurData.nDurSec,
                                                     _curDurData.nPicMinSec);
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
                                              _curSrcData.nEnableZoomfit
                                            );
                App.mvEngine.SetAudioSetting(_curSrcData.nFadeMusic);
            }
        }

        // restore global setting applied to engine. It is for case that user invokes CANCEL
        private void RestoreSettings()
        {
            // reset only the images, colors, fonts, texts
            //
            if (_bTabTitleVisited)
            {
                // Title text is restored from the snapshot taken in InitData.
                App.mvEngine.SetTextSettings(
                    (int)SDK_TXT_MODE_TYPE_VAL.SDK_TXT_MODE_TITLE,
                    _origTitleData.txtInfo.sText,
                    _origTitleData.nFontType,
                    _origTitleData.txtInfo.nFontColor,
                    _origTitleData.txtInfo.sLogFont,
                    _origTitleData.nBgType,
                    _origTitleData.nBgColor,
                    _origTitleData.sBgImage,
                    _origTitleData.nUseDefaultTE,
                    _origTitleData.nTextEffectType,
                    _origTitleData.nEnabled,
                    0
                );
            }

            if (_bTabCreditsVisited)
            {
                App.mvEngine.SetTextSettings(
                          (int)SDK_TXT_MODE_TYPE_VAL.SDK_TXT_MODE_CREDITS,
                          _origCreditsData.txtInfo.sText,
                          _origCreditsData.nFontType,
                          _origCreditsData.txtInfo.nFontColor,
                          _origCreditsData.txtInfo.sLogFont,
                          _origCreditsData.nBgType,
                          _origCreditsData.nBgColor,
                          _origCreditsData.sBgImage,
                          _origCreditsData.nUseDefaultTE,
                          _origCreditsData.nTextEffectType,
                          _origCreditsData.nEnabled,
                          0
                      );
            }

            if (_bTabWatermarkVisited)
            {
                App.mvEngine.ApplyWatermarkInfo(
                    _origWatermarkData.sFile,
                    _origWatermarkData.rcCrop.Left,
                    _origWatermarkData.rcCrop.Top,
                    _origWatermarkData.rcCrop.Right,
                    _origWatermarkData.rcCrop.Bottom,
                    _origWatermarkData.rcTarget.Left,
                    _origWatermarkData.rcTarget.Top,
                    _origWatermarkData.rcTarget.Width,
                    _origWatermarkData.rcTarget.Height,
                    _origWatermarkData.dOpacity);
                App.mvEngine.ApplyCopyrightInfo(
                    _origCopyrightData.nEnabled,
                    _origCopyrightData.txtInfo.sText,
                    _origCopyrightData.txtInfo.nFontColor,
                    _origCopyrightData.txtInfo.sLogFont,
                    _origCopyrightData.nTextEffectType,
                    _origCopyrightData.rcTarget,
                    _origCopyrightData.nUseBgColor,
                    _origCopyrightData.nBgColor,
                    _origCopyrightData.dBgOpacity);
            }

            // false makes the voice-over conclusion take its discard path.
            if (_bTabVoiceOverVisited)
            {
                tabVoiceOverConclude(false);
            }

            // reset settings with user settings
            if (_bTabDurationVisited || _bTabSettingsVisited)
            {
                App.mvEngine.SetVideoSettings(_origSrcData.nVideoSeqType,
                                              _origSrcData.dblShuffle,
                                              _origSrcData.nInterleavePic,
                                              _origSrcData.nNoRepeatOrDropPic,
                                              _origSrcData.videoSel.nUseStyleDefault,
                                              _origSrcData.videoSel.nEnableFace,
                                              _origSrcData.videoSel.dblFaceValue,
                                              _origSrcData.videoSel.nEnableMotion,
                                              _origSrcData.videoSel.dblMotionValue,
                                              _origSrcData.videoSel.nEnableBrightness,
                                              _origSrcData.videoSel.dblBrightnessValue,
                                              _origSrcData.nEnableVarVideoSpeed,
                                              _origSrcData.nEnableKenBurns,
                                              _origSrcData.nEnableZoomfit
                                            );
                App.mvEngine.SetAudioSetting(_origSrcData.nFadeMusic);
                App.mvEngine.SetMuveeDurationSetting(_origDurData.nDurType,
                                                     _origDurData.nDurSec,
                                                     _origDurData.nPicMinSec);
            }
            // The volume sliders grid is shared by the Settings and Voice-over tabs, as
            // tabctrlPersonalize_SelectionChanged shows. The audio mix is therefore restored if
            // either tab was visited.
            if (_bTabSettingsVisited || _bTabVoiceOverVisited)
            {
                App.mvEngine.SetAudioMix(_origAudiomixData.dMusic,
                                         _origAudiomixData.dSoundtrack,
                                         _origAudiomixData.dEffects,
                                         _origAudiomixData.dVoiceover,
                                         0);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// _bJustLoaded is set before the tab index is assigned. A SelectionChanged raised by that
        /// assignment therefore passes the same-tab check in tabctrlPersonalize_SelectionChanged.
        /// </summary>
        private void MVPersonalize_Loaded(object sender, RoutedEventArgs e)
        {
            Toolbox.Utils.MVLOG("Loading personalize dialog, current tab=" + _curTab.ToString("G"));

            _bJustLoaded = true;

            InitTab(_curTab);
            // The enum value is used as the tab index, so the order of PERSONAL_SETTING_TAB must
            // match the order of the tabs in tabctrlPersonalize.
            tabctrlPersonalize.SelectedIndex = (int)_curTab;

            Toolbox.Utils.MVLOG("- done");
        }

        private void MVPersonalize_Unloaded(object sender, RoutedEventArgs e)
        {
            Toolbox.Utils.MVLOG("Unloading personalize dialog, current tab=" + _curTab.ToString("G"));

            // Detaches the engine and thumbnail timer handlers, so neither calls into this dialog
            // after it is unloaded.
            App.mvEngine.evTimerUpdate -= new TalmedorEventHandler(mvEngine_evTimerUpdateVoiceOver);
            App.mvThumbManager.evTimerUpdate -= mvThumbManager_evTimerUpdate;

            // The upgrade timer is stopped and detached, because SelectionChanged may have started
            // it for a limited tab.
            if (_upgradeTimer != null)
            {
                _upgradeTimer.Stop();
                _upgradeTimer.Tick -= OnUpgradeTimer;
            }
            ExitRecordDevice();

            // _makeTalmedorTimer is only unsubscribed here.
            if (_makeTalmedorTimer != null)
            {
                _makeTalmedorTimer.Tick -= new EventHandler(makeTalmedorTimer_Tick);
            }
            Toolbox.Utils.MVLOG("- done");
        }

        private void MVPersonalize_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help topic for the current tab. Title and Credits share one topic, and
            // any other tab value falls back to the welcome topic.
            if (e.Key == Key.F1)
            {
                if(CurrentTab == PERSONAL_SETTING_TAB.TAB_CREDITS || CurrentTab == PERSONAL_SETTING_TAB.TAB_TITLE)
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.TITLE_CREDITS);
                else if(CurrentTab == PERSONAL_SETTING_TAB.TAB_DURATION)
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.DURATION_TAB);
                else if(CurrentTab == PERSONAL_SETTING_TAB.TAB_VOICEOVER)
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.VOICE_OVER_TAB);
                else if(CurrentTab == PERSONAL_SETTING_TAB.TAB_SETTINGS)
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.SETTINGS_TAB);
                else if(CurrentTab == PERSONAL_SETTING_TAB.TAB_WATERMARK)
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.WATERMARK);
                else
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.WELCOME);
            }
            else if (e.Key == Key.Delete && CurrentTab == PERSONAL_SETTING_TAB.TAB_WATERMARK)
            {
                // Delete removes the watermark image only while the Watermark tab is current.
                RemoveWatermarkImage();
            }
        }

        private void MVPersonalize_Closing(object sender, CancelEventArgs e)
        {
            // Set first, before any cleanup below.
            _isClosing = true;

            Toolbox.Utils.MVLOG("Closing personalize dialog, viaExitBtns=" + _isCancelCloseHandled);

            // Both preview setup timers are stopped and detached so no tick tries to set up a
            // preview during shutdown.
            if(_setupTitleTimer != null)
            {
                _setupTitleTimer.Stop();
                _setupTitleTimer.Tick -= OnSetupTitlePreviewTimer;
            }
            if(_setupCreditsTimer != null)
            {
                _setupCreditsTimer.Stop();
                _setupCreditsTimer.Tick -= OnSetupCreditsPreviewTimer;
            }

            // called from "X" button
            if (!_isCancelCloseHandled)
            {
                ConcludeSettings(false);
            }

            // Previews are shut down before the hosts are disposed, because ShutdownPreviews still
            // uses the title and credits hosts through ShowPreviewHostWnd.
            ShutdownPreviews();

            ctrlhostVoiceOverPreview.Dispose();
            ctrlhostCreditsPreview.Dispose();
            ctrlhostTitlePreview.Dispose();

            Toolbox.Utils.MVLOG("- done");
        }

        /// <summary>
        /// Does nothing unless the host exists, has a window handle and is loaded. Showing a host
        /// also refreshes it to a black screen.
        /// </summary>
        private void ShowPreviewHostWnd(ControlHost host, bool bShow)
        {
            if (host == null || (host.Handler == System.IntPtr.Zero) || !host.IsLoaded)
            {
                return;
            }
            if (bShow)
            {
                host.Visibility = System.Windows.Visibility.Visible;
                host.RefreshToBlackScreen(this);
            }
            else
            {
                host.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Title and credits previews are torn down only when their setup flag is set, and the flag
        /// is then cleared. A second call, from InitTab or from Closing, skips them.
        /// </summary>
        private void ShutdownPreviews()
        {
            if (_bTitlePreviewWndSetup)
            {
                ShowPreviewHostWnd(ctrlhostTitlePreview, false);
                App.mvEngine.ShutdownPreviewTC((int)PREVIEW_TC_TYPE.PREVIEW_TC_TYPE_TITLE); // mute all clips
                _bTitlePreviewWndSetup = false;
            }
            if (_bCreditsPreviewWndSetup)
            {
                ShowPreviewHostWnd(ctrlhostCreditsPreview, false);
                App.mvEngine.ShutdownPreviewTC((int)PREVIEW_TC_TYPE.PREVIEW_TC_TYPE_CREDITS); // mute all clips
                _bCreditsPreviewWndSetup = false;
            }
            // The voice-over preview is stopped by setting its state to NULL, shutting it down in
            // the engine and resetting its controls.
            if (_isVoiceOverPreviewSetup)
            {
                _voiceOverPreviewState = MV_PREVIEW_STATE.NULL;
                App.mvEngine.ShutdownPreviewVO();
                ResetVoiceOverControls(false);                
            }
        }

        private void tabctrlPersonalize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the window is loaded are ignored.
            // MVPersonalize_Loaded calls InitTab itself.
            if (IsLoaded == false)
            {
                return;
            }

            PERSONAL_SETTING_TAB selTab = (PERSONAL_SETTING_TAB)tabctrlPersonalize.SelectedIndex;

            // The tab control's SelectionChanged also receives the bubbled SelectionChanged of any
            // ComboBox inside a tab. Because the tab is read from tabctrlPersonalize, such an
            // event shows the tab already current and stops here. _bJustLoaded lets the first change
            // after loading through even when it names the same tab.
            if (_curTab == selTab && !_bJustLoaded)
            {
                e.Handled = true;
                return;
            }
            _bJustLoaded = false;
            // Stopped on every real tab change, so an upgrade prompt armed by a limited tab does
            // not fire after the user has moved to another tab. This call assumes _upgradeTimer
            // already exists.
            _upgradeTimer.Stop();
            // record the last used tab if it is one of (duration, settigns, voice-over)
            // to achieve:
            //   if upgrade tab was chosen but cancelled, then a right used tab should be selected
            //
            if (PERSONAL_SETTING_TAB.TAB_TEMP != _curUsableTab)
            {
                _prevTab = _curUsableTab;
            }

            // The new tab is entered before the old one is concluded. ExitTab receives _prevTab,
            // the last usable tab, which is not always the tab just left.
            _curTab = selTab;
            InitTab(_curTab);
            ExitTab(_prevTab);

            Toolbox.Utils.MVLOG("Tab change: old=" + _prevTab.ToString("G") + ", new=" + _curTab.ToString("G"));

            switch (_curTab)
            {
                case PERSONAL_SETTING_TAB.TAB_SETTINGS:
                    {
                        // gridVolumeSliders can have only one logical parent in WPF. ClearValue
                        // detaches it from the voice-over group box before it is placed in the
                        // settings group box, and the Voice-over case does the reverse.
                        if (grpboxAudioMixVO.Content == gridVolumeSliders)
                        {
                            grpboxAudioMixVO.ClearValue(ContentControl.ContentProperty);
                            grpboxAudioMixSettings.Content = gridVolumeSliders;
                        };
                        UpdateTabInUse(_curTab);
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_VOICEOVER:
                    {
                        if (IsLimited(FEATURE_LIMIT.FEATURE_LIMIT_VOICEOVER))
                        {
                            // For a limited feature the tab is shown, but UpdateTabInUse is not
                            // called. Instead the upgrade timer starts with a 500 ms interval. The
                            // Title, Credits and Watermark cases follow the same pattern.
                            _upgradeTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                            _upgradeTimer.Start();
                        }
                        else
                        {
                            if (grpboxAudioMixSettings.Content == gridVolumeSliders)
                            {
                                grpboxAudioMixSettings.ClearValue(ContentControl.ContentProperty);
                                grpboxAudioMixVO.Content = gridVolumeSliders;
                            };
                            UpdateTabInUse(_curTab);
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_TITLE:
                    {
                        if (IsLimited(FEATURE_LIMIT.FEATURE_LIMIT_TITLE))
                        {
                            _upgradeTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                            _upgradeTimer.Start();
                        }
                        else
                        {
                            UpdateTabInUse(_curTab);
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_CREDITS:
                    {
                        if (IsLimited(FEATURE_LIMIT.FEATURE_LIMIT_CREDITS))
                        {
                            _upgradeTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                            _upgradeTimer.Start();
                        }
                        else
                        {
                            UpdateTabInUse(_curTab);
                        }
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_DURATION:
                    {
                        // Duration has no feature limit check and is always marked in use.
                        UpdateTabInUse(_curTab);
                        break;
                    }
                case PERSONAL_SETTING_TAB.TAB_WATERMARK:
                    {
                        if (IsLimited(FEATURE_LIMIT.FEATURE_LIMIT_WATERMARK))
                        {
                            _upgradeTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                            _upgradeTimer.Start();
                        }
                        else
                        {
                            UpdateTabInUse(_curTab);
                        }
                        break;
                    }
            }

            // Marked handled so the event does not bubble past the tab control.
            e.Handled = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while _bDelegateRunning is set. Cancel does the same.
            if(_bDelegateRunning)
            {
                e.Handled = true;
                return;
            }

            Toolbox.Utils.MVLOG("OK: close personalize dialog");

            // Settings are already committed before the 5-second check. When the check returns
            // early, the engine holds the new values, the dialog stays open, and
            // _isCancelCloseHandled is cleared so the close box restores them as Cancel does.
            ConcludeSettings(true);

            // in case of DURATION_USER and user-defined duration time is less 5 seconds
            // popup error dialog to warning a valid time input
            bool nDurMusTimeLessThan5sec = _curDurData.nDurSec < 5;
            // The check reads the engine's DurationCategory, which rdoDuration_Checked keeps in
            // step with the radio buttons. For example, User type with nDurSec 3: the Duration tab
            // is reselected, the user radio is checked, the time picker is set to 5 s, the message
            // is shown and the dialog stays open.
            bool nDurTypeIsUser = App.mvEngine.DurationCategory == DURATION_TYPE.DURATION_USER;
            if (nDurMusTimeLessThan5sec && nDurTypeIsUser)
            {
                tabDuration.IsSelected = true;
                rdoDurUsr.IsChecked = true;
                tspDurUsrDescRightTotalDur1.Value = TimeSpan.FromSeconds(5);

                MessageBox.Show(telviVel.Properties.Resources.MVPersonalizeInvalidDurationErrorMessage);
                Toolbox.Utils.MVLOG("- exit: user defined duratio is less than 5s");
                _isCancelCloseHandled = false;
                return;
            }

            // Closing follows with _isCancelCloseHandled still true, so the committed settings are
            // not restored.
            DialogResult = true;
            this.Close();
            Toolbox.Utils.MVLOG("- done");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_bDelegateRunning)
            {
                e.Handled = true;
                return;
            }

            Toolbox.Utils.MVLOG("Cancel: close personalize dialog");

            // Restores the originals and marks the close as handled. DialogResult is not set on
            // this path.
            ConcludeSettings(false);

            this.Close();

            Toolbox.Utils.MVLOG("- done");
        }

        #endregion

        #region Duration tab

        /// <summary>
        /// Checks the radio button that matches the original duration type. An unrecognized type
        /// leaves every radio unchecked, but the sub-tab for the engine's current category is still
        /// built.
        /// </summary>
        private void tabDurationInit()
        {
            DURATION_TYPE curDurType = (DURATION_TYPE)(int)_origDurData.nDurType;
            switch (curDurType)
            {
                case DURATION_TYPE.DURATION_MUSIC:
                    {
                        rdoDurMusic.IsChecked = true;
                        break;
                    }
                case DURATION_TYPE.DURATION_PICTURES_VIDEOS:
                    {
                        rdoDurPicVid.IsChecked = true;
                        break;
                    }
                case DURATION_TYPE.DURATION_USER:
                    {
                        rdoDurUsr.IsChecked = true;
                        break;
                    }
            }

            InitDurationSubTabs();
        }

        // notify any parameter change in _curDurData
        private void rdoDuration_Checked(object sender, RoutedEventArgs e)
        {
            // Each radio updates both the engine's DurationCategory and the local nDurType right
            // away. The engine value is what tabDurationConclude, InitDurationSubTabs and the OK
            // check read.
            RadioButton checkbtn = sender as RadioButton;
            if (checkbtn == rdoDurMusic)
            {
                App.mvEngine.DurationCategory = DURATION_TYPE.DURATION_MUSIC;
                _curDurData.nDurType = (uint)DURATION_TYPE.DURATION_MUSIC;
            }
            else if (checkbtn == rdoDurPicVid)
            {
                App.mvEngine.DurationCategory = DURATION_TYPE.DURATION_PICTURES_VIDEOS;
                _curDurData.nDurType = (uint)DURATION_TYPE.DURATION_PICTURES_VIDEOS;
            }
            else if (checkbtn == rdoDurUsr)
            {
                App.mvEngine.DurationCategory = DURATION_TYPE.DURATION_USER;
                _curDurData.nDurType = (uint)DURATION_TYPE.DURATION_USER;
            }

            // Builds the sub-tab for the newly chosen category, at most once per dialog.
            InitDurationSubTabs();
        }

        // duration tab frame
        //
        private void tabDurationConclude(bool bSetToEngine)
        {
            // The sub-tab conclusion is chosen by the engine's current category, so only the
            // active sub-tab's combo box is read into nPicMinSec.
            switch (App.mvEngine.DurationCategory)
            {
                case DURATION_TYPE.DURATION_MUSIC:
                    {
                        tabDurationMusicTabConclude();
                        break;
                    }
                case DURATION_TYPE.DURATION_PICTURES_VIDEOS:
                    {
                        tabDurationPicVidTabConclude();
                        break;
                    }
                case DURATION_TYPE.DURATION_USER:
                    {
                        tabDurationUserTabConclude();
                        break;
                    }
            }

            // true is used when the Duration tab is left, so the engine sees the change at once.
            // ConfirmSettings passes false and does its own writes, including the audio fade
            // setting, which this method does not send.
            if (bSetToEngine)
            {
                App.mvEngine.SetMuveeDurationSetting(_curDurData.nDurType,
                                                     _curDurData.nDurSec,
                                                     _curDurData.nPicMinSec);

                App.mvEngine.SetVideoSettings(
                    _curSrcData.nVideoSeqType,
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
                    _curSrcData.nEnableZoomfit
                );
            }
        }

        // determine sub-tabs should be visited
        //
        private void InitDurationSubTabs()
        {
            // Each of the three sub-tabs has its own visited flag, so switching radios back and
            // forth does not rebuild a sub-tab or reset its combo box.
            switch (App.mvEngine.DurationCategory)
            {
                case DURATION_TYPE.DURATION_MUSIC:
                    {
                        if (!_bTabDurMusicVisited)
                        {
                            _bTabDurMusicVisited = true;
                            tabDurationMusicTabInit();
                        }
                        break;
                    }
                case DURATION_TYPE.DURATION_PICTURES_VIDEOS:
                    {
                        if (!_bTabDurVisualVisited)
                        {
                            _bTabDurVisualVisited = true;
                            tabDurationPicVidTabInit();
                        }
                        break;
                    }
                case DURATION_TYPE.DURATION_USER:
                    {
                        if (!_bTabDurManualVisited)
                        {
                            _bTabDurManualVisited = true;
                            tabDurationUserTabInit();
                        }
                        break;
                    }
            }
        }

        private void ShowAISettings()
        {
            // The dialog is given the current video selection, and its result is copied back only
            // when it reports bOK. Cancelling it leaves _curSrcData unchanged.
            MVAISettings wndAISettings = new MVAISettings(_curSrcData.videoSel);
            wndAISettings.Owner = this;
            wndAISettings.ShowDialog();
            if(wndAISettings.bOK)
                _curSrcData.videoSel = wndAISettings.m_videoData;
        }

        private void ShowMagicMoments()
        {
            // If the feature is limited, the upgrade form is shown first and the limit is checked
            // again afterwards. The Magic Moments dialog opens only when the feature is no longer
            // limited. If it still is, nothing else happens.
            bool isLimited = IsLimited(FEATURE_LIMIT.FEATURE_LIMIT_EDIT_VIDEO);
            if (isLimited)
            {
                UpgradeWinForm dlg = new UpgradeWinForm(TYPE_OF_HTML.NORMAL);
                dlg.SetOwnerForEnterKeyDialog(this);
                Toolbox.Utils.ShowWinForm(dlg, this);
                isLimited = IsLimited(FEATURE_LIMIT.FEATURE_LIMIT_EDIT_VIDEO);
            }
            else
            {
                ShowMagicMomentsDialog();
                return;
            }

            if (!isLimited)
            {
                ShowMagicMomentsDialog();
                return;
            }
        }

        /// <summary>
        /// Opens the video dialog modally on its Magic Moments tab, owned by this window.
        /// </summary>
        private void ShowMagicMomentsDialog()
        {
            MVVideoDialog dlg = new MVVideoDialog();
            dlg.CurrentTab = VIDEO_DIALOG_TAB.MAGICMOMENT;
            dlg.Owner = this;
            dlg.ShowDialog();
        }
        #endregion

        #region Duration music tab

        private void tabDurationMusicTabInit()
        {
            ReplaceDurationMusicHyperlinks();
            // The original nPicMinSec becomes the selected index. For example, a stored value of 1
            // selects the second entry.
            cmbDurMusicPicDuration.SelectedIndex = _origDurData.nPicMinSec;

            // The label shows the total length of the music list, formatted by the Toolbox helper.
            lblDurMusDurationTime.Content = Toolbox.Utils.FormatDuration(_musicList.TotalDuration);
        }

        /// <summary>
        /// Rebuilds the description as plain text with two hyperlinks. It finds where each
        /// localized phrase sits in the formatted sentence and adds the text pieces and links in
        /// that order, so the links stay correct whichever order a translation puts them in.
        /// </summary>
        private void ReplaceDurationMusicHyperlinks()
        {
            runDurMusDetailsVid2.Text = telviVel.Properties.Resources.MVPersonalizeDurVidDetails2Format(
                telviVel.Properties.Resources.MVGeneralMagicMoments,
                telviVel.Properties.Resources.MVGeneralArtisticIntelligence);

            string text = runDurMusDetailsVid2.Text;

            Run run1 = runDurMusDetailsVid1;

            // runDurMusDetailsVid1 and a line break are always put back first, ahead of the
            // rebuilt sentence.
            tbkDurMusDetailsVid.Inlines.Clear();
            tbkDurMusDetailsVid.Inlines.Add(run1);
            tbkDurMusDetailsVid.Inlines.Add(new LineBreak());

            int indexHX   = text.IndexOf(telviVel.Properties.Resources.MVGeneralMagicMoments);
            int lenHX     = telviVel.Properties.Resources.MVGeneralMagicMoments.Length;
            int indexAI   = text.IndexOf(telviVel.Properties.Resources.MVGeneralArtisticIntelligence);
            int lenAI     = telviVel.Properties.Resources.MVGeneralArtisticIntelligence.Length;
            Hyperlink startMomentsLink = new Hyperlink();
            startMomentsLink.Inlines.Add(telviVel.Properties.Resources.MVGeneralMagicMoments);
            
            Hyperlink AILink = new Hyperlink();
            AILink.Inlines.Add(telviVel.Properties.Resources.MVGeneralArtisticIntelligence);
            
            // Example with "See A and B." where A is at index 4 and B at index 10, each 1 long.
            // The pieces are "See ", link A, Substring(5, 5) = " and ", link B, Substring(11) =
            // ".". If the two indexes are equal, nothing after the line break is added.
            if (indexHX < indexAI)
            {
                tbkDurMusDetailsVid.Inlines.Add(text.Substring(0, indexHX));
                tbkDurMusDetailsVid.Inlines.Add(startMomentsLink);
                tbkDurMusDetailsVid.Inlines.Add(text.Substring(indexHX + lenHX, indexAI - (indexHX + lenHX)));
                tbkDurMusDetailsVid.Inlines.Add(AILink);
                tbkDurMusDetailsVid.Inlines.Add(text.Substring(indexAI + lenAI));
            }
            else if (indexHX > indexAI)
            {
                tbkDurMusDetailsVid.Inlines.Add(text.Substring(0, indexAI));
                tbkDurMusDetailsVid.Inlines.Add(AILink);
                tbkDurMusDetailsVid.Inlines.Add(text.Substring(indexAI + lenAI, indexHX - (indexAI + lenAI)));
                tbkDurMusDetailsVid.Inlines.Add(startMomentsLink);
                tbkDurMusDetailsVid.Inlines.Add(text.Substring(indexHX + lenHX));
            }
            

            // The AI link is always wired. The Magic Moments link is clickable only when
            // _isVideoInSource is set, and is shown disabled otherwise.
            AILink.Click += new RoutedEventHandler(hyplnkDurMusAI_Click);
            if (_isVideoInSource)
            {
                startMomentsLink.Click += new RoutedEventHandler(hyplnkDurMusHX_Click);
            }
            else
            {
                startMomentsLink.IsEnabled = false;
            }
        }

        /// <summary>
        /// Music mode clears nNoRepeatOrDropPic, while pictures-and-videos mode sets it to True.
        /// The combo index is stored back as nPicMinSec.
        /// </summary>
        private void tabDurationMusicTabConclude()
        {
            _curDurData.nDurType = (uint)DURATION_TYPE.DURATION_MUSIC;
            _curSrcData.nNoRepeatOrDropPic = 0;
            _curDurData.nPicMinSec = cmbDurMusicPicDuration.SelectedIndex;
        }

        private void hyplnkDurMusHX_Click(object sender, RoutedEventArgs e)
        {
            ShowMagicMoments();
        }

        private void hyplnkDurMusAI_Click(object sender, RoutedEventArgs e)
        {
            ShowAISettings();
        }

        #endregion

        #region Duration pictures and videos tab

        /// <summary>
        /// Same index mapping as the music sub-tab, but using its own combo box. The duration label
        /// is a fixed resource string here, not a computed time.
        /// </summary>
        private void tabDurationPicVidTabInit()
        {
            ReplaceDurationPicVidHyperlinks();
            cmbDurPicVidPicDuration.SelectedIndex = _origDurData.nPicMinSec;

            lblDurPicVidDurationTime.Content = telviVel.Properties.Resources.MVPersonalizeLblDurPicVidDurationTime;
        }

        /// <summary>
        /// Single-link version of the music text rebuild. The text before the Magic Moments phrase,
        /// the link and the text after it are added in that order, with nothing put ahead of them.
        /// </summary>
        private void ReplaceDurationPicVidHyperlinks()
        {
            runDurPicVidDetailsVid.Text = telviVel.Properties.Resources.MVPersonalizeDurVidDetails3Format(
                telviVel.Properties.Resources.MVGeneralMagicMoments);

            string text = runDurPicVidDetailsVid.Text;

            tbkDurPicVidDetailsVid.Inlines.Clear();

            int beginIndex = text.IndexOf(telviVel.Properties.Resources.MVGeneralMagicMoments);
            int length = telviVel.Properties.Resources.MVGeneralMagicMoments.Length;

            Hyperlink startMomentsLink = new Hyperlink();
            startMomentsLink.Inlines.Add(telviVel.Properties.Resources.MVGeneralMagicMoments);

            tbkDurPicVidDetailsVid.Inlines.Add(text.Substring(0, beginIndex));
            tbkDurPicVidDetailsVid.Inlines.Add(startMomentsLink);
            tbkDurPicVidDetailsVid.Inlines.Add(text.Substring(beginIndex + length));

            // As in the music sub-tab, the link works only when the source contains video.
            if (_isVideoInSource)
            {
                startMomentsLink.Click += new RoutedEventHandler(hyplnkDurPicMX_Click);
            }
            else
            {
                startMomentsLink.IsEnabled = false;
            }
        }

        /// <summary>
        /// Marks the pictures-and-videos type, turns on nNoRepeatOrDropPic and stores this
        /// sub-tab's combo index as nPicMinSec.
        /// </summary>
        private void tabDurationPicVidTabConclude()
        {
            _curDurData.nDurType = (uint)DURATION_TYPE.DURATION_PICTURES_VIDEOS;
            _curSrcData.nNoRepeatOrDropPic = (int)TRUE_FALSE_VAL.True;
            _curDurData.nPicMinSec = cmbDurPicVidPicDuration.SelectedIndex;
        }

        /// <summary>
        /// The auto-calculate link hands off to MakeTalmedorForDuration.
        /// </summary>
        private void hyplnkDurPicDurAutoCalc_Click(object sender, RoutedEventArgs e)
        {
            MakeTalmedorForDuration();
        }

        #endregion
    }
}
