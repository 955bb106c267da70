/*
 * Handles the main window's media lists: sorting the visual list, showing hover popups for visual
 * and music items, reacting to unsupported formats with dialogs that can remove bad files, and
 * splitting videos at a chosen time or at detected shot boundaries. The popup handlers share
 * _visualPopup, _closePopupTimer and m_bSetFocusPopup. A selected item's mouse-up or key press
 * opens the popup. Leaving the item or the popup restarts a 500 ms timer handled by
 * closePopupTimer_Tick. Splitting starts in AnalyzeBeforeSplit, which splits at once when the
 * engine already has analysis for the video, or else starts analysis and sets m_timerState.
 * SplitVideo creates the new clip, divides the shot boundaries between the two halves, shortens
 * the old clip and inserts the new one right after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using talmedor.Web.Common;
using Toolbox;
using telviVel.Properties;

namespace telviVel
{
	/// <summary>
	/// Interaction logic for MVMain.xaml
	/// </summary>
	public partial class MVMain : Toolbox.PowerAwareWindow
	{
        /// <summary>
        /// Values stored in m_timerState to mark which long-running operation is under way; in this
        /// file only ANALYZING_VIDFORSPLIT is assigned, by AnalyzeBeforeSplit when it starts
        /// analysis.
        /// </summary>
        public enum TIMERSTATE {

            NORMAL,
            ANALYZING_VIDFORSPLIT,
            SPLITTING_VIDBYSHOT,
            ADD_MEDIA,
            ADD_PROJ_MEDIA,
            CALLIN_NOW_MANUAL,
            ENHANCE_IMG,
        };

        #region Sorting
        /// <summary>
        /// Reorders _visualSourceList in place by building a SortedList from key to ID, then moving
        /// each item to its sorted position; only the options "Name" and "Date" add entries to the
        /// sorted list.
        /// </summary>
        private void SortVisual(string option)
        {
            this.listboxMainVisual.SelectedItems.Clear();
            int count = this._visualSourceList.Count;

            // The SortedList will automatically sort everything by the key (visual file name/ visual creation date).
            SortedList listSorted = new SortedList();
            foreach (VisualSource vs in this._visualSourceList)
            {
                if (option == "Name")
                {
                    // The ID is appended so that two files with the same name still get distinct
                    // keys, because SortedList.Add throws on a duplicate key; for example
                    // "clip.mp4" with IDs 3 and 12 gives "clip.mp43" and "clip.mp412", and the
                    // second sorts first since '1' comes before '3'.
                    listSorted.Add(vs.FileName + vs.ID, vs.ID);
                }
                else if (option == "Date")
                {
                    // Adding the ID as ticks (100 ns each) turns equal creation dates into
                    // distinct keys and breaks ties by ID; ID 5 shifts the date by only 500 ns.
                    listSorted.Add(vs.CreationDate.AddTicks(vs.ID), vs.ID);
                }
            }

            //Move the visual source accordingly to the SortedList's order.
            for (int i = 0; i < count; i++)
            {
                // The value at sorted position i is the ID of the item that belongs at list index
                // i.
                int vsID = (int)listSorted.GetByIndex(i);

                foreach (VisualSource vs in this._visualSourceList)
                {
                    if (vsID == vs.ID)
                    {
                        // Positions 0 to i-1 already hold sorted items and the matching item lies
                        // at index i or later, so each Move only shifts items from i onward and
                        // leaves the sorted prefix untouched.
                        _visualSourceList.Move(this._visualSourceList.IndexOf(vs), i);
                        break;
                    }
                }
            }
        }
        #endregion

        #region PopupList

         /// <summary>
         /// Down, Return or Space opens the popup for this item when it is closed, or moves
         /// keyboard focus into the open popup; Escape cancels any pending delayed close and closes
         /// the popup at once.
         /// </summary>
         private void VisualListBoxItemStyle_KeyDown(object sender, KeyEventArgs e)
        {
            DragDropListBoxItem visualListBoxItem = (DragDropListBoxItem)sender;

            if (e.Key == Key.Down || e.Key == Key.Return || e.Key == Key.Space)
            {
                if (_visualPopup == null || !_visualPopup.IsOpen)
                {
                    OpenVisualPopup(visualListBoxItem);
                }
                else
                {
                    // The popup's child is a Grid whose first child is the context control; the
                    // flag is set before focusing so that the next VisualPopup_MouseLeave returns
                    // without scheduling a close and clears the flag.
                    if (((_visualPopup.Child as Grid).Children[0]) is MVPhotoContext)
                    {
                        m_bSetFocusPopup = true;
                        ((_visualPopup.Child as Grid).Children[0] as MVPhotoContext).FocusFirstItem();
                    }
                    else if (((_visualPopup.Child as Grid).Children[0]) is MVVideoContext)
                    {
                        m_bSetFocusPopup = true;
                        ((_visualPopup.Child as Grid).Children[0] as MVVideoContext).FocusFirstItem();
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (_closePopupTimer != null)
                {
                    _closePopupTimer.Stop();
                    // Setting the timer to null makes DelayedCloseVisualPopup build a new timer
                    // tagged with whichever item it is called for next.
                    _closePopupTimer = null;
                }

                if (_visualPopup != null && _visualPopup.IsOpen)
                {                   
                    _visualPopup.IsOpen = false;
                    // Capture is released only when the popup holds it; OpenVisualPopup captures
                    // the mouse to the popup's subtree.
                    if (Mouse.Captured == _visualPopup)
                    {
                        Mouse.Capture(null);
                    }
                }
            }
        }

        private void VisualListBox_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            PauseMV();
        }

         private void VisualListBoxItemStyle_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            PauseMV();
        }

        /// <summary>
        /// Runs on mouse-up, after the press has already changed the item's selection state: a
        /// selected item opens the popup if none is open, and an unselected one closes any open
        /// popup.
        /// </summary>
        private void VisualListBoxItemStyle_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem visualListBoxItem = (DragDropListBoxItem)sender;

            if (visualListBoxItem.IsSelected)
            {
                if (_visualPopup == null || !_visualPopup.IsOpen)
                {
                    OpenVisualPopup(visualListBoxItem);
                }
            }
            else
            {
                if (_visualPopup != null && _visualPopup.IsOpen)
                {
                    CloseVisualPopup();
                }
            }
        }

        /// <summary>
        /// A selected item schedules a delayed close rather than closing at once, which leaves the
        /// pointer time to move from the item onto the popup.
        /// </summary>
        private void VisualListBoxItemStyle_MouseLeave(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem visualListBoxItem = (DragDropListBoxItem)sender;

            if (visualListBoxItem.IsSelected)
            {
                DelayedCloseVisualPopup(visualListBoxItem);
            }
        }

        /// <summary>
        /// Any pointer movement over an item stops _dropdownTimer, if one exists.
        /// </summary>
        private void VisualListBoxItemStyle_MouseMove(object sender, RoutedEventArgs e)
        {
            if (_dropdownTimer != null)
            {
                _dropdownTimer.Stop();
            }
        }

        private void VisualListBoxItemStyle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Closes only when keyboard focus moves to no element at all; moving focus to another
            // element, including into the popup, leaves the popup open.
            if (e.NewFocus == null)
            {
                if (_visualPopup != null)
                {
                    this.CloseVisualPopup();
                }
            }
        }

        /// <summary>
        /// Chooses a popup resource by the item's content type, places it relative to the item and
        /// captures the mouse to it; other content types return without opening anything.
        /// </summary>
        private void OpenVisualPopup(DragDropListBoxItem visualListBoxItem)
        {
            VisualSource visualSource = visualListBoxItem.Content as VisualSource;
            if (visualSource == null)
            {
                MusicSource musicSource = visualListBoxItem.Content as MusicSource;
                if (musicSource == null)
                {
                    return;
                }
                else
                {
                    // FindResource returns the same Popup each time, so the handler is removed
                    // before being added to keep exactly one subscription, however often the popup
                    // is opened.
                    _visualPopup = (Popup)this.FindResource("popupMusic");
                    _visualPopup.MouseLeave -= new MouseEventHandler(this.VisualPopup_MouseLeave);
                    _visualPopup.MouseLeave += new MouseEventHandler(this.VisualPopup_MouseLeave);

                    // If the shared popup is already open, its DataContext and PlacementTarget are
                    // left unchanged.
                    if (!_visualPopup.IsOpen)
                    {
                        _visualPopup.DataContext = musicSource;
                        _visualPopup.PlacementTarget = visualListBoxItem;
                        _visualPopup.IsOpen = true;
                    }
                }
                // SubTree capture sends mouse input to the popup and its descendants even while
                // the pointer is outside them.
                Mouse.Capture(_visualPopup, CaptureMode.SubTree);
                return;
            }
            // Keep only the visual under the cursor and the visuals whose info is already loaded in the selection.
            if (this.listboxMainVisual.SelectedItems.Count > 1)
            {
                // Items to drop are collected first and removed afterwards, because removing from
                // SelectedItems while enumerating it would break the loop.
                ArrayList badMediaList = new ArrayList();

                foreach (VisualSource vsInList in this.listboxMainVisual.SelectedItems)
                {
                    if (vsInList != visualSource)
                    {
                        // Other selected items whose info is not loaded are dropped from the
                        // selection; the item under the cursor stays even when its info is not
                        // loaded, and is loaded below.
                        if (!vsInList.IsInfoLoaded)
                        {
                            badMediaList.Add(vsInList);
                        }
                    }
                }

                foreach (VisualSource vsBad in badMediaList)
                {
                    this.listboxMainVisual.SelectedItems.Remove(vsBad);
                }
            }

            if (visualSource.IsUnsupported)
            {
                // The flag stops another message from opening while ShowUnsupportedMessage's modal
                // dialog is up. The first matching format flag decides the message, and no popup
                // is shown for an unsupported item in any case.
                if (!_bIsMarketingHooksOpen)
                {
                    _bIsMarketingHooksOpen = true;
                    if (visualSource.IsUpsupportedAC3)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_AC3);
                    }
                    else if (visualSource.IsUpsupportedHD)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_HD);
                    }
                    else if (visualSource.IsUpsupportedMP2)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_MP2);
                    }
                    else if (visualSource.IsUpsupportedQT)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_QT);
                    }
                    else if (visualSource.IsUpsupportedH264)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_H264);
                    }
                    else if (visualSource.IsUnsupportedMP1)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_MP1);
                    }
                    else if (visualSource.IsUpsupportedOthers)
                    {
                        ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_OTHERS);
                    }
                }
                return;
            }
            if (!visualSource.IsInfoLoaded)
            {
                // Asks the thumb manager to load the item's info before the popup is bound to it.
                App.mvThumbManager.LoadVisual(visualSource);
            }

            _visualPopup = visualSource.IsVideo ? (Popup)this.FindResource("popupVideo") : (Popup)this.FindResource("popupPhoto");
            _visualPopup.MouseLeave -= new MouseEventHandler(this.VisualPopup_MouseLeave);
            _visualPopup.MouseLeave += new MouseEventHandler(this.VisualPopup_MouseLeave);

            if (!_visualPopup.IsOpen)
            {
                // ActualHeight and ActualWidth come from the popup child's last layout and are 0
                // before it has been shown, which is why the width check below falls back to
                // offset 0.
                double visualPopupHeight = ((FrameworkElement)_visualPopup.Child).ActualHeight;
                Point p = visualListBoxItem.PointToScreen(new Point(0, 0));
                double visualListBoxItemPointToScreenY = p.Y;
                double screenHeight = SystemParameters.PrimaryScreenHeight - 30; // remove Vista start bar height from panel
                _visualPopup.DataContext = visualSource;
                _visualPopup.PlacementTarget = visualListBoxItem;
                
                _visualPopup.Placement = PlacementMode.Bottom;
                if (((FrameworkElement)_visualPopup.Child).ActualWidth == 0)
                {
                    _visualPopup.HorizontalOffset = 0;
                }
                else
                {
                    // Centres the popup under the item; for an item 200 wide and a popup 320 wide
                    // the offset is (200 - 320) / 2 = -60.
                    _visualPopup.HorizontalOffset = (visualListBoxItem.ActualWidth - ((FrameworkElement)_visualPopup.Child).ActualWidth) / 2;
                }
                _visualPopup.VerticalOffset = 0;
                // Absolute placement is used only when the popup fits neither above the item nor
                // below it. With a popup 500 high, an item at Y 300 that is 80 high, and
                // screenHeight 1050: 300 - 500 < 0, but 500 + 300 + 80 = 880 is not above 1050, so
                // Bottom placement stays; with screenHeight 770 both tests hold.
                if (visualListBoxItemPointToScreenY - visualPopupHeight < 0 && visualPopupHeight + visualListBoxItemPointToScreenY + visualListBoxItem.ActualHeight > screenHeight)
                {
                    _visualPopup.Placement = PlacementMode.Absolute;
                    _visualPopup.HorizontalOffset = visualListBoxItem.PointToScreen(new Point(0, 0)).X + (visualListBoxItem.ActualWidth - ((FrameworkElement)_visualPopup.Child).ActualWidth) / 2;
                    // Puts the popup above when the item's centre is in the lower half of the
                    // screen, otherwise below; in the example above the centre is 340 against a
                    // half-height of 385, so the popup goes below at Y 380.
                    if (visualListBoxItemPointToScreenY + visualListBoxItem.ActualHeight / 2 > screenHeight / 2)
                    {
                        _visualPopup.VerticalOffset = visualListBoxItemPointToScreenY - visualPopupHeight;
                    }
                    else
                    {
                        _visualPopup.VerticalOffset = visualListBoxItemPointToScreenY + visualListBoxItem.ActualHeight;
                    }
                }

                _visualPopup.IsOpen = true;
            }
            // Capture is taken even when the popup was already open, so a repeated open still
            // routes the mouse to it.
            Mouse.Capture(_visualPopup, CaptureMode.SubTree);
        }

        /// <summary>
        /// Shows a modal dialog for the given unsupported format. Every removal path wraps
        /// AutoRemoveBadFiles between PauseThumbGenerating and ResumeThumbGenerating.
        /// </summary>
        private void ShowUnsupportedMessage(BADFILE_MODE nUnsupportFormat)
        {
            int nVersion = 0;
            int nLimitsFlag = 0;
            App.mvEngine.IsPurchased(out nVersion);
            App.mvEngine.IsLimitsLifted(out nLimitsFlag);

            // With IsForNetbook true, HD does not match here and neither does AC3 below, so both
            // fall through to the generic message in the last branch; MP1 does the same when
            // IsBasicTheme is true.
            if (nUnsupportFormat == BADFILE_MODE.FILE_UNSUP_HD && !App.mvEngine.IsForNetbook())
            {
                // we should popup the HTML aux installation dialog automatically, if it's the trial or the 1st-party-white-label user.
                if (!App.mvEngine.IsForFamily(1) && 1 == nVersion)
                {
                    // For DownloadMessageDialog, ExitState 1 opens a server URL and 2 removes the
                    // bad files; any other value does nothing.
                    DownloadMessageDialog dlg = new DownloadMessageDialog();
                    dlg.SetMessageText(telviVel.Properties.Resources.MVInstallHDDialogtxtBlkInStallHD);
                    dlg.Owner = this;
                    dlg.ShowInTaskbar = false;
                    dlg.ShowDialog();
                    int nExitState = dlg.ExitState;
                    if (1 == nExitState)
                    {
                        App.mvEngine.OpenServerURL(18, "");
                    }
                    else if (2 == nExitState)
                    {
                        App.mvThumbManager.PauseThumbGenerating();
                        this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                        App.mvThumbManager.ResumeThumbGenerating();
                    }
                }
                else
                {
                    // For UpgradeWinForm, removal happens only when GetRemoveMediaFlag returns
                    // true after the form is shown.
                    UpgradeWinForm dlg = new UpgradeWinForm(TYPE_OF_HTML.HD_INPUT);
                    dlg.SetOwnerForEnterKeyDialog(this);
                    Utils.ShowWinForm(dlg, this);
                    if (dlg.GetRemoveMediaFlag())
                    {
                        App.mvThumbManager.PauseThumbGenerating();
                        this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                        App.mvThumbManager.ResumeThumbGenerating();
                    }
                }
            }
            else if (nUnsupportFormat == BADFILE_MODE.FILE_UNSUP_MP1 && !App.mvEngine.IsBasicTheme)
            {
                UpgradeWinForm dlg = new UpgradeWinForm(TYPE_OF_HTML.MPEG1);
                dlg.SetOwnerForEnterKeyDialog(this);
                Utils.ShowWinForm(dlg, this);
                if (dlg.GetRemoveMediaFlag())
                {
                    App.mvThumbManager.PauseThumbGenerating();
                    this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                    App.mvThumbManager.ResumeThumbGenerating();
                }
            }
            else if (nUnsupportFormat == BADFILE_MODE.FILE_UNSUP_MP2)
            {
                UpgradeWinForm dlg = new UpgradeWinForm(TYPE_OF_HTML.MPEG2);
                dlg.SetOwnerForEnterKeyDialog(this);
                Utils.ShowWinForm(dlg, this);
                if (dlg.GetRemoveMediaFlag())
                {
                    App.mvThumbManager.PauseThumbGenerating();
                    this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                    App.mvThumbManager.ResumeThumbGenerating();
                }
            }
            else if (nUnsupportFormat == BADFILE_MODE.FILE_UNSUP_H264)
            {
                UpgradeWinForm dlg = new UpgradeWinForm(TYPE_OF_HTML.H264);
                dlg.SetOwnerForEnterKeyDialog(this);
                Utils.ShowWinForm(dlg, this);
                if (dlg.GetRemoveMediaFlag())
                {
                    App.mvThumbManager.PauseThumbGenerating();
                    this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                    App.mvThumbManager.ResumeThumbGenerating();
                }
            }
            else if (nUnsupportFormat == BADFILE_MODE.FILE_UNSUP_QT)
            {
                DownloadMessageDialog dlg = new DownloadMessageDialog();
                // The message format receives an empty string and the application title.
                dlg.SetMessageText(telviVel.Properties.Resources.MVMainMsgQTInstallRequiredFormat("", App.mvEngine.MvAppTitle()));
                dlg.Owner = this;
                dlg.ShowInTaskbar = false;
                dlg.ShowDialog();
                int nExitState = dlg.ExitState;
                if (1 == nExitState)
                {
                    App.mvEngine.OpenServerURL(29, "");
                }
                else if (2 == nExitState)
                {
                    App.mvThumbManager.PauseThumbGenerating();
                    this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                    App.mvThumbManager.ResumeThumbGenerating();
                }
            }
            else if (nUnsupportFormat == BADFILE_MODE.FILE_UNSUP_AC3 && !App.mvEngine.IsForNetbook())
            {
                // we should popup the HTML aux installation dialog automatically, if it's the trial or the 1st-party-white-label user.
                if (!App.mvEngine.IsForFamily(1) && 1 == nVersion)
                {
                    DownloadMessageDialog dlg = new DownloadMessageDialog();
                    dlg.SetMessageText(telviVel.Properties.Resources.MVInstallHDDialogtxtBlkInStallAC3);
                    dlg.Owner = this;
                    dlg.ShowInTaskbar = false;
                    dlg.ShowDialog();
                    int nExitState = dlg.ExitState;
                    if (1 == nExitState)
                    {
                        App.mvEngine.OpenServerURL(32, "");
                    }
                    else if (2 == nExitState)
                    {
                        App.mvThumbManager.PauseThumbGenerating();
                        this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                        App.mvThumbManager.ResumeThumbGenerating();
                    }
                }
                else
                {
                    UpgradeWinForm dlg = new UpgradeWinForm(TYPE_OF_HTML.AC3_INPUT);
                    dlg.SetOwnerForEnterKeyDialog(this);
                    Utils.ShowWinForm(dlg, this);
                    if (dlg.GetRemoveMediaFlag())
                    {
                        App.mvThumbManager.PauseThumbGenerating();
                        this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                        App.mvThumbManager.ResumeThumbGenerating();
                    }
                }
            }
            else
            {
                DownloadMessageDialog dlg = new DownloadMessageDialog();
                dlg.SetMessageText(telviVel.Properties.Resources.MVMainMsgFileUnsupported);
                // The generic message hides the download button, so only ExitState 2 (remove the
                // files) has any effect.
                dlg.HideDownloadBtn = true;
                dlg.Owner = this;
                dlg.ShowInTaskbar = false;
                dlg.ShowDialog();
                int nExitState = dlg.ExitState;
                if (2 == nExitState)
                {
                    App.mvThumbManager.PauseThumbGenerating();
                    this._visualSourceList.AutoRemoveBadFiles(nUnsupportFormat);
                    App.mvThumbManager.ResumeThumbGenerating();
                }
            }
            // Reached after the modal dialog has closed, so another unsupported item can show its
            // message again.
            _bIsMarketingHooksOpen = false;
        }

        /// <summary>
        /// Cancels any pending delayed close; the popup is left open while the pointer is over it,
        /// so this call has no effect on a hovered popup.
        /// </summary>
        private void CloseVisualPopup()
        {
            if (_closePopupTimer != null)
            {
                _closePopupTimer.Stop();
                _closePopupTimer = null;
            }
            
            if (_visualPopup != null && !_visualPopup.IsMouseOver)
            {
                _visualPopup.IsOpen = false;
                if (Mouse.Captured == _visualPopup)
                {
                    Mouse.Capture(null);
                }
            }
        }

        /// <summary>
        /// Finds the list item that the popup belongs to, in the visual list or in the music list,
        /// and schedules a close once the pointer is over neither the popup nor that item.
        /// </summary>
        private void VisualPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualSource visualSource = _visualPopup.DataContext as VisualSource;

            DragDropListBoxItem visualListBoxItem = null;
            if (visualSource != null)
            {
                // ContainerFromItem returns null when the list has no generated container for the
                // item, which leads to the early return below.
                visualListBoxItem = (DragDropListBoxItem)this.listboxMainVisual.ItemContainerGenerator.ContainerFromItem(visualSource);
            }
            else
            {
                MusicSource musicSource = _visualPopup.DataContext as MusicSource;
                if (musicSource != null)
                {
                    visualListBoxItem = (DragDropListBoxItem)this.listboxMainMusic.ItemContainerGenerator.ContainerFromItem(musicSource);
                }
            }

            if (visualListBoxItem == null)
            {
                //This happens when HD footage is double-clicked and then quickly hovered over.
                return;
            }

            // if start to rename megapix, should not hide the popup
            if (m_bSetFocusPopup)
            {
                m_bSetFocusPopup = false;
                return;
            }

            // A set m_bPopupEnhanceFlag keeps the popup open.
            if (!visualListBoxItem.IsMouseOver && !m_bPopupEnhanceFlag)
            {
                DelayedCloseVisualPopup(visualListBoxItem);
            }
        }

        /// <summary>
        /// A single timer is reused; its Tag stays as the item it was created for until
        /// CloseVisualPopup or Escape sets the timer back to null.
        /// </summary>
        private void DelayedCloseVisualPopup(DragDropListBoxItem visualListBoxItem)
        {
            if (_closePopupTimer == null)
            {
                _closePopupTimer = new DispatcherTimer();
                _closePopupTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                _closePopupTimer.Tag = visualListBoxItem;
                _closePopupTimer.Tick += new EventHandler(this.closePopupTimer_Tick);
            }

            if (_closePopupTimer != null)
            {
                // Stop followed by Start restarts the full 500 ms countdown, so each new leave
                // pushes the close back.
                _closePopupTimer.Stop();
                _closePopupTimer.Start();
            }
        }

        /// <summary>
        /// Opens the preview tab of the video or photo dialog, but only when exactly one item is
        /// selected and it is the item that was double-clicked.
        /// </summary>
        private void VisualListBoxItemStyle_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            if (_dropdownTimer != null)
            {
                _dropdownTimer.Stop();
            }
            if (this.listboxMainVisual.SelectedItems.Count == 1)
            {
                DragDropListBoxItem visualListBoxItem = (DragDropListBoxItem)sender;
                VisualSource visualSource = (VisualSource)visualListBoxItem.Content;
                // A double-click can land on an item other than the single selected one; in that
                // case nothing opens.
                if (this.listboxMainVisual.SelectedItem != visualSource)     //Ensuring the visual is selected
                {
                    return;
                }
                if (visualSource.IsMissing)
                {
                    return;
                }
                if (visualSource.IsVideo)
                {
                    StopMusPreview();
                    // The engine timer handler is detached while the modal video dialog runs and
                    // attached again after it closes, so the main window ignores those timer
                    // updates meanwhile.
                    App.mvEngine.evTimerUpdate -= new TalmedorEventHandler(mvEngine_evTimerUpdate);
                    MVVideoDialog dlg = new MVVideoDialog();
                    dlg.CurrentTab = VIDEO_DIALOG_TAB.PREVIEW;
                    dlg.Owner = this;
                    dlg.ShowDialog();
                    App.mvEngine.evTimerUpdate += new TalmedorEventHandler(mvEngine_evTimerUpdate);
                }
                else
                {
                    MVPhotoDialog dlg = new MVPhotoDialog();
                    dlg.CurrentTab = PHOTO_DIALOG_TAB.PREVIEW;
                    dlg.Owner = this;
                    dlg.ShowDialog();
                }
            }
        }
        #endregion
        
        /// <summary>
        /// This routing used to analyze the visual before split
        /// if HX has not been called for this video, first call HX.
        /// if HX has been called, find the bestlocation around specified time
        /// </summary>
        /// 
        /// <param name="vs">Video source.</param>
        /// <param name="bMultiSplit">If true, the video is split at all its shot boundaries.</param>
        /// <param name="dblLoc">Split location used when bMultiSplit is false.</param>
        public void AnalyzeBeforeSplit(VisualSource vs, bool bMultiSplit, double dblLoc)
        {
            // Kept in fields because, when the video still needs analysis, this call returns
            // before any split happens.
            _singleSplitLoc = dblLoc;  
            _bMultiSplit = bMultiSplit;
            _vidForSplit = vs;
            if (App.mvEngine.IsMediaAnalyzed(vs.ID))
            {
                // this video has been analyzed
                _vidForSplit.IsAnalysed = true;

                // Shot boundaries are loaded before CanSplit is checked.
                App.mvEngine.LoadShotBoundary(_vidForSplit);
                if (_vidForSplit.CanSplit)
                {
                    // we'll start to split
                    if (_bMultiSplit)
                    {
                        StartSplitVidByShots(_vidForSplit);
                    }
                    else
                    {
                        SplitVidByLoc(_vidForSplit, _singleSplitLoc); 
                    }
                }
                else
                {
                    //hmm, split not supported for this video
                    System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgCantAutoSplit);
                }                
            }
            else 
            {
                // start to analyse this video
                string strMsg = String.Format(telviVel.Properties.Resources.MVVideoDialogMsgAnalysingPercent, "0");
                // The blocking progress bar starts at 0 percent while the engine analyses the
                // video.
                SetupBlockingProgressBar(strMsg);

                m_timerState = TIMERSTATE.ANALYZING_VIDFORSPLIT; 
                App.mvEngine.AnalyseHXVid(vs.ID);
            }
        }

        /// <summary>
        /// Start splitting vid by found boundaries
        /// </summary>
        /// 
        /// <param name="vs">Video source.</param>
        public void StartSplitVidByShots(VisualSource vs)
        {
            Utils.MVLOG("StartSplitVidByShots");
            const double progBarVal = 0;
            // "P0" multiplies by 100 and shows no decimals, so the bar text starts at zero
            // percent.
            string strMsg = String.Format(telviVel.Properties.Resources.MVVideoDialogMsgSplitPercent, progBarVal.ToString("P0"));
            SetupBlockingProgressBar(strMsg);

            // The splitting itself runs through the engine's timer, and this method returns
            // straight away.
            App.mvEngine.StartVideoSplittingTimer(vs);
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Split a video from the location specified
        /// </summary>
        /// 
        /// <param name="oldVs">Video source.</param>
        /// <param name="dblLoc"></param>
        public VisualSource SplitVideo(VisualSource oldVs, double dblLoc, int idxSplitBound)
        {
            // An idxSplitBound of -1 means a split at any time, as SplitVidByLoc does; any other
            // value is an index into oldVs.ShotBoundaryList.
            bool bIdxSplitBoundValid = (-1 != idxSplitBound);
            Utils.MVLOG("Split-video at " + dblLoc.ToString() + "s, shot-split=" + bIdxSplitBoundValid.ToString());

            int newVsID;
            double origVsEndTime;
            // The engine ends the old clip at the split, returns its new end time, and assigns the
            // ID of the new clip.
            App.mvEngine.SplitSourceToClips(oldVs.ID, dblLoc, out origVsEndTime, out newVsID);

            VisualSource newVs = new VisualSource();
            string tPath;
            double dStartTime, dEndTime, dDuration;
            App.mvEngine.GetCachedVideoThumbnail(oldVs.FilePath, dblLoc, out tPath);
            // An empty tPath means no cached thumbnail exists, and the engine's clip info supplies
            // the times and a thumb path. Otherwise the times are derived: a split at 12.5 of a
            // clip ending at 40 gives start 12.5, end 40 and duration 27.5.
            if ("" == tPath)
            {
                App.mvEngine.GetVideoClipInfo(newVsID, out tPath, out dStartTime, out dEndTime, out dDuration);
            }
            else
            {
                dStartTime = dblLoc;
                dEndTime = oldVs.EndTime;
                dDuration = oldVs.EndTime - dblLoc;
            }

            newVs.ID = newVsID;
            newVs.IsAddedToEngine = false; // will be set to true when the first thumb request were sent
            newVs.FileDuration = TimeSpan.FromSeconds(dDuration);
            newVs.FileSize = oldVs.FileSize;
            newVs.StartTime = dStartTime;
            newVs.EndTime = dEndTime;
            newVs.FileName = oldVs.FileName;
            newVs.FilePath = oldVs.FilePath;
            newVs.IsFromProj = oldVs.IsFromProj;
            newVs.Height = oldVs.Height;
            // A SplitParentID of -1 marks an unsplit source, so every clip points at the first
            // unsplit one: splitting A (ID 5) gives B with parent 5, and splitting B gives C with
            // parent 5 as well.
            if (-1 == oldVs.SplitParentID)
            {
                newVs.SplitParentID = oldVs.ID;
            }
            else
            {
                newVs.SplitParentID = oldVs.SplitParentID; 
            }
            // The new clip counts as having HX data when the split was at a shot boundary or the
            // old clip already had it.
            newVs.IsHXLoaded = bIdxSplitBoundValid || oldVs.IsHXLoaded;
            if (newVs.IsHXLoaded)
            {
                if (bIdxSplitBoundValid)
                {
                    // The index overload drops the boundary at the split index; the time overload
                    // drops boundaries within 0.00005 s of dblLoc.
                    DistributeShotBoundary(oldVs, newVs, idxSplitBound);
                }
                else
                {
                    DistributeShotBoundary(oldVs, newVs, dblLoc);
                }
                newVs.CanSplit = App.mvEngine.HasSplittableBounds(newVs);
                // After a shot-boundary split the earlier part is marked as not splittable, so
                // that split is not repeated on it.
                oldVs.CanSplit = !bIdxSplitBoundValid && App.mvEngine.HasSplittableBounds(oldVs);
            }

            newVs.Is16x9 = oldVs.Is16x9;
            newVs.IsAnalysed = oldVs.IsAnalysed;
            newVs.IsVideo = true;
            newVs.ThumbPath = tPath;
            newVs.Width = oldVs.Width;
            newVs.IsInfoLoaded = true;
            newVs.CreationDate = oldVs.CreationDate;

            // Duration is set before EndTime; a clip starting at 0 whose new end is 12.5 gets a
            // 12.5 s duration.
            oldVs.FileDuration = TimeSpan.FromSeconds(origVsEndTime - oldVs.StartTime); // FileDuration controls EndTime
            oldVs.EndTime = origVsEndTime;

            int index = this._visualSourceList.IndexOf(oldVs);
            // The new clip goes right after the old one; if oldVs is not in the list, IndexOf
            // gives -1 and the new clip goes to position 0.
            if (index + 1 < this._visualSourceList.Count)
            {
                this._visualSourceList.Insert(index + 1, newVs);
            }
            else
            {
                this._visualSourceList.Add(newVs);
            }
            Utils.MVLOG("- done");
            return newVs;
        }

        // special handler for multiple-shot-split case
        private void DistributeShotBoundary(VisualSource oldVs, VisualSource newVs, double dblLoc)
        {
            // Copies the boundaries, clears the old list, then hands boundaries before the split
            // time to oldVs and those after it to newVs.
            if (null == oldVs || null == oldVs.ShotBoundaryList)
            {
                return;
            }
            int nShotCount = oldVs.ShotBoundaryList.Count;
            if (0 >= nShotCount)
            {
                return;
            }

            int idx = 0;
            DoubleCollection colShotBound = new DoubleCollection();
            for (; idx < nShotCount; ++idx)
            {
                colShotBound.Add(oldVs.ShotBoundaryList[idx]);
            }

            oldVs.ShotBoundaryList.Clear();
            newVs.ShotBoundaryList = new DoubleCollection();

            for (idx = 0; idx < nShotCount; ++idx)
            {
                // Boundaries within 0.00005 s of the split go to neither clip; with a split at
                // 12.5, boundary 10.0 stays old, 20.0 goes new and 12.49999 is dropped.
                if (colShotBound[idx] < (dblLoc - 0.00005))
                {
                    oldVs.ShotBoundaryList.Add(colShotBound[idx]);
                }
                else if (colShotBound[idx] > (dblLoc + 0.00005))
                {
                    newVs.ShotBoundaryList.Add(colShotBound[idx]);
                }
            }
        }

        /// <summary>
        /// Splits the boundaries by position: those before nBoundIdx stay with oldVs, those after
        /// go to newVs, and the one at nBoundIdx is dropped; [3, 8, 15] with index 1 gives old [3]
        /// and new [15]. An out-of-range index leaves both lists unchanged.
        /// </summary>
        private void DistributeShotBoundary(VisualSource oldVs, VisualSource newVs, int nBoundIdx)
        {
            if (null == oldVs || null == oldVs.ShotBoundaryList)
            {
                return;
            }
            int nShotCount = oldVs.ShotBoundaryList.Count;
            if (0 >= nShotCount)
            {
                return;
            }
            if (nBoundIdx < 0 || nBoundIdx >= nShotCount)
            {
                return;
            }

            int idx = 0;
            DoubleCollection colShotBound = new DoubleCollection();
            for (; idx < nShotCount; ++idx)
            {
                colShotBound.Add(oldVs.ShotBoundaryList[idx]);
            }

            oldVs.ShotBoundaryList.Clear();
            newVs.ShotBoundaryList = new DoubleCollection();

            for (idx = 0; idx < nBoundIdx; ++idx)
            {
                oldVs.ShotBoundaryList.Add(colShotBound[idx]);
            }
            for (idx = nBoundIdx + 1; idx < nShotCount; ++idx)
            {
                newVs.ShotBoundaryList.Add(colShotBound[idx]);
            }
        }

        /// <summary>
        /// Splits at the first splittable boundary the engine reports and returns the new clip; it
        /// returns null with idxBound -1 when oldVs is null or no boundary is found.
        /// </summary>
        public VisualSource SplitVideoAtFirstBestBoundary(VisualSource oldVs, out int idxBound)
        {
            idxBound = -1;
            if (null == oldVs)
            {
                return null;
            }

            // CanSplit is cleared before the search, so when no boundary is found the clip stays
            // marked as not splittable.
            oldVs.CanSplit = false;

            idxBound = App.mvEngine.GetFirstSplittableBoundIdx(oldVs);
            if (-1 == idxBound)
            {
                return null;
            }

            // default behavior is to always split
            return SplitVideo(oldVs, oldVs.ShotBoundaryList[idxBound], idxBound);
        }

        /// <summary>
        /// Returns the boundary index used, held in the int dblBoundLoc, or -1 when nothing was
        /// split. On success it stores the new clip in the engine's _vsSplitCache, increments
        /// _splitIndex, and selects and scrolls to the new clip.
        /// </summary>
        private int SplitVidByShotBound(VisualSource oldVs)
        {
            int dblBoundLoc = -1;

            // default behavior is to always split
            VisualSource vs = SplitVideoAtFirstBestBoundary(oldVs, out dblBoundLoc);
            if (null == vs || -1 == dblBoundLoc)
            {
                return dblBoundLoc;
            }

            App.mvEngine._vsSplitCache = vs;
            App.mvEngine._splitIndex += 1;

            this.listboxMainVisual.SelectedItem = vs;
            this.listboxMainVisual.ScrollIntoView(vs);

            return dblBoundLoc; // resume split, if necessary
        }
        
        /// <summary>
        /// As this can be called by MVSlideBar, split at this location directly
        /// </summary>
        /// 
        /// <param name="oldVs">Video source.</param>
        /// <param name="dblLoc"></param>
        public void SplitVidByLoc(VisualSource oldVs, double dblLoc)
        {
            // Passing -1 makes SplitVideo divide the shot boundaries by time instead of by index.
            VisualSource vs = SplitVideo(oldVs, dblLoc, -1);

            this.listboxMainVisual.SelectedItem = vs;
            this.listboxMainVisual.ScrollIntoView(vs);
        }

        #region Music methods
        /// <summary>
        /// A source is valid only when it is non-null and both OriginalDuration and FileDuration
        /// are above zero.
        /// </summary>
        private bool IsValidMusicSource(MusicSource mSource)
        {
            if (mSource != null)
            {
                if ((mSource.OriginalDuration.TotalSeconds > 0) && (mSource.FileDuration.TotalSeconds > 0))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        
        /// <summary>
        /// The combo box acts as a command menu: index 0 adds music, and index n of 1 or more opens
        /// import menu n - 1, so index 2 calls OpenImportMenu(1).
        /// </summary>
        private void cmbMainMusicAdd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int nSelectedIndex = cmbMainMusicAdd.SelectedIndex;
            // Setting SelectedIndex back to -1 at the end raises this handler again, and this
            // check ends that second call.
            if (-1 == nSelectedIndex)
            {
                //deliberated title visit on focus loss
                return;
            }

            Utils.MVLOG("Add music, optionIdx=" + nSelectedIndex.ToString());
            CloseMusicWatermarkGuide();
            PauseMV();
            if (0 == nSelectedIndex)
            {
                AddMusics();
            }
            else
            {
                OpenImportMenu((uint)(nSelectedIndex - 1));
            }
            //clear out the selection
            cmbMainMusicAdd.SelectedIndex = -1;
            Utils.MVLOG("- done");
        }
        
        private void listboxMainMusic_ItemsDrop(object sender, RoutedEventArgs e)
        {
            // Reorders the music list after a drag-and-drop inside it, treating its items as
            // MusicSource.
            this.listboxMainMusic.RearrangeItemsOnDrop<MusicSource>();
        }
	}
}
