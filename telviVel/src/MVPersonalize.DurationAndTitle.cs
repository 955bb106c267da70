/*
 * Duration and title tab logic for the personalize dialog. MakeTalmedorForDuration checks the main
 * window, points the engine at its hidden preview host and starts a make without playing. A
 * dispatcher timer then polls the engine state to drive a blocking progress bar, handle its
 * cancel, and finally show the computed duration. The duration tab copies _origDurData into
 * controls and back into _curDurData. The title tab fills controls from _origTitleData, edits
 * _curTitleData through font, colour and image dialogs, and re-previews unless
 * _isTitleInitializing is set; tabTitleConclude pushes the whole record to the engine. Loading the
 * preview host is deferred through a background delegate and a one-second timer that clears
 * _isTitleInitializing and unfreezes the tabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Resources;
using System.Windows.Threading;

using Toolbox;

namespace telviVel
{
	/// <summary>
	/// Interaction logic for MVPersonalize.xaml
	/// </summary>
	public partial class MVPersonalize: Dialog
	{
#region Generic
        // Make Talmedor for Duration calculation -
        // it happens when switching from Arrange to Personalize, and
        // the check box of duration type is unchecked (Preview all or according to the style).
        //
        private void MakeTalmedorForDuration()
        {
            // Without a main window the method does nothing: no timer, no progress bar, no engine
            // call.
            if (_mainWindow != null)
            {
                // Each failed precondition shows a message and returns before any engine state is
                // touched, so the caller sees no progress bar.
                if (_mainWindow._visualSourceList.Count <= 0)
                {
					MessageBox.Show(telviVel.Properties.Resources.MVPersonalizeVisualNeededForDurationCal,
                                    telviVel.Properties.Resources.MVPersonalizeHyplnkDurPicDurAutoCalc);
                    return;
                }

                // A negative SelectedIndex means no style is selected in the main window's list,
                // and the calculation needs one.
                if (_mainWindow.listboxStyle.SelectedIndex < 0)
                {
					MessageBox.Show(telviVel.Properties.Resources.MVPersonalizeStyleNeededForDurationCal,
                                    telviVel.Properties.Resources.MVPersonalizeHyplnkDurPicDurAutoCalc);
                    return;
                }

                // A false result from the main window's media check stops the calculation here,
                // before the timer or engine is set up.
                if (!_mainWindow.CheckUnsupportedSourceMedia())
                {
                    return;
                }

                // Creates the polling timer only on first use; later calls reuse the same instance
                // and its single Tick subscription.
                SetupMakeTalmedorTimer();
                // The engine has one preview target. It is pointed at the main window's host at
                // origin 0,0 with the host's current rendered size, which truncates toward zero
                // through the int cast.
                App.mvEngine.SetPreviewWndHandle(_mainWindow.ctrlhostMVPreview.Handler);
                App.mvEngine.PreviewWinX = 0;
                App.mvEngine.PreviewWinY = 0;
                App.mvEngine.PreviewWinW = (int)_mainWindow.ctrlhostMVPreview.ActualWidth;
                App.mvEngine.PreviewWinH = (int)_mainWindow.ctrlhostMVPreview.ActualHeight;
                // The host stays hidden during the calculation. Nothing in this file makes it
                // visible again.
                _mainWindow.ctrlhostMVPreview.Visibility = Visibility.Hidden;
                
                // Settings are concluded before the timer starts and before media is handed to the
                // engine.
                ConcludeSettings(true);
                // Polling starts before MakeMV, but the Tick runs on this dispatcher, so it cannot
                // fire until this method returns. No Interval is set, so the DispatcherTimer
                // default applies.
                _makeTalmedorTimer.Start();
                
                App.mvEngine.AddMVVisual(_visualSourceList);
                App.mvEngine.AddMVMusic(_musicList);
                // The make runs without playing; its result is read in the timer's IDLE branch
                // through GetMVForPreviewDuration.
                App.mvEngine.PlayAfterMake = false;
                App.mvEngine.MakeMV(false, false);

                // The progress bar's cancel flag is what makeTalmedorTimer_Tick checks on each
                // tick to abort the calculation.
                SetupBlockingProgressBar("", true);
            }
        }

        private void hyplnkDurPicAISettings_Click(object sender, RoutedEventArgs e)
        {
            ShowAISettings();
        }

        private void hyplnkDurPicMX_Click(object sender, RoutedEventArgs e)
        {
            ShowMagicMoments();
        }

        /// <summary>
        /// The null guard means the Tick handler is attached once per timer instance.
        /// </summary>
        private void SetupMakeTalmedorTimer()
        {
            if (_makeTalmedorTimer == null)
            {
                _makeTalmedorTimer = new DispatcherTimer();
                _makeTalmedorTimer.Tick -= this.makeTalmedorTimer_Tick;
                _makeTalmedorTimer.Tick += this.makeTalmedorTimer_Tick;
            }
        }

        // Turn off the calculation timer, and remove the progress bar
        //
        public void EndCalculateDur(bool bAbort)
        {
            // This assumes SetupMakeTalmedorTimer has already created the timer.
            _makeTalmedorTimer.Stop();
            // The timer is stopped even when no progress bar exists. An abort marks the bar
            // cancelled and resets it to 0; a normal end sets it full at 1.0. Either way the bar
            // is then removed from gridPersonalize.
            if (_prgbarPersonal != null)
            {
                if (bAbort == true)
                {
                    _prgbarPersonal.IsCancelled = true;
                    _prgbarPersonal.SetProgressBarValue(0.0);
                }
                else
                {
                    _prgbarPersonal.SetProgressBarValue(1.0);
                }

                gridPersonalize.Children.Remove(_prgbarPersonal);
            }
        }

        // Timer for MakeTalmedorForPreview - calculates duration when not in (Preview all mode) or
        //                                 (according to style mode and style is not already selected)
        // Blocking progress bar's cancel is depended on this one.
        //
        void makeTalmedorTimer_Tick(object sender, EventArgs e)
        {
            // _prgbarPersonal is dereferenced without a null check, so it must exist whenever this
            // timer runs. The cancel path stops the polling timer first through EndCalculateDur,
            // then cancels whichever engine stage is active.
            if (_prgbarPersonal.IsCancelled)
            {
                EndCalculateDur(true);
                // While analysing, only the analysis is cancelled and the method returns without
                // calling TimerStop. A cancelled make does reach TimerStop.
                if (App.mvEngine.EngineCurState == ENGINE_STATE.ANALYZING_MEDIA)
                {
                    App.mvEngine.CancelAnalyzeMedia();
                    return;
                }
                if (App.mvEngine.EngineCurState == ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY)
                {
                    App.mvEngine.CancelMakeMuvee();
                }
                App.mvEngine.TimerStop();
                return;
            }
            // Without a cancel, the engine state picks what the bar shows. States other than the
            // three below leave the bar unchanged.
            switch (App.mvEngine.EngineCurState)
            {
                case ENGINE_STATE.ANALYZING_MEDIA:
                    _prgbarPersonal.SetProgressBarValue(App.mvEngine.MainUIProgress);
                    // MainUIProgress is treated as a 0 to 1 fraction. For example, 0.375 sets the
                    // bar to 0.375, and the cast turns 37.5 into the label value "37%".
                    int nProgress = (int)(App.mvEngine.MainUIProgress * 100.0);
					_prgbarPersonal.SetProgressLabel(telviVel.Properties.Resources.MVRTLMsgAnalysingMedia + " " 
                                                     + nProgress.ToString() + "%");
                    break;

                case ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY:
                    _prgbarPersonal.SetProgressLabel(telviVel.Properties.Resources.MVPersonalizeCalculatingProgressBarLabel);
                    // While making, no fraction is available, so the bar switches to indeterminate
                    // mode with a fixed label.
                    _prgbarPersonal.SetProgressBarIndeterminate(true);
                    break;

                // The timer is stopped only when a positive duration comes back. With 0 or less
                // the timer keeps polling on later ticks.
                case ENGINE_STATE.IDLE:
                    double duration;
                    App.mvEngine.GetMVForPreviewDuration(out duration);
                    if (duration > 0)
                    {
                        EndCalculateDur(false);
                        // For example, 95.5 seconds becomes a TimeSpan of 1:35.5, which
                        // Utils.FormatDuration formats for the label.
                        TimeSpan tspan = TimeSpan.FromSeconds(duration);
                        lblDurPicVidDurationTime.Content = Utils.FormatDuration(tspan);
                    }
                    break;

                default:
                    break;
            }
        }

#endregion

#region Duration tab

        // tabDurationUserTab
        //
        void tabDurationUserTabInit()
        {
            // When this flag is reported, the total-duration picker is capped at one hour, 59
            // minutes and 59 seconds.
            if (App.mvEngine.IsForWhom((uint)APP_REG_APPLICATION.WITH_TS_CONTROL_MAX_DUR))
            {
                tspDurUsrDescRightTotalDur1.MaxHours = 1;
                tspDurUsrDescRightTotalDur1.Maximum = new TimeSpan(1, 59, 59);
            }
            
            // Hyperlinks are rebuilt before values are set, and on every init, because the method
            // clears and refills the TextBlock's inlines.
            ReplaceDurationUserHyperlinks();
            // nPicMinSec is stored as the combo box index itself; tabDurationUserTabConclude
            // writes SelectedIndex straight back, so the two round-trip unchanged.
            cmbDurUsrPicDuration.SelectedIndex = _origDurData.nPicMinSec;
            // Any stored total below 5 seconds, including 0 or a negative value, falls back to one
            // minute. For example, 3 gives 00:01:00, while 90 gives 00:01:30.
            if (_origDurData.nDurSec < 5)
            {
                tspDurUsrDescRightTotalDur1.Value = TimeSpan.FromMinutes(1.0);
            }
            else
            {
                tspDurUsrDescRightTotalDur1.Value = TimeSpan.FromSeconds(_origDurData.nDurSec);
            }
        }

        // - create hyperlinks for magic moments and AI setting page
        private void ReplaceDurationUserHyperlinks()
        {
            // The run receives a formatted sentence that embeds both link names; those names are
            // later located in this text to split it.
            runDurUsrDetailsVid2.Text = telviVel.Properties.Resources.MVPersonalizeDurVidDetails2Format(telviVel.Properties.Resources.MVGeneralMagicMoments,
                                                                                                         telviVel.Properties.Resources.MVGeneralArtisticIntelligence);
            string detailsVid2 = runDurUsrDetailsVid2.Text; // remember the original string

            // Only the first run is kept; the formatted second run is rebuilt below from its saved
            // text.
            Run tempRun = runDurUsrDetailsVid1;             // remember it now, as the three lines below will remove it
            tbkDurUsrDetailsVid.Inlines.Clear();
            tbkDurUsrDetailsVid.Inlines.Add(tempRun);
            tbkDurUsrDetailsVid.Inlines.Add(new LineBreak());

            // now find and replace the hyperlinks
            int nMagicMoment      = detailsVid2.IndexOf(telviVel.Properties.Resources.MVGeneralMagicMoments);
            // The lengths are used to skip past each name when cutting out the text between and
            // after the links.
            int nMagicMomentLen   = telviVel.Properties.Resources.MVGeneralMagicMoments.Length;
            int nArtInteligence    = detailsVid2.IndexOf(telviVel.Properties.Resources.MVGeneralArtisticIntelligence);
            int nArtInteligenceLen = telviVel.Properties.Resources.MVGeneralArtisticIntelligence.Length;

            Hyperlink hyplnkMagicMomentAI     = new Hyperlink();
            hyplnkMagicMomentAI.Inlines.Add(telviVel.Properties.Resources.MVGeneralMagicMoments);
            Hyperlink hyplnkArtInteligenceAI  = new Hyperlink();
            hyplnkArtInteligenceAI.Inlines.Add(telviVel.Properties.Resources.MVGeneralArtisticIntelligence);

            // Whichever name comes first is emitted first, giving text-before, link, text-between,
            // link, text-after. For example, "See A and B." with A at index 4 and B at 10, each
            // one character long, gives "See ", link A, " and ", link B, ".".
            if (nMagicMoment < nArtInteligence)
            {
                tbkDurUsrDetailsVid.Inlines.Add(detailsVid2.Substring(0, nMagicMoment));
                tbkDurUsrDetailsVid.Inlines.Add(hyplnkMagicMomentAI);
                tbkDurUsrDetailsVid.Inlines.Add(detailsVid2.Substring(nMagicMoment + nMagicMomentLen,
                                                                     nArtInteligence - (nMagicMoment + nMagicMomentLen)));
                tbkDurUsrDetailsVid.Inlines.Add(hyplnkArtInteligenceAI);
                tbkDurUsrDetailsVid.Inlines.Add(detailsVid2.Substring(nArtInteligence + nArtInteligenceLen));
            }
            else if (nMagicMoment > nArtInteligence)
            {
                tbkDurUsrDetailsVid.Inlines.Add(detailsVid2.Substring(0, nArtInteligence));
                tbkDurUsrDetailsVid.Inlines.Add(hyplnkArtInteligenceAI);
                tbkDurUsrDetailsVid.Inlines.Add(detailsVid2.Substring(nArtInteligence + nArtInteligenceLen,
                                                                     nMagicMoment - (nArtInteligence + nArtInteligenceLen)));
                tbkDurUsrDetailsVid.Inlines.Add(hyplnkMagicMomentAI);
                tbkDurUsrDetailsVid.Inlines.Add(detailsVid2.Substring(nMagicMoment + nMagicMomentLen));
            }

            // The artistic intelligence link is always wired; only the magic moments link depends
            // on the source.
            hyplnkArtInteligenceAI.Click  += this.hyplnkDurUsrAI_Click;

            // disable magic hyperlink if in Expression mode (no HX) 
            if (_isVideoInSource)
            {
                // Both link handlers open the same pages as the duration-picture hyperlinks.
                hyplnkMagicMomentAI.Click += this.hyplnkDurUsrHX_Click;
            }
            else
            {
                // The link stays visible but cannot be clicked.
                hyplnkMagicMomentAI.IsEnabled = false;
            }
        }

        // tabDurationUserTabConclude
        //
        void tabDurationUserTabConclude()
        {
            // Choosing this tab forces the user duration type and the drop-pictures policy in the
            // source data, whatever was stored before.
            _curDurData.nDurType         = (uint)DURATION_TYPE.DURATION_USER;
            _curSrcData.nNoRepeatOrDropPic = (int)NOREPEAT_OR_DROP_PIC.NOREPEAT_OR_DROP_PIC_DROP;
            _curDurData.nPicMinSec       = cmbDurUsrPicDuration.SelectedIndex;
            // The cast drops fractional seconds. For example, 1:30:45 gives 5445.
            _curDurData.nDurSec          = (int)tspDurUsrDescRightTotalDur1.Value.TotalSeconds;
        }

        // tabDurationUserTab hyperlinks related
        //
        private void hyplnkDurUsrAI_Click(object sender, RoutedEventArgs e)
        {
            ShowAISettings();
        }

        private void hyplnkDurUsrHX_Click(object sender, RoutedEventArgs e)
        {
            ShowMagicMoments();
        }

#endregion
        
#region Title Tab

        /// <summary>
        /// Freezes or unfreezes the tabs and records the state in _bDelegateRunning. While frozen,
        /// IsCancel is false, so Escape does not trigger btnCancel and no tab can be switched.
        /// </summary>
        void FreezeTabItemsForPreviewDelegate(bool bFreeze)
        {
            _bDelegateRunning = bFreeze;
            bool bEnable      = !bFreeze;
            btnCancel.IsCancel     = bEnable;
            tabDuration.IsEnabled  = bEnable;
            tabTitle.IsEnabled     = bEnable;
            tabCredits.IsEnabled   = bEnable;
            tabWatermark.IsEnabled = bEnable;
            tabSettings.IsEnabled  = bEnable;
            tabVoiceOver.IsEnabled = bEnable;
        }
 
        /// <summary>
        /// Maps the SDK effect to the UI enum. Any value not listed, including the -1 produced by
        /// MapToSDKTextEffect, becomes STYLEDEFAULT. The UI value is cast straight to
        /// cmbTitleAnima's index, so the combo's item order must match the TEXT_EFEECT numbers.
        /// </summary>
        TEXT_EFEECT MapFromSDKTextEffect(mvAppSDKLib.TC_TXTEFFECTS_TYPE nType)
        {
            switch (nType)
            {
                case mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_BASIC:
                    return TEXT_EFEECT.TXTEFFECTS_BASIC;
                case mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_FADEINOUT:
                    return TEXT_EFEECT.TXTEFFECTS_FADEINOUT;
                case mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_ZOOMINOUT:
                    return TEXT_EFEECT.TXTEFFECTS_ZOOMINOUT;
                case mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_TYPEWRITER:
                    return TEXT_EFEECT.TXTEFFECTS_TYPEWRITER;
                case mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_ROLLING:
                    return TEXT_EFEECT.TXTEFFECTS_ROLLING;
                default:
                    return TEXT_EFEECT.TXTEFFECTS_STYLEDEFAULT;
            }
        }

        /// <summary>
        /// The reverse mapping sends STYLEDEFAULT, or any unlisted value, to -1. tabTitleConclude
        /// stores that as 0xFFFFFFFF and uses it to set nUseDefaultTE.
        /// </summary>
        mvAppSDKLib.TC_TXTEFFECTS_TYPE MapToSDKTextEffect(TEXT_EFEECT nType)
        {
            switch (nType)
            {
                case TEXT_EFEECT.TXTEFFECTS_BASIC:
                    return mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_BASIC;
                case TEXT_EFEECT.TXTEFFECTS_FADEINOUT:
                    return mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_FADEINOUT;
                case TEXT_EFEECT.TXTEFFECTS_ZOOMINOUT:
                    return mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_ZOOMINOUT;
                case TEXT_EFEECT.TXTEFFECTS_TYPEWRITER:
                    return mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_TYPEWRITER;
                case TEXT_EFEECT.TXTEFFECTS_ROLLING:
                    return mvAppSDKLib.TC_TXTEFFECTS_TYPE.TXTEFFECTS_ROLLING;
                default:
                    return (mvAppSDKLib.TC_TXTEFFECTS_TYPE)(-1);
            }
        }

        private Color MapFromARGB(UInt32 argb)
        {
            // Alpha is forced to opaque, so any alpha bits in the input are ignored. For example,
            // 0x00336699 gives A FF, R 33, G 66, B 99.
            UInt32 colorFromHex = 0xFF000000 | argb;
            return Color.FromArgb((byte)(colorFromHex >> 24), (byte)(colorFromHex >> 16), (byte)(colorFromHex >> 8), (byte)(colorFromHex));
        }

        /// <summary>
        /// nARGB changes only when the picker returns true. On cancel or close it keeps the
        /// caller's value and the method returns false.
        /// </summary>
        private bool OpenSelectColor(ref UInt32 nARGB)
        {
            ColorPickerDialog cpicker = new ColorPickerDialog();
            cpicker.StartingColor = MapFromARGB(nARGB);
            cpicker.Owner         = this;

            bool? bReturn         = cpicker.ShowDialog();
            if (bReturn.HasValue && bReturn.Value == true)
            {
                nARGB = Utils.GetHexFromColor(cpicker.SelectedColor);
                return true;
            }
            return false;
        }

        private string OpenSelectTCBackgroundImage(bool bTitle)
        {
            string strImageFile = "";
            string tempFolder   = ""; 
            // Title and credits keep separate last-used folders in the engine, chosen by storage
            // type.
            mvAppSDKLib.STORAGE_TYPE nStype = (bTitle == true) ? mvAppSDKLib.STORAGE_TYPE.STORAGE_TITLE_BGIMAGE
                                                   : mvAppSDKLib.STORAGE_TYPE.STORAGE_CREDITS_BGIMAGE;
            App.mvEngine.GetLastStoreFolder(nStype, out tempFolder);

            System.Windows.Forms.OpenFileDialog openFiles = new System.Windows.Forms.OpenFileDialog();
            openFiles.InitialDirectory = tempFolder;
            openFiles.Multiselect      = false;
			openFiles.Title            = telviVel.Properties.Resources.MVPersonalizeOpenDlgBgImageTitle;
            openFiles.Filter           = telviVel.Properties.Resources.MVMainOpenDlgFilterPictures;

            System.Windows.Forms.DialogResult ret = openFiles.ShowDialog();
            // Focus is set back on this dialog after the Windows Forms dialog closes.
            this.Focus();
            if (ret == System.Windows.Forms.DialogResult.OK)
            {
                strImageFile = openFiles.FileName;
                // Only a confirmed choice updates the remembered folder. Otherwise "" is returned,
                // which the callers treat as no selection.
                SetLastFolderPath(nStype, tempFolder, strImageFile);
            }
            return strImageFile;
        }

        /// <summary>
        /// The font dialog edits a hidden helper TextBlock that first receives the current text.
        /// The DialogApplied handler writes the colour and logfont into the current data, and this
        /// method then sets the font type and previews.
        /// </summary>
        private void SelectTCFont(bool bTitle)
        {
            Utils.MVLOG("enter font dialog");

            BasicFontDialog bfDlg = new BasicFontDialog((bTitle) ? tbkTitleFontHiddenHelper : tbkCreditsFontHiddenHelper);
            if (bTitle)
            {
                tbkTitleFontHiddenHelper.Text = txtTitle.Text;
                bfDlg.DialogApplied += new DialogAppliedEventHandler(fontDlg_TitleDialogApplied);
            }
            else
            {
                tbkCreditsFontHiddenHelper.Text = txtCredits.Text;
                bfDlg.DialogApplied += new DialogAppliedEventHandler(fontDlg_CreditsDialogApplied);
            }

            // set font sample box background color
            if (Application.Current.TryFindResource("FontPreviewBoxBackgroundColor") != null)
            {
                Color color = (Color)Application.Current.Resources["FontPreviewBoxBackgroundColor"];
                bfDlg.SetSampleBoxBackgroundColor(color);
            }
            // The running title or credits preview is stopped before the modal dialog opens.
            App.mvEngine.StopPreviewTC(bTitle);

            bfDlg.Owner = this;
            bfDlg.ShowDialog();
            Utils.MVLOG("- done");

            // if OK, set radio button to use user font
            //
            if (bfDlg.DialogResult.Value) 
            {
                // After OK, the preview is refreshed only once initialization is over, as in every
                // title and credits handler.
                if (bTitle)
                {
                    rdoTitleFontUsr.IsChecked   = true;
                    _curTitleData.nFontType     = (int)TC_FONT_TYPE.TC_FONT_USER;
                    if (_isTitleInitializing == false)
                    {
                        tabTitlePreview();
                    }
                }
                else
                {
                    rdoCreditsFontUsr.IsChecked   = true;
                    _curCreditsData.nFontType     = (int)TC_FONT_TYPE.TC_FONT_USER;
                    if (_isCreditInitializing == false)
                    {
                        tabCreditsPreview();
                    }
                }
            }
            else // else, check if we need to set back to default
            {
                // A click on the user-font radio button has already checked it. On cancel, the
                // check goes back to the default button when the stored type is still default.
                if (bTitle)
                {
                    if (_curTitleData.nFontType == (int)TC_FONT_TYPE.TC_FONT_DEFAULT)
                    {
                        rdoTitleFontDefault.IsChecked   = true;
                    }
                }
                else
                {
                    if (_curCreditsData.nFontType == (int)TC_FONT_TYPE.TC_FONT_DEFAULT)
                    {
                        rdoCreditsFontDefault.IsChecked   = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the stored background colour. On cancel, the radio buttons are restored to
        /// the stored background type, and the data stays unchanged.
        /// </summary>
        private void SelectTCBackgroundColor(bool bTitle)
        {
            App.mvEngine.StopPreviewTC(bTitle);

            uint nARGB = (bTitle == true) ? _curTitleData.nBgColor : _curCreditsData.nBgColor;
            if (!OpenSelectColor(ref nARGB))
            {
                RevertTCBackgroundType(bTitle);
                return;
            }

            if (bTitle)
            {
                rdoTitleBGColor.IsChecked    = true;
                _curTitleData.nBgType        = (uint)TC_BG_TYPE.TC_BG_COLOR;
                _curTitleData.nBgColor       = nARGB;
                if (_isTitleInitializing == false)
                {
                    tabTitlePreview();
                }
            }
            else
            {
                rdoCreditsBGColor.IsChecked  = true;
                _curCreditsData.nBgType      = (uint)TC_BG_TYPE.TC_BG_COLOR;
                _curCreditsData.nBgColor     = nARGB;
                if (_isCreditInitializing == false)
                {
                    tabCreditsPreview();
                }
            }
        }

        private void SelectTCBackgroundImage(bool bTitle)
        {
            App.mvEngine.StopPreviewTC(bTitle);

            string strImageFile = OpenSelectTCBackgroundImage(bTitle);
            // An empty result or a path that no longer exists restores the radio buttons instead
            // of changing the background type.
            if (strImageFile == "" || File.Exists(strImageFile) == false)
            {
                RevertTCBackgroundType(bTitle);
                return;
            }

            if (bTitle)
            {
                rdoTitleBGImage.IsChecked    = true;
                _curTitleData.nBgType        = (uint)TC_BG_TYPE.TC_BG_IMAGE;
                _curTitleData.sBgImage       = strImageFile;
                if (_isTitleInitializing == false)
                {
                    tabTitlePreview();
                }
            }
            else
            {
                rdoCreditsBGImage.IsChecked  = true;
                _curCreditsData.nBgType      = (uint)TC_BG_TYPE.TC_BG_IMAGE;
                _curCreditsData.sBgImage     = strImageFile;
                if (_isCreditInitializing == false)
                {
                    tabCreditsPreview();
                }
            }
        }

        /// <summary>
        /// Only the radio buttons change here; the check follows the stored nBgType, and unknown
        /// values check the default button.
        /// </summary>
        private void RevertTCBackgroundType(bool bTitle)
        {
            uint nBgType = (bTitle == true) ? _curTitleData.nBgType : _curCreditsData.nBgType;
            switch (nBgType)
            {
                case (uint)TC_BG_TYPE.TC_BG_COLOR:      if (bTitle)
                                                        {
                                                            rdoTitleBGColor.IsChecked = true;
                                                        }
                                                        else
                                                        {
                                                            rdoCreditsBGColor.IsChecked = true;
                                                        }
                                                        break;

                case (uint)TC_BG_TYPE.TC_BG_IMAGE:      if (bTitle)
                                                        {
                                                            rdoTitleBGImage.IsChecked = true;
                                                        }
                                                        else
                                                        {
                                                            rdoCreditsBGImage.IsChecked = true;
                                                        }
                                                        break;

                case (uint)TC_BG_TYPE.TC_BG_DEFAULT:    
                default:                                if (bTitle)
                                                        {
                                                            rdoTitleBGDefault.IsChecked = true;
                                                        }
                                                        else
                                                        {
                                                            rdoCreditsBGDefault.IsChecked = true;
                                                        }
                                                        break;
            }
        }

        /// <summary>
        /// Returns true at once. The message box is shown from a timer tick about 100 ms later, so
        /// this call does not block on a modal box. The timer is created once and reused.
        /// </summary>
        private bool IsFileMissing(string sFile)
        {
            if (File.Exists(sFile) == false)
            {
                if (_showMessageTimer == null)
                {
                    _showMessageTimer = new DispatcherTimer();
                    _showMessageTimer.Interval = TimeSpan.FromMilliseconds(100);
                    _showMessageTimer.Tick += new EventHandler(OnShowMessageTimer);
                }
                _showMessageTimer.Start();
                return true;
            }
            return false;
        }

        private void OnShowMessageTimer(object sender, EventArgs e)
        {
            // Stopping first makes each Start produce exactly one message box.
            _showMessageTimer.Stop();
            MessageBox.Show(telviVel.Properties.Resources.MVMainMsgFileMissing, "talmedor");
        }

        /// <summary>
        /// Each host is set up only while its flag is false. The engine keeps a single preview
        /// handle, which MakeTalmedorForDuration also sets. Once the title flag is true, this
        /// method does not set the handle again until tabTitleInit resets it.
        /// </summary>
        void SetupTCPreviewWnd(bool bTitle)
        {
            if (bTitle)
            {
                if (_bTitlePreviewWndSetup == false)
                {
                    App.mvEngine.SetPreviewWndHandle(ctrlhostTitlePreview.Handler);
                    App.mvEngine.PreviewWinX = 0;
                    App.mvEngine.PreviewWinY = 0;
                    App.mvEngine.PreviewWinW = (int)ctrlhostTitlePreview.ActualWidth;
                    App.mvEngine.PreviewWinH = (int)ctrlhostTitlePreview.ActualHeight;
                    _bTitlePreviewWndSetup   = true;
                }
            }
            else
            {
                if (_bCreditsPreviewWndSetup == false)
                {
                    App.mvEngine.SetPreviewWndHandle(ctrlhostCreditsPreview.Handler);
                    App.mvEngine.PreviewWinX = 0;
                    App.mvEngine.PreviewWinY = 0;
                    App.mvEngine.PreviewWinW = (int)ctrlhostCreditsPreview.ActualWidth;
                    App.mvEngine.PreviewWinH = (int)ctrlhostCreditsPreview.ActualHeight;
                    _bCreditsPreviewWndSetup = true;
                }
            }
        }

        /// <summary>
        /// Showing the host also starts a fresh preview of the page; hiding it stops that page's
        /// engine preview.
        /// </summary>
        void EnableTCPreview(bool bEnable, bool bTitle)
        {
            if (bTitle)
            {
                ShowPreviewHostWnd(ctrlhostTitlePreview, bEnable);
                if (bEnable)
                {
                    tabTitlePreview();
                }
                else
                {
                    App.mvEngine.StopPreviewTC(true);
                }
            }
            else
            {
                ShowPreviewHostWnd(ctrlhostCreditsPreview, bEnable);
                if (bEnable)
                {
                    tabCreditsPreview();
                }
                else
                {
                    App.mvEngine.StopPreviewTC(false);
                }
            }
        }

        //////////////////////////////////

        void tabTitleInit()
        {
            // Only a stored value of 1 counts as enabled.
            chkTitleInclude.IsChecked = (_origTitleData.nEnabled == 1);

            // although not going to be shown, tkbTitleFontHiddenHelper still need call LOGFONT.SetFontForFontFromLogFontString 
            // due to the dependancy from tbkTitleFontPreview.FontFamily and the font based on tkbTitleFontHiddenHelper
            if (_origTitleData.nFontType == (uint)TC_FONT_TYPE.TC_FONT_DEFAULT)
            {
                rdoTitleFontDefault.IsChecked        = true;
            }
            else
            {
                rdoTitleFontUsr.IsChecked            = true;
            }

            // Background values outside the three known types leave every background radio button
            // unchanged.
            switch (_origTitleData.nBgType)
            {
                case (uint)TC_BG_TYPE.TC_BG_DEFAULT:
                    rdoTitleBGDefault.IsChecked      = true;
                    break;

                case (uint)TC_BG_TYPE.TC_BG_COLOR:
                    rdoTitleBGColor.IsChecked        = true;
                    break;

                case (uint)TC_BG_TYPE.TC_BG_IMAGE:
                    rdoTitleBGImage.IsChecked        = true;
                    break;
            }

            // A missing background image falls back to the default in both the radio buttons and
            // _origTitleData. IsFileMissing also schedules the missing-file message.
            if ((_origTitleData.nBgType == (uint)TC_BG_TYPE.TC_BG_IMAGE) &&
                 IsFileMissing(_origTitleData.sBgImage) == true)
            {
                rdoTitleBGDefault.IsChecked          = true;
                _origTitleData.nBgType               = (int)TC_BG_TYPE.TC_BG_DEFAULT;
            }

            // When the style default is flagged, the first combo item is selected; otherwise the
            // stored SDK effect is mapped to a combo index.
            if (_origTitleData.nUseDefaultTE == 1)
            {
                cmbTitleAnima.SelectedIndex = 0;
            }
            else
            {
                cmbTitleAnima.SelectedIndex = (int)MapFromSDKTextEffect((mvAppSDKLib.TC_TXTEFFECTS_TYPE)_origTitleData.nTextEffectType);
            }

            txtTitle.Text              = _origTitleData.txtInfo.sText;

            // set the font's color and logfont to the font label and text label, so teh user can see it.
            tbkTitleFontHiddenHelper.Text     = _origTitleData.txtInfo.sText; // this will cause a DependencyPropertyChanged
            
            // The stored font colour is shown opaque, whatever its alpha bits.
            Color fontColor            = MapFromARGB(_origTitleData.txtInfo.nFontColor);
            SolidColorBrush solidBrush = new SolidColorBrush(fontColor);
            // If the stored logfont string cannot be applied, the default title logfont replaces
            // it in _origTitleData and is applied instead. That second call has no catch.
            try
            {
                LOGFONT.SetFontFromLogFontString(_origTitleData.txtInfo.sLogFont, solidBrush, tbkTitleFontHiddenHelper);
            }
            catch (Exception x)
            {
                Utils.MVLOG("Exception caught at loading title logfont!\n\nDetails:\n" + 
                    x.Message + 
                    " logfont=" + _origTitleData.txtInfo.sLogFont
                );
                // fail, so revert to default
                _origTitleData.txtInfo.sLogFont = DEFAULT_TITLE_LOGFONT;
                LOGFONT.SetFontFromLogFontString(_origTitleData.txtInfo.sLogFont, solidBrush, tbkTitleFontHiddenHelper);
            }

            // normal mode doesn't support website
            //
            if (!App.mvEngine.IsForFamily((uint)APP_REG_APP_FAMILY.WITH_RENDER_HQ))
                ConfigTCTab(true);

            // Cleared so that the next title preview points the engine at the title host again.
            _bTitlePreviewWndSetup   = false;
        }

        /// <summary>
        /// The preview follows the include check box, not the new IsEnabled value.
        /// </summary>
        private void gridTitle_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // prevent firing while being constructed
            if (gridTitle == null || !gridTitle.IsLoaded)
            {
                return;
            }

            bool bEnable = (bool)chkTitleInclude.IsChecked;
            EnableTCPreview(bEnable, true);
        }

        void tabTitleConclude(bool bRender)
        {
            // Copies the controls into _curTitleData; background and font data already set by the
            // dialogs are kept as they are.
            _curTitleData.txtInfo.sText  = txtTitle.Text;
            _curTitleData.nFontType      = (rdoTitleFontUsr.IsChecked == true) 
                                            ? (uint)TC_FONT_TYPE.TC_FONT_USER : (uint)TC_FONT_TYPE.TC_FONT_DEFAULT;
            _curTitleData.nTextEffectType = (uint)MapToSDKTextEffect((TEXT_EFEECT)cmbTitleAnima.SelectedIndex);
            // -1 from MapToSDKTextEffect stored as uint is 0xFFFFFFFF, so nUseDefaultTE becomes 1;
            // any real effect gives 0.
            _curTitleData.nUseDefaultTE   = (_curTitleData.nTextEffectType == 0xFFFFFFFF) ? 1 : 0;
            _curTitleData.nEnabled        = (bool)chkTitleInclude.IsChecked ? 1 : 0;
            // Only a non-render conclude turns an image background with an empty path back to the
            // default; a render call passes the empty path through.
            if (bRender == false)
            {
                // no image was set, revert to default (the one did not load)
                if (_curTitleData.nBgType == (uint)TC_BG_TYPE.TC_BG_IMAGE &&
                    _curTitleData.sBgImage == "")
                {
                    _curTitleData.nBgType = (int)TC_BG_TYPE.TC_BG_DEFAULT;
                }
            }
            // The whole title record is sent in one call, and bRender becomes 1 or 0.
            App.mvEngine.SetTextSettings(
                    (int)TC_PAGEID.TC_PAGE_TITLE,
                    _curTitleData.txtInfo.sText,
                    _curTitleData.nFontType,
                    _curTitleData.txtInfo.nFontColor,
                    _curTitleData.txtInfo.sLogFont,
                    _curTitleData.nBgType,
                    _curTitleData.nBgColor,
                    _curTitleData.sBgImage,
                    _curTitleData.nUseDefaultTE,
                    _curTitleData.nTextEffectType,
                    _curTitleData.nEnabled,
                    bRender ? 1 : 0);
        }

        /// <summary>
        /// Does nothing while the dialog is closing or when the title is excluded. Otherwise it
        /// concludes with render, sets up the host once, then sets up and plays the title page.
        /// </summary>
        void tabTitlePreview()
        {
            if (_isClosing)
                return;

            if (chkTitleInclude.IsChecked == true)
            {
                Utils.MVLOG("tabTitlePreview");

                tabTitleConclude(true);

                SetupTCPreviewWnd(true);
                App.mvEngine.SetupPreviewTC((int)TC_PAGEID.TC_PAGE_TITLE);
                App.mvEngine.PlayPreviewTC((int)TC_PAGEID.TC_PAGE_TITLE);

                Utils.MVLOG("-done");
            }
        }

        /// <summary>
        /// Runs only when the title tab is current. Tabs are frozen and the host hidden until the
        /// deferred setup finishes.
        /// </summary>
        private void ctrlhostTitlePreview_Loaded(object sender, RoutedEventArgs e)
        {
            if (_curTab != PERSONAL_SETTING_TAB.TAB_TITLE)
                return;

            FreezeTabItemsForPreviewDelegate(true);
            ShowPreviewHostWnd(ctrlhostTitlePreview, false);
            // Background priority runs the delegate after higher-priority dispatcher work such as
            // layout.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                   new LoadTCPreviewCtrlHostDelegate(this.LoadTitlePreviewCtrlHost));
        }

        /// <summary>
        /// The one-second delay is created once and restarted on each load.
        /// </summary>
        private void LoadTitlePreviewCtrlHost()
        {
            if (_setupTitleTimer == null)
            {
                _setupTitleTimer          = new DispatcherTimer();
                _setupTitleTimer.Interval = TimeSpan.FromMilliseconds(1000);
                _setupTitleTimer.Tick    += new EventHandler(OnSetupTitlePreviewTimer);
            }
            _setupTitleTimer.Start();
        }

        /// <summary>
        /// If the host handle is still zero, nothing else happens: the timer is not restarted, the
        /// tabs stay frozen and _isTitleInitializing keeps its value.
        /// </summary>
        private void OnSetupTitlePreviewTimer(object sender, EventArgs e)
        {
            _setupTitleTimer.Stop();

            if (ctrlhostTitlePreview.Handler != IntPtr.Zero)
            {
                Utils.MVLOG("Loading title preview host");
                if (chkTitleInclude.IsChecked == true)
                {
                    ShowPreviewHostWnd(ctrlhostTitlePreview, true);
                    tabTitlePreview();
                }
                else
                {
                    SetupTCPreviewWnd(true);
                }
                // Clearing this flag is what lets the title event handlers trigger previews from
                // now on.
                _isTitleInitializing = false;
                FreezeTabItemsForPreviewDelegate(false);
                Utils.MVLOG("- done");
            }
        }

        private void ctrlhostTitlePreview_Paint(object sender, RoutedEventArgs e)
        {
        }

        // Title Tab UI events
        //
        private void btnTitlePreview_Click(object sender, RoutedEventArgs e)
        {
            tabTitlePreview();
        }

        private void cmbTitleAnima_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the SelectionChanged event from bubbling to parent
            // elements.
            e.Handled = true;
            if (_isTitleInitializing == false)
            {
                tabTitlePreview();
            }
        }

        private void rdoTitleFontDefault_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the default radio takes effect directly, with no dialog.
            _curTitleData.nFontType = (int)TC_FONT_TYPE.TC_FONT_DEFAULT;
            if (_isTitleInitializing == false)
            {
                tabTitlePreview();
            }
        }

        private void rdoTitleFontUsr_Click(object sender, RoutedEventArgs e)
        {
            SelectTCFont(true);
        }

        private void btnTitleFontUsr_Click(object sender, RoutedEventArgs e)
        {
            SelectTCFont(true);
        }

        /// <summary>
        /// Only records the colour as hex and the font as a LOGFONT string. SelectTCFont sets the
        /// font type and previews after the dialog returns OK.
        /// </summary>
        private void fontDlg_TitleDialogApplied(object sender, DialogAppliedEventsArgs e)
        {           
            _curTitleData.txtInfo.nFontColor = Utils.GetHexFromColor(e.FontItem.Foreground.Color);
            LOGFONT lf = new LOGFONT(e.FontItem);
            _curTitleData.txtInfo.sLogFont = lf.ToString();
        }

        private void rdoTitleBGDefault_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the default radio takes effect directly, with no dialog.
            _curTitleData.nBgType                = (int)TC_BG_TYPE.TC_BG_DEFAULT;
            if (_isTitleInitializing == false)
            {
                tabTitlePreview();
            }
        }

        private void rdoTitleBGColor_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundColor(true);
        }

        private void btnTitleBGColor_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundColor(true);
        }

        private void rdoTitleBGImage_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundImage(true);
        }

        private void btnTitleBGImage_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundImage(true);
        }

        private void txtTitle_LostFocus(object sender, RoutedEventArgs e)
        {
            // Previewing concludes the tab, so the edited text reaches the engine when the box
            // loses focus.
            if (_isTitleInitializing == false)
            {
                tabTitlePreview();
            }
        }
        #endregion

    }
}
