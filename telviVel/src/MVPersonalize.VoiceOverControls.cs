/*
 * Drives the voice-over tab of the personalize dialog by passing slider, button and timer events
 * to the shared App.mvEngine and redrawing the controls from what the engine reports. Recording
 * runs through _voiceOverRecordingState: StopRecording moves it through STOPPING to NULL, and
 * CheckRemoveVoiceOver acts only when it is NULL. The slider's bars and ticks are rebuilt by
 * UpdateControlVoiceOver from _dcSegBoundList and the engine's clip list, so undo, redo, removal
 * and stopping a recording all end by calling it. Seeking writes the slider value while preview is
 * paused or stopped, which makes the ValueChanged handler seek the engine, and seeks the engine
 * directly while playing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace telviVel
{
	public partial class MVPersonalize : Toolbox.Dialog
	{
		void StopRecording()
		{
			// Goes on only when the state is exactly STOP; any other state returns at once without
			// touching the engine or the controls.
			if (_voiceOverRecordingState != VO_RECORD_STATE.STOP)
				return;
			// STOPPING marks the stop as in progress until the final assignment sets NULL, so
			// CheckRemoveVoiceOver stays inactive throughout.
			_voiceOverRecordingState = VO_RECORD_STATE.STOPPING;

			PauseVoiceOverPreview();

			double start;
			int CountOverlap;
			App.mvEngine.StopRecord(out start, out CountOverlap);

			// If the new recording overlaps existing clips, the clip is added only when the user
			// picks OK; Cancel leaves no clip added.
			if (CountOverlap > 0) //has overlap
			{
				MessageBoxResult mbResult = MessageBox.Show(Properties.Resources.MVPersonalizeVOMsgClipOverlapPrompt, Properties.Resources.MVGeneralVoiceOver, MessageBoxButton.OKCancel);
				if (mbResult == MessageBoxResult.OK)
				{
					App.mvEngine.AddRecordClip();
				}		
			}
			else
			{
				App.mvEngine.AddRecordClip();
			}

			this.tbkRecord.Text = Properties.Resources.MVPersonalizeBtnStartRecord;
			this.ellipseStartRecord.Visibility = Visibility.Visible;
			this.rectStopRecord.Visibility = Visibility.Hidden;

			sldrVoiceOver.Thumb.IsEnabled = true;
			this.sldrVoiceOver.IsMoveToPointEnabled = true;
			this.btnVoiceOverBack.IsEnabled = true;
			this.btnVoiceOverForward.IsEnabled = true;
			this.btnVoiceOverPlay.IsEnabled = true;			

			tabCredits.IsEnabled = true;
			tabTitle.IsEnabled = true;
			tabSettings.IsEnabled = true;
			tabDuration.IsEnabled = true;
			tabWatermark.IsEnabled = true;

			// The temporary bar drawn while recording is removed before UpdateControlVoiceOver
			// redraws the stored clips as permanent bars.
			sldrVoiceOver.RemoveTempBar();

			UpdateControlVoiceOver();

			// The engine's preview position is read back so the slider and the time display match
			// where the engine stopped.
			double posPreviewVO;
			App.mvEngine.GetPreviewPosVO( out posPreviewVO);

			sldrVoiceOver.Value = posPreviewVO;
			UpdateDurationDisplay(posPreviewVO);

			_voiceOverRecordingState = VO_RECORD_STATE.NULL;

			// Re-enables the button that btnRecord_Click disabled before calling ToggleRecord.
			btnRecord.IsEnabled = true;
		}

		void VoiceOverBackward() { VoiceOverSeekToSnapPoint(true); }
		void VoiceOverForward() { VoiceOverSeekToSnapPoint(false); }

		/// <summary>
		/// Snaps to the next segment boundary. With boundaries 0, 5, 12 and the slider at 7, going
		/// back lands on 5 and going forward lands on 12. A value exactly on a boundary counts as
		/// the end of the segment before it when going back and the start of the segment after it
		/// when going forward. Values outside all segments are handled after the loop.
		/// </summary>
		void VoiceOverSeekToSnapPoint(bool isSeekingBackward)
		{
			uint ucBoundaryCount;
			App.mvEngine.GetTLSegBoundCount(out ucBoundaryCount);

			uint ucIndex;
			double start;
			double end;

			for (ucIndex = 0; ucIndex < ucBoundaryCount-1; ++ucIndex)
			{
				App.mvEngine.GetTLSegBoundInfo(ucIndex, out start);
				App.mvEngine.GetTLSegBoundInfo(ucIndex+1, out end);

				if (isSeekingBackward)
				{
					if (start < sldrVoiceOver.Value && sldrVoiceOver.Value <= end)
					{
						// Setting the slider value while paused or stopped relies on
						// sldrVoiceOver_ValueChanged to seek the engine; while playing the engine
						// is sought directly.
						if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED ||
								_voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
							sldrVoiceOver.Value = start;
						else if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
							App.mvEngine.SeekPreviewToPosVO(start);
						return;
					}
				}
				else
				{
					if (start <= sldrVoiceOver.Value && sldrVoiceOver.Value < end)
					{
						if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED ||
								_voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
							sldrVoiceOver.Value = end;
						else if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
							App.mvEngine.SeekPreviewToPosVO(end);
						return;
					}
				}
			}

			double firstStart, lastEnd;

			App.mvEngine.GetTLSegBoundInfo(0, out firstStart);
			App.mvEngine.GetTLSegBoundInfo(ucBoundaryCount-1, out lastEnd);

			// Going back from past the last boundary lands on the last boundary; going back from
			// at or before the first boundary lands on 0.
			if (isSeekingBackward)
			{
				if (sldrVoiceOver.Value > lastEnd)
				{
					if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED ||
							_voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
						sldrVoiceOver.Value = lastEnd;
					else if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
						App.mvEngine.SeekPreviewToPosVO(lastEnd);
				}
				else if (sldrVoiceOver.Value <= firstStart)
				{
					if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED ||
						_voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
						sldrVoiceOver.Value = 0;
					else if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
						App.mvEngine.SeekPreviewToPosVO(0);
				}
			}
			else
			{
				// Going forward from before the first boundary lands on it; going forward from at
				// or after the last boundary lands on the full preview duration.
				if (sldrVoiceOver.Value < firstStart)
				{
					if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED ||
						_voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
						sldrVoiceOver.Value = firstStart;
					else if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
						App.mvEngine.SeekPreviewToPosVO(firstStart);
				}
				else if (sldrVoiceOver.Value >= lastEnd)
				{
					if (_voiceOverPreviewState == MV_PREVIEW_STATE.PAUSED ||
						_voiceOverPreviewState == MV_PREVIEW_STATE.STOPPED)
						sldrVoiceOver.Value = _voiceOverPreviewDuration;
					else if (_voiceOverPreviewState == MV_PREVIEW_STATE.PLAYING)
						App.mvEngine.SeekPreviewToPosVO(_voiceOverPreviewDuration);
				}
			}
		}

		/// <summary>
		/// Undo and redo both change the engine's clip list, then pause preview and rebuild the
		/// bars and the undo and redo button states.
		/// </summary>
		void VoiceOverUndo()
		{
			App.mvEngine.UndoRecord();
			PauseVoiceOverPreview();
			UpdateControlVoiceOver();
		}

		void VoiceOverRedo()
		{
			App.mvEngine.RedoRecord();
			PauseVoiceOverPreview();
			UpdateControlVoiceOver();
		}

		/// <summary>
		/// Does nothing until segment boundaries have been stored; otherwise it clears every bar,
		/// sets the boundaries as slider ticks, draws one bar per recorded clip, and enables undo
		/// or redo only when the engine reports exactly 1 for it.
		/// </summary>
		void UpdateControlVoiceOver()
		{
			if (_dcSegBoundList != null && _dcSegBoundList.Count > 0)
			{
				sldrVoiceOver.ClearAllBars();
				sldrVoiceOver.Ticks = _dcSegBoundList;

				uint ucIndex = 0;
				double start;
				double end;
				string szAudioPath;

				uint ucClipCount = 0;
				uint ucRealClipCount = 0; App.mvEngine.GetRecordClipsCount(out ucClipCount);
				if (ucRealClipCount != ucClipCount)
					_isVoiceOverInTalmedor = true;
				else
					_isVoiceOverInTalmedor = false;

				for (ucIndex = 0; ucIndex < ucClipCount; ++ucIndex)
				{
					App.mvEngine.GetRecordClipsInfo(ucIndex, out start, out end, out szAudioPath);
					Brush brush = (Brush)FindResource("CommonVoiceOverBrush");
					sldrVoiceOver.CreateBar(start, end, Toolbox.MagicMomentBarType.MVBAR_VO_RECORD, brush);
				}

				int canUndo = 0;
				int canRedo = 0;
				App.mvEngine.CanUndoRedoRecord(out canUndo, out canRedo);
				this.btnVoiceOverUndo.IsEnabled = (canUndo == 1) ? true : false;
				this.btnVoiceOverRedo.IsEnabled = (canRedo == 1) ? true : false;
			}
		}

		/// <summary>
		/// While no recording is in progress, looks for a clip whose range includes the slider
		/// position, with both ends counting; a hit pauses preview and shows the remove popup, a
		/// miss closes any open popup.
		/// </summary>
		void CheckRemoveVoiceOver()
		{
			if (_isVoiceOverInTalmedor &&
					_voiceOverRecordingState == VO_RECORD_STATE.NULL)
			{
				double curTime = sldrVoiceOver.Value;

				uint ucClipCount;
				App.mvEngine.GetRecordClipsCount(out ucClipCount);

				bool isInVO = false;
				for (uint ucIndex = 0; ucIndex < ucClipCount; ++ucIndex)
				{
					double start;
					double end;
					string filepath;

					App.mvEngine.GetRecordClipsInfo(ucIndex, out start, out end, out filepath);
					if (curTime >= start && curTime <= end)
					{
						isInVO = true;
						break;
					}
				}

				if (isInVO)
				{
					PauseVoiceOverPreview();
					OpenRemoveVoiceOverPopup();
				}
				else
				{
					if (popupRemoveVoiceOver.IsOpen)
						CloseRemoveVoiceOverPopup();
				}
			}
		}

		/// <summary>
		/// Places the popup in screen coordinates: 10 units below the slider's bottom edge, and
		/// horizontally centred on the thumb's left edge shifted by 7.
		/// </summary>
		void OpenRemoveVoiceOverPopup()
		{
			if (!popupRemoveVoiceOver.IsOpen)
				popupRemoveVoiceOver.IsOpen = true;

			Point p1 = new Point(0, 0);
			Point start = this.sldrVoiceOver.PointToScreen(p1);
			Point thumbpoint = this.sldrVoiceOver.Thumb.PointToScreen(p1);

			popupRemoveVoiceOver.Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;
			popupRemoveVoiceOver.VerticalOffset = start.Y + sldrVoiceOver.ActualHeight + 10;
			popupRemoveVoiceOver.HorizontalOffset = thumbpoint.X - bdrRemoveVoiceOver.ActualWidth/2.0 + 7;
		}

		void CloseRemoveVoiceOverPopup()
		{
			if (popupRemoveVoiceOver.IsOpen)
				popupRemoveVoiceOver.IsOpen = false;
		}

		/// <summary>
		/// After the engine removes the clip under the preview position, the bars are rebuilt and
		/// the popup is closed.
		/// </summary>
		void RemoveVoiceOverClip()
		{
			double posPreviewVO;
			App.mvEngine.RemoveRecordClip(out posPreviewVO);
			UpdateControlVoiceOver();

			CloseRemoveVoiceOverPopup();
		}

		/// <summary>
		/// Returns the stored boundary list; the method below it replaces that list, which
		/// UpdateControlVoiceOver needs before it draws anything.
		/// </summary>
		public DoubleCollection CacheSegmentBoundaries()
		{
			return _dcSegBoundList;
		}

		public void GetSegBoundariesCached(DoubleCollection segBoundaryLists)
		{
			_dcSegBoundList = segBoundaryLists;
		}

#region Voice control events

		private void sldrVoiceOver_TrackGridLoaded(object sender, RoutedEventArgs e)
		{
			// A preview duration of zero or less leaves the slider maximum, the boundaries and the
			// bars unset.
			App.mvEngine.GetMVForPreviewDuration(out _voiceOverPreviewDuration);

			if (_voiceOverPreviewDuration <= 0)
				return;

			sldrVoiceOver.Maximum = _voiceOverPreviewDuration;

			LoadSegmentBoundary();
			UpdateControlVoiceOver();
		}

		private void ctrlhostVoiceOverPreview_Paint(object sender, RoutedEventArgs e)
		{
		}

		private void btnVoiceOverPlay_Click(object sender, RoutedEventArgs e)
		{
			PlayPausePreview();
		}

		private void btnRecord_Click(object sender, RoutedEventArgs e)
		{
			// Disabled here so a second click can't start another toggle; StopRecording enables it
			// again when it finishes.
			this.btnRecord.IsEnabled = false;
			ToggleRecord();
		}

		/// <summary>
		/// Shows the record dot red when the button is enabled and a greyed red when it is
		/// disabled.
		/// </summary>
		private void btnRecord_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.btnRecord.IsEnabled)
			{
				this.ellipseStartRecord.Fill = Brushes.Red;
			}
			else
			{
				Color grayedRed = MapFromARGB(DISABLED_RED_COLOR);
				SolidColorBrush grayedRedBrush = new SolidColorBrush(grayedRed);
				this.ellipseStartRecord.Fill = grayedRedBrush;
			}
		}

		private void btnVoiceOverBack_Click(object sender, RoutedEventArgs e)
		{
			VoiceOverBackward();
		}

		private void btnVoiceOverForward_Click(object sender, RoutedEventArgs e)
		{
			VoiceOverForward();
		}

		private void btnVoiceOverUndo_Click(object sender, RoutedEventArgs e)
		{
			VoiceOverUndo();
		}

		private void btnVoiceOverRedo_Click(object sender, RoutedEventArgs e)
		{
			VoiceOverRedo();
		}

		private void btnRemoveVoiceOver_Click(object sender, RoutedEventArgs e)
		{
			RemoveVoiceOverClip();
		}

		private void btnMainTransportMuteAudio_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow.ToggleAudio();
			ToggleAudio();
		}

		#endregion

		#region Voice control preview events

		private void sldrVoiceOver_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			switch (_voiceOverPreviewState)
			{
				// While playing, the display follows the slider only when the user is dragging the
				// thumb or seeking; other value changes are ignored.
				case MV_PREVIEW_STATE.PLAYING:
					if (sldrVoiceOver.Thumb.IsMouseCaptured || sldrVoiceOver.IsSeeking)
						UpdateDurationDisplay(sldrVoiceOver.Value);
					break;
				case MV_PREVIEW_STATE.PAUSED:
				case MV_PREVIEW_STATE.STOPPED:
					App.mvEngine.SeekPreviewToPosVO(sldrVoiceOver.Value);
					UpdateDurationDisplay(sldrVoiceOver.Value);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Releasing the thumb seeks the engine to the final position and then checks whether that
		/// position falls inside a recorded clip.
		/// </summary>
		private void sldrVoiceOver_ThumbLostCaptured(object sender, RoutedEventArgs e)
		{
			App.mvEngine.SeekPreviewToPosVO(sldrVoiceOver.Value);
			// Check for removal of voiceover clips at the new position.
			CheckRemoveVoiceOver();
			UpdateDurationDisplay(sldrVoiceOver.Value);
		}

		private void sldrVoiceOver_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
		}
		#endregion

		private void sldrVolumeControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The IsLoaded check keeps value changes made before the slider has loaded from
			// reaching the main window or the audio.
			if (sldrVolumeControl.IsLoaded == true)
			{
				// The valume on the preview window is synchronized with personalize dialog.				
				_mainWindow.sldrVolumeControl.Value = sldrVolumeControl.Value;
				AdjustAudio(e);
			}
		}

		private void sldrVolumeControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press on the volume slider clears the main window's _bSetVolBySystem flag before
			// the user's change arrives.
			_mainWindow._bSetVolBySystem = false;
		}

		private void sldrVolumeControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (sldrVolumeControl.IsLoaded == true)
			{
				// The mixer volume is applied once the mouse is released, and a volume of zero or
				// less also mutes it.
				double currVol = sldrVolumeControl.Value;
				App.mvEngine.AdjustVistaAppMixerVolume(currVol);
				App.mvEngine.MuteVistaAppMixerVolume(currVol <= 0);
			}
		}

		private void SetupRecordDevice()
		{
			App.mvEngine.SetupRecordDevice();

			// Polls the microphone level every 50 ms at SystemIdle priority until ExitRecordDevice
			// stops the timer.
			_recordDeviceTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
			_recordDeviceTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
			_recordDeviceTimer.Tick += recordDeviceTimer_Tick;
			_recordDeviceTimer.Start();
		}

		private void recordDeviceTimer_Tick(object sender, EventArgs e)
		{
			UpdateRecordDeviceVolume();
		}

		private void UpdateRecordDeviceVolume()
		{
			int ampInDB = -50; //in db

			if (App.mvEngine.GetMicAmplitude(out ampInDB))
			{
				// Maps decibels to steps of 5 dB from -50 and scales them by a tenth. For -20 dB,
				// (30 / 5) = 6 steps, which gives 0.6 and a meter value of 0.4 times
				// MIN_RECORD_DEVICE_AMP. 0 dB gives 0 and -50 dB gives the full
				// MIN_RECORD_DEVICE_AMP.
				double ampInPt1 = Math.Floor((ampInDB + 50.0) / 5.0);
				double ampInPt5 = Math.Round(ampInPt1 / 10.0, 1);
				//the bigger the ampInPt5 is, the louder it is.
				this.prgbarVOAudioMeter.Value = (1 - ampInPt5) * MIN_RECORD_DEVICE_AMP;
			}
		}

		private void ExitRecordDevice()
		{
			// Stops and drops the timer, so a second call does nothing.
			if (_recordDeviceTimer != null)
			{
				_recordDeviceTimer.Stop();
				_recordDeviceTimer = null;
			}
		}

		private void SetupUpgradeTimer()
		{
			// The timer is created but not started here; OnUpgradeTimer stops it first, so each
			// start gives a single tick.
			_upgradeTimer = new DispatcherTimer();
			_upgradeTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			_upgradeTimer.Tick += new EventHandler(OnUpgradeTimer);
		}

		private void OnUpgradeTimer(object sender, EventArgs e)
		{
			_upgradeTimer.Stop();
			
			TYPE_OF_HTML typeOfHtml = TYPE_OF_HTML.NORMAL;
			string forWhom = App.mvEngine.ForWhom;
			// Only these two ForWhom values select the PERSONALIZE page; every other value uses
			// NORMAL.
			if (forWhom == "HPDB" || forWhom == "Netbook")
				typeOfHtml = TYPE_OF_HTML.PERSONALIZE;

			UpgradeWinForm upgradeWinForm = new UpgradeWinForm(typeOfHtml);
			upgradeWinForm.SetOwnerForEnterKeyDialog(this);
			Toolbox.Utils.ShowWinForm(upgradeWinForm, this);

            int islimitlifted = 0;
            App.mvEngine.IsLimitsLifted(out islimitlifted);
            // If the limits are still in place after the upgrade form, the tab control goes back
            // to the previous tab; otherwise the current tab becomes the usable one.
            if (islimitlifted == 0)
            {
                tabctrlPersonalize.SelectedIndex = (int)_prevTab;
                Toolbox.Utils.MVLOG("selected tab is blocked, revert to previous="+_prevTab.ToString("G"));
            }
            else
                UpdateTabInUse(_curTab);
		}

		private void UpdateTabInUse(PERSONAL_SETTING_TAB tab)
		{
			//tab upgradation
			_curUsableTab = tab;
			// Title and credits are also remembered as the last visited of those two tabs.
			if (_curUsableTab == PERSONAL_SETTING_TAB.TAB_TITLE ||
					_curUsableTab == PERSONAL_SETTING_TAB.TAB_CREDITS)
				_lastVisitedTCTab = _curUsableTab;
		}

		private bool IsLimited(mvAppSDKLib.FEATURE_LIMIT featurelimit)
		{
			int bRet = 0;
			App.mvEngine.IsLimited((int)featurelimit, out bRet);
			// Only an engine result of exactly 1 counts as limited; any other value means the
			// feature is available.
			if (bRet == 1)
				return true;
			return false;
		}
	}
}
