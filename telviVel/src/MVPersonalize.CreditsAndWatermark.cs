using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Documents;

namespace telviVel
{
	/// <summary>
	/// MVPesonalize.xaml 的互動邏輯
	/// </summary>
	public partial class MVPersonalize : Toolbox.Dialog
	{		
        /// <summary>
        /// Fills the credits controls from _origCreditsData. When a stored value can't be used, it
        /// also rewrites that value in _origCreditsData (background type, log font), so the
        /// snapshot matches what the controls show.
        /// </summary>
        private void tabCreditsInit()
        {
            // Only a value of exactly 1 checks the box; any other value leaves it unchecked.
            chkCreditsInclude.IsChecked = (_origCreditsData.nEnabled == 1);
            // Any font type other than the default one selects the user-font radio button.
            if (_origCreditsData.nFontType == (uint)TC_FONT_TYPE.TC_FONT_DEFAULT)
                rdoCreditsFontDefault.IsChecked = true;
            else
                rdoCreditsFontUsr.IsChecked = true;

            // A background type outside these three values leaves all three background radio
            // buttons as they were.
            switch (_origCreditsData.nBgType)
            {
                case (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_FOLLOWSTYLE:  rdoCreditsBGDefault.IsChecked = true; break;
                case (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_COLOR:        rdoCreditsBGColor.IsChecked = true;   break;
                case (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_IMAGE:        rdoCreditsBGImage.IsChecked = true;   break;
            }
            // An image background whose file is missing falls back to the style-following
            // background, both in the controls and in the stored original data.
            if (mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_IMAGE == (mvAppSDKLib.TEXTEFFECTS_BGTYPE)_origCreditsData.nBgType &&
                IsFileMissing(_origCreditsData.sBgImage))
            {
                rdoCreditsBGDefault.IsChecked = true;
                _origCreditsData.nBgType = (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_FOLLOWSTYLE;
            }

            // When the default text effect is in use, the first animation entry is selected and
            // nTextEffectType is ignored.
            if (_origCreditsData.nUseDefaultTE == 1)
            {
                cmbCreditsAnima.SelectedIndex = 0;
            }
            else 
            {
                // The mapped enum value is used directly as the combo index, so the combo items
                // must be in the same order as that enum.
                int idx = (int)MapFromSDKTextEffect((mvAppSDKLib.TC_TXTEFFECTS_TYPE)_origCreditsData.nTextEffectType);
                cmbCreditsAnima.SelectedIndex = idx;
            }

            txtCredits.Text = _origCreditsData.txtInfo.sText;
            // The hidden helper text block gets the same text and receives the stored font and
            // colour below.
            tbkCreditsFontHiddenHelper.Text = _origCreditsData.txtInfo.sText;
            // The stored ARGB value is turned into the brush that is applied together with the log
            // font.
            System.Windows.Media.Color clrFont = MapFromARGB(_origCreditsData.txtInfo.nFontColor);
            System.Windows.Media.SolidColorBrush brushFont = new System.Windows.Media.SolidColorBrush(clrFont);
            // If the stored log font string can't be applied, the error is logged, the stored
            // value is replaced with DEFAULT_CREDITS_LOGFONT and applied again; an exception from
            // that retry is not caught here.
            try
            {
                Toolbox.LOGFONT.SetFontFromLogFontString(_origCreditsData.txtInfo.sLogFont, brushFont, tbkCreditsFontHiddenHelper);
            }
            catch (Exception e)
            {
                string strErr = "Exception caught at loading credits logfont!\n\nDetails:\n" + e.Message + " logfont=" + _origCreditsData.txtInfo.sLogFont;
                Toolbox.Utils.MVLOG(strErr);
                _origCreditsData.txtInfo.sLogFont = DEFAULT_CREDITS_LOGFONT; // Use default
                Toolbox.LOGFONT.SetFontFromLogFontString(_origCreditsData.txtInfo.sLogFont, brushFont, tbkCreditsFontHiddenHelper);
            }

            // ConfigTCTab(false) is called only for engines outside the basic family.
            if (!App.mvEngine.IsForFamily((uint)ENGINE_TYPE.ENGINE_TYPE_FAMILY_BASIC))
            {
                ConfigTCTab(false);                
            }

            // Marks the credits preview window as not yet set up.
            _bCreditsPreviewWndSetup = false;
        }

        /// <summary>
        /// Ignores enable changes that arrive before the grid has loaded; after that it turns the
        /// preview on or off to match the include checkbox.
        /// </summary>
        private void gridCredits_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (gridCredits == null || !gridCredits.IsLoaded)
                return;

            EnableTCPreview(chkCreditsInclude.IsChecked.Value, false);
            return;
        }

        ///////////////////////////////////////////////////////
        /// conclude tab
        private void tabCreditsConclude(bool bRender)
        {
            // Copies the control state into _curCreditsData and sends every credits field to the
            // engine. bRender reaches the engine as the last argument, 1 or 0.
            _curCreditsData.txtInfo.sText = txtCredits.Text;
            _curCreditsData.nFontType = (rdoCreditsFontUsr.IsChecked.Value)? (uint)TC_FONT_TYPE.TC_FONT_USER: (uint)TC_FONT_TYPE.TC_FONT_DEFAULT;
            // The combo index is cast to TEXT_EFEECT and then mapped to the SDK effect value.
            _curCreditsData.nTextEffectType = (uint)MapToSDKTextEffect((TEXT_EFEECT)cmbCreditsAnima.SelectedIndex);
            // A mapped value of 0xFFFFFFFF stands for the default effect, so nUseDefaultTE becomes
            // 1; any other value sets it to 0.
            _curCreditsData.nUseDefaultTE   = (_curCreditsData.nTextEffectType == 0xFFFFFFFF)? 1 : 0;
            _curCreditsData.nEnabled        = (chkCreditsInclude.IsChecked.Value) ? 1 : 0;

            // bRender == true then force TC_BGTYPE_FOLLOWSTYLE in credit roll 
            if (!bRender && (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_IMAGE == _curCreditsData.nBgType &&
                "" == _curCreditsData.sBgImage)
            {
                // Reached only when bRender is false, an image background is selected and no image
                // file is set; the type is reset to the style-following background before it is
                // sent. With bRender true the stored type is sent unchanged.
                _curCreditsData.nBgType = (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_FOLLOWSTYLE;
            }

            // TYPE_CREDITROLL selects which text effect the engine updates.
            App.mvEngine.SetTextSettings((int)mvAppSDKLib.TEXTEFFECTS_TYPE.TYPE_CREDITROLL,
                                        _curCreditsData.txtInfo.sText,
                                        _curCreditsData.nFontType,
                                        _curCreditsData.txtInfo.nFontColor,
                                        _curCreditsData.txtInfo.sLogFont,
                                        _curCreditsData.nBgType, 
                                        _curCreditsData.nBgColor,
                                        _curCreditsData.sBgImage,
                                        _curCreditsData.nUseDefaultTE,
                                        _curCreditsData.nTextEffectType,
                                        _curCreditsData.nEnabled,
                                        (bRender) ?1:0);

            return;
        }

        ///////////////////////////////////////////////////////
        /// preview credits tab
        private void tabCreditsPreview()
        {
            // No preview work is done while the dialog is closing.
            if (_isClosing)
                return;

            // Without credits included nothing is sent or played.
            if (chkCreditsInclude.IsChecked == true)
            {
                Toolbox.Utils.MVLOG("tabCreditsPreview");
                // The current control values are pushed to the engine first, so the preview plays
                // them. Then the preview window is set up, and only then is the credit roll
                // prepared and played.
                tabCreditsConclude(true); // bRender = true

                SetupTCPreviewWnd(false);
                            
                App.mvEngine.SetupPreviewTC((int)mvAppSDKLib.TEXTEFFECTS_TYPE.TYPE_CREDITROLL);
                App.mvEngine.PlayPreviewTC((int)mvAppSDKLib.TEXTEFFECTS_TYPE.TYPE_CREDITROLL);

                Toolbox.Utils.MVLOG("-done");
            }
        }

        /// <summary>
        /// Runs only while the credits tab is current. The tab items stay frozen until
        /// OnSetupCreditsPreviewTimer finds a native handle on the host.
        /// </summary>
        private void ctrlhostCreditsPreview_Loaded(object sender, RoutedEventArgs e)
        {
            if (_curTab != PERSONAL_SETTING_TAB.TAB_CREDITS)
                return;

            FreezeTabItemsForPreviewDelegate(true);
            ShowPreviewHostWnd(ctrlhostCreditsPreview, false);
            // Background priority lets pending layout and rendering finish before the setup timer
            // starts.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                        new LoadTCPreviewCtrlHostDelegate(LoadCreditsPreviewCtrlHost));
            return;
        }

        private void LoadCreditsPreviewCtrlHost()
        {
            // The timer and its Tick handler are created only once, so repeated loads don't add
            // duplicate handlers. Each call just restarts the timer for a single 1000 ms tick.
            if (_setupCreditsTimer == null)
            {
                _setupCreditsTimer = new DispatcherTimer();
                _setupCreditsTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                _setupCreditsTimer.Tick += new EventHandler(OnSetupCreditsPreviewTimer);
            }
            _setupCreditsTimer.Start();
            
            return;            
        }

        /// <summary>
        /// Give WPF a chance to sleep then setup credits preview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSetupCreditsPreviewTimer(object sender, EventArgs e)
        {
            // Stopping first makes the tick one-shot. If the host still has no handle, nothing
            // else happens and the timer is not restarted, so the tab items stay frozen and
            // _isCreditInitializing keeps its value.
            _setupCreditsTimer.Stop();
            
            // if preview window already created then start preview
            if (ctrlhostCreditsPreview.Handler != IntPtr.Zero)
            {
                Toolbox.Utils.MVLOG("Loading credits preview host");
                
                // With credits included the host window is shown before the preview plays;
                // otherwise only the preview window is set up.
                if (chkCreditsInclude.IsChecked.Value)
                {
                    ShowPreviewHostWnd(ctrlhostCreditsPreview, true);
                    tabCreditsPreview();
                }
                else
                {
                    SetupTCPreviewWnd(false);
                }

                // From here on, control events such as text, font, background or animation changes
                // re-run the preview.
                _isCreditInitializing = false;
                FreezeTabItemsForPreviewDelegate(false);
                Toolbox.Utils.MVLOG("-done");
            }

            return;
        }

        private void ctrlhostCreditsPreview_Paint(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void btnCreditsPreview_Click(object sender, RoutedEventArgs e)
        {
            tabCreditsPreview();
            return;
        }

        private void cmbCreditsAnima_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event is marked handled so it doesn't reach handlers further up, and no preview
            // is played during initialization.
            e.Handled = true;
            if (_isCreditInitializing == true)
                return;

            tabCreditsPreview();
            return;
        }

        private void rdoCreditsFontDefault_Click(object sender, RoutedEventArgs e)
        {
            // The font type is stored even during initialization; only the preview waits.
            _curCreditsData.nFontType = (uint)TC_FONT_TYPE.TC_FONT_DEFAULT;
            if (_isCreditInitializing == true)
                return;

            tabCreditsPreview(); // will use default font
            return;
        }

        private void rdoCreditsFontUsr_Click(object sender, RoutedEventArgs e)
        {
            // Both this radio button and the user-font button call SelectTCFont with false.
            SelectTCFont(false);    // preview == false
            return;
        }

        private void btnCreditsFontUsr_Click(object sender, RoutedEventArgs e)
        {
            SelectTCFont(false);     // preview == false
            return;
        }

        private void fontDlg_CreditsDialogApplied(object sender, Toolbox.DialogAppliedEventsArgs e)
        {
            // Stores the chosen colour as a hex value and the font as a LOGFONT string; no preview
            // is played from here.
            _curCreditsData.txtInfo.nFontColor = Toolbox.Utils.GetHexFromColor(e.FontItem.Foreground.Color);
            Toolbox.LOGFONT lf = new Toolbox.LOGFONT(e.FontItem);
            _curCreditsData.txtInfo.sLogFont = lf.ToString();
            return;
        }

        private void rdoCreditsBGDefault_Click(object sender, RoutedEventArgs e)
        {
            // As with the default font, the value is stored before the initialization check.
            _curCreditsData.nBgType = (uint)mvAppSDKLib.TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_FOLLOWSTYLE;
            if (_isCreditInitializing == true)
                return;

            tabCreditsPreview(); // will use default bg
            return;
        }

        private void rdoCreditsBGColor_Click(object sender, RoutedEventArgs e)
        {
            // The colour radio button and the colour button share the same
            // SelectTCBackgroundColor(false) call.
            SelectTCBackgroundColor(false); // preview == false
            return;
        }

        private void btnCreditsBGColor_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundColor(false);     // preview == false
            return;
        }

        private void btnCreditsBGImage_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundImage(false);     // preview == false
            return;
        }

        /// <summary>
        /// The image radio button and the image button share the same
        /// SelectTCBackgroundImage(false) call.
        /// </summary>
        private void rdoCreditsBGImage_Click(object sender, RoutedEventArgs e)
        {
            SelectTCBackgroundImage(false);     // preview == false
            return;
        }

        private void txtCredits_LostFocus(object sender, RoutedEventArgs e)
        {
            // redraw credits' preview when the credits text box loses focus and credits are not initializing
            if (_isCreditInitializing == true)
                return;

            tabCreditsPreview();
            return;
        }

        #region Watermark
        /// <summary>
        /// The handler removes itself on the first layout pass, so tabWatermarkInit runs only once
        /// and only after the border has an actual size.
        /// </summary>
        private void bodrWatermarkPreview_LayoutUpdated(object sender, EventArgs e)
        {
            bodrWatermarkPreview.LayoutUpdated -= new EventHandler(bodrWatermarkPreview_LayoutUpdated);
            tabWatermarkInit();
        }
        private void tabWatermarkInit()
        {
            bool bNoWatermark = false;

            #region get sdk watermark data
            App.mvEngine.GetWatermarkInfo(out _curWatermarkData.sFile,
                                            out _curWatermarkData.rcCrop,
                                            out _curWatermarkData.rcTarget,
                                            out _curWatermarkData.dOpacity);
            #endregion

            #region get sdk copyright data

            App.mvEngine.GetCopyrightInfo(out _curCopyrightData.nEnabled,
                                            out _curCopyrightData.txtInfo.sText,
                                            out _curCopyrightData.txtInfo.nFontColor,
                                            out _curCopyrightData.txtInfo.sLogFont,
                                            out _curCopyrightData.nTextEffectType,
                                            out _curCopyrightData.rcTarget,
                                            out _curCopyrightData.nUseBgColor,
                                            out _curCopyrightData.nBgColor,
                                            out _curCopyrightData.dBgOpacity);

            // A null or empty log font from the engine is replaced with DEFAULT_COPYRIGHT_LOGFONT
            // before the _orig values are taken, so the _orig values get the default as well.
            if (_curCopyrightData.txtInfo.sLogFont == null || _curCopyrightData.txtInfo.sLogFont == "")
            {
                _curCopyrightData.txtInfo.sLogFont = DEFAULT_COPYRIGHT_LOGFONT;
            }
            #endregion

            _origWatermarkData = _curWatermarkData;
            _origCopyrightData = _curCopyrightData;

            // The slider shows transparency, which is one minus opacity: an opacity of 0.75 shows
            // as 0.25.
            sldrLogo1Trans.Value = 1.0 - _curWatermarkData.dOpacity;
            // An empty file name skips loading, and a failed load or placement leads to the same
            // empty-state layout.
            if ("" == _origWatermarkData.sFile 
                || gridWatermarkImage_SetImageSource(_origWatermarkData.sFile, _origWatermarkData.rcCrop, _origWatermarkData.rcTarget) == false)
            {   // no previous watermark setting, then initial as invisible
                sldrLogo1Trans.Value = 0;
                // An aspect ratio of 1.0 keeps the resize adorner square while the box is empty.
                _dWatermarkImageAR = 1.0;
                // The empty box is parked with its bottom-right corner at 90% of the border width
                // and 80% of its height: a 400×300 border and a 100×50 box give a margin of (260,
                // 190).
                double dX = bodrWatermarkPreview.ActualWidth * 0.9 - gridWatermarkImage.ActualWidth;
                double dY = bodrWatermarkPreview.ActualHeight * 0.8 - gridWatermarkImage.ActualHeight;
                gridWatermarkImage.Margin = new Thickness(dX, dY, 0, 0);
                gridWatermarkImage_SetupResizeAdorner();
                bNoWatermark = true;
            }

            // initial select adorner
            toggleSelectRemove(bNoWatermark);

            if (_bAllowCopyright)
            {
                // Copyright
                SetCopyrightInfoToUI(_origCopyrightData);
            }
            else
            {
                // Hidden keeps the group box's layout space, while Collapsed takes the overlay out
                // of layout.
                grpboxCopyright.Visibility = Visibility.Hidden;
                gridCopyrightOverlay.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Exactly one of the select and remove buttons is visible at a time.
        /// </summary>
        private void toggleSelectRemove(bool bShowSelect)
        {
            if (bShowSelect)
            {
                btnSelectWatermarkImage.Visibility = Visibility.Visible;
                btnRemoveWatermarkImage.Visibility = Visibility.Hidden;
            }
            else
            {
                btnSelectWatermarkImage.Visibility = Visibility.Hidden;
                btnRemoveWatermarkImage.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// A press while not dragging captures the mouse and records the image margin and the mouse
        /// position. A press while already dragging releases the capture instead.
        /// </summary>
        private void gridWatermarkImage_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isDragging == false)
            {
                System.Windows.Input.Mouse.Capture(gridWatermarkImage);
                double leftTablocation = 0;
                double topTablocation = 0;
                if (gridWatermarkImage.Margin != null)
                {
                    leftTablocation = gridWatermarkImage.Margin.Left;
                    topTablocation = gridWatermarkImage.Margin.Top;
                }
                // Both start points are kept, so each move is measured from the start of the drag,
                // not from the previous move.
                _dragWatermarkStartPos  = new Point(leftTablocation, topTablocation);
                _dragMouseStartPos      = System.Windows.Input.Mouse.GetPosition(this);
                _isDragging             = true;
            }
            else
            {
                System.Windows.Input.Mouse.Capture(null);
                _isDragging = false;
            }
            return;
        }
        private void gridWatermarkImage_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if( _isDragging == true)
            {
                // The limits are the border size minus the image size, which keeps the whole image
                // inside the border.
                Point offsetPos = GetDraggedOffset(_dragMouseStartPos, _dragWatermarkStartPos, 
                                                   bodrWatermarkPreview.ActualWidth - gridWatermarkImage.ActualWidth, 
                                                   bodrWatermarkPreview.ActualHeight - gridWatermarkImage.ActualHeight);

                gridWatermarkImage.Margin = new Thickness(offsetPos.X, offsetPos.Y, 0, 0);
            }
            return;
        }

        /// <summary>
        /// Adds the mouse movement since the drag began to the target's start position, then clamps
        /// each axis to 0..max. For example, start (50, 40), a move of (+80, -60) and limits (100,
        /// 200) give (100, 0).
        /// </summary>
        private Point GetDraggedOffset(Point ptDragOrigin, Point ptTargetStartPos, double maxOffsetX, double maxOffsetY)
        {
            Point ptMouseCurrent    = System.Windows.Input.Mouse.GetPosition(this);
            double tempPosDivisionX = (ptMouseCurrent.X - ptDragOrigin.X);
            double tempPosDivisionY = (ptMouseCurrent.Y - ptDragOrigin.Y);

            double offsetX  = ptTargetStartPos.X + tempPosDivisionX;
            double offsetY  = ptTargetStartPos.Y + tempPosDivisionY;

            if (offsetX < 0) offsetX = 0;
            else if (offsetX > maxOffsetX) offsetX = maxOffsetX;

            if (offsetY < 0) offsetY = 0;
            else if (offsetY > maxOffsetY) offsetY = maxOffsetY;

            return new Point(offsetX, offsetY);
        }
        /// <summary>
        /// Releases the capture only when a drag is in progress.
        /// </summary>
        private void gridWatermarkImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                System.Windows.Input.Mouse.Capture(null);
                _isDragging = false;
            }
            return;
        }
        private void btnSelectWatermarkImage_Click(object sender, RoutedEventArgs e)
        {
            SelectWatermarkImage();
            e.Handled = true;
            return;
        }

        /// <summary>
        /// Opens a Windows Forms file dialog in the last watermark folder stored by the engine.
        /// Only a confirmed file that also loads and places switches the buttons to remove mode and
        /// stores its folder.
        /// </summary>
        private void SelectWatermarkImage()
        {
            #region popup open file dialog to select image
            System.Windows.Forms.OpenFileDialog openImageDialog = new System.Windows.Forms.OpenFileDialog();

            string strLastFolder = "";
            App.mvEngine.GetLastStoreFolder(mvAppSDKLib.STORAGE_TYPE.ST_WATERMARK, out strLastFolder);
            openImageDialog.InitialDirectory = strLastFolder;
            openImageDialog.Multiselect = false;
            openImageDialog.Title = telviVel.Properties.Resources.MVPersonalizeOpenDlgWatermarkImageTitle;
            openImageDialog.Filter = telviVel.Properties.Resources.MVMainOpenDlgFilterPictures;
            
            DialogResult result = openImageDialog.ShowDialog();
            // Focus goes back to this dialog after the file dialog closes.
            this.Focus();
            #endregion

            // Loading runs only after the dialog returns OK. SetLastFolderPath gets the folder
            // that was read before the dialog opened.
            if (System.Windows.Forms.DialogResult.OK == result && gridWatermarkImage_SetImageSource(openImageDialog.FileName))
            {
                toggleSelectRemove(false);
                SetLastFolderPath(mvAppSDKLib.STORAGE_TYPE.ST_WATERMARK, strLastFolder, openImageDialog.FileName);
            }
            return;
        }
        /// <summary>
        /// Clears the shown image and the stored file name; the box size, position and resize
        /// adorner stay as they are.
        /// </summary>
        private void RemoveWatermarkImage()
        {
            imgWatermarkImage.Source = null;
            _curWatermarkData.sFile = "";
            toggleSelectRemove(true);
            return;
        }
        /// <summary>
        /// Keeps the trailing backslash, so D:\img\logo.png gives D:\img\. A path with no backslash
        /// gives an empty folder, because LastIndexOf returns -1. The engine is told only when the
        /// folder differs from oldFolder.
        /// </summary>
        private void SetLastFolderPath(mvAppSDKLib.STORAGE_TYPE type, string oldFolder, string newPath)
        {
            string newFolder = newPath;
            newFolder = newFolder.Substring(0, newFolder.LastIndexOf("\\") + 1);
            
            if (newFolder != oldFolder)
            {
                App.mvEngine.SetLastStoreFolder(type, newFolder);  //Store new folder so that user can locate to it as soon when user open again               
            }
            return;
        }

        private bool gridWatermarkImage_SetImageSource(string imageFilePath)
        {
            // A full-image crop (0, 0, 1, 1) and an empty target mean a newly chosen image is not
            // cropped and keeps the box's current height and position.
            Rect rcNormCrop = new Rect(0.0, 0.0, 1.0, 1.0);
            return gridWatermarkImage_SetImageSource(imageFilePath, rcNormCrop, Rect.Empty);
        }
        private bool gridWatermarkImage_SetImageSource(string imageFilePath, Rect rcNormCrop, Rect rcNormTarget)
        {
            // If the image can't be loaded, false is returned before any placement happens.
            if (!LoadWatermarkImage(imageFilePath, rcNormCrop))
                return false;

            return PlaceWatermarkTarget(rcNormTarget);
        }
        /// <summary>
        /// Sizes and positions gridWatermarkImage. A non-empty target sets the height as a fraction
        /// of the border height and the position as a fraction of the free space; an empty target
        /// keeps the current height and margin. The width always follows _dWatermarkImageAR and is
        /// capped at the border width.
        /// </summary>
        private bool PlaceWatermarkTarget(Rect rcNormTarget)
        {
            // With an aspect ratio of zero no width can be derived, so placement is refused.
            if (0 == _dWatermarkImageAR)
                return false;

            bool bPlace = (false == rcNormTarget.IsEmpty);
            double newHeight = (bPlace) ? rcNormTarget.Height * bodrWatermarkPreview.ActualHeight : gridWatermarkImage.Height;
            double newWidth = newHeight * _dWatermarkImageAR;

            // For example, a 400×300 border, target height 0.5 and ratio 4.0 give a box 150 high
            // and 600 wide. Since 600 exceeds 400, the width becomes 400 and the height 100.
            if (newWidth > bodrWatermarkPreview.ActualWidth)
            {
                newWidth = bodrWatermarkPreview.ActualWidth;
                newHeight = newWidth / _dWatermarkImageAR;
            }

            // set ui size
            if (newHeight != gridWatermarkImage.Height || newWidth != gridWatermarkImage.Width)
            {
                gridWatermarkImage.Height = newHeight;
                gridWatermarkImage.Width = newWidth;

                // The adorner is rebuilt only when the size changed, and it takes the current
                // aspect ratio.
                gridWatermarkImage_SetupResizeAdorner();
            }
            
            // set image position
            Point pt = new Point(gridWatermarkImage.Margin.Left, gridWatermarkImage.Margin.Top);
            if (bPlace)
            {
                // Target X and Y are fractions of the free space, not of the border: X 0.5 with a
                // border 400 wide and a box 100 wide gives 150, which centres the box.
                double x = rcNormTarget.X * (bodrWatermarkPreview.ActualWidth - newWidth);
                double y = rcNormTarget.Y * (bodrWatermarkPreview.ActualHeight - newHeight);
                pt.X = x;
                pt.Y = y;
            }
            // These checks clamp the position against the box's current size so that the box stays
            // inside the border.
            if (pt.X < 0)
                pt.X = 0;
            if (pt.Y < 0)
                pt.Y = 0;
            if (pt.X + gridWatermarkImage.Width > bodrWatermarkPreview.ActualWidth)
                pt.X = bodrWatermarkPreview.ActualWidth - gridWatermarkImage.Width;
            if (pt.Y + gridWatermarkImage.Height > bodrWatermarkPreview.ActualHeight)
                pt.Y = bodrWatermarkPreview.ActualHeight - gridWatermarkImage.Height;

            gridWatermarkImage.Margin = new Thickness(pt.X, pt.Y, 0, 0);

            return true;
        }

        /// <summary>
        /// Decodes the file at the border's height and shows either the whole image or a cropped
        /// part. On success it stores the file, crop and aspect ratio. Any exception shows an
        /// unsupported-file message and returns false, and the stored file, crop and ratio stay
        /// unchanged.
        /// </summary>
        private bool LoadWatermarkImage(string imageFilePath, Rect rcNormCrop)
        {
            // A missing file returns false without the message box.
            if (IsFileMissing(imageFilePath))
                return false;

            try
            {
                BitmapImage imageData = new BitmapImage();
                imageData.BeginInit();
                // Only the height is set, so WPF keeps the image's aspect ratio when decoding.
                imageData.DecodePixelHeight = (int)Math.Ceiling(bodrWatermarkPreview.ActualHeight);  // the original image too large show could cause crash problem. 
                imageData.UriSource = new Uri(imageFilePath, UriKind.Absolute);
                imageData.EndInit();
                // Cropping happens only when the normalized crop is smaller than 1 in either
                // dimension.
                if(rcNormCrop.Width < 1.0 || rcNormCrop.Height < 1.0)
                {
                    // The crop rectangle is scaled from the bitmap's Width and Height: crop (0.25,
                    // 0, 0.5, 1) on an image 200 by 100 gives (50, 0, 100, 100).
                    Int32Rect cropRect = new Int32Rect((int)(rcNormCrop.X * imageData.Width),
                                                        (int)(rcNormCrop.Y * imageData.Height),
                                                        (int)(imageData.Width * rcNormCrop.Width),
                                                        (int)(imageData.Height * rcNormCrop.Height));
                    CroppedBitmap bmCrop = new CroppedBitmap();
                    bmCrop.BeginInit();
                    bmCrop.Source = imageData;
                    bmCrop.SourceRect = cropRect;
                    bmCrop.EndInit();
                    imgWatermarkImage.Source = bmCrop;
                }
                else
                {
                    imgWatermarkImage.Source = imageData;
                }

                // This is the ratio of the cropped part: a 200×100 image with crop width 0.5 and
                // height 1 gives 100 / 100 = 1.0.
                _dWatermarkImageAR = (imageData.Width * rcNormCrop.Width) / (imageData.Height * rcNormCrop.Height);
                _curWatermarkData.sFile = imageFilePath;
                _curWatermarkData.rcCrop = rcNormCrop;
            }
            catch (Exception)
            {
                string strMsg = string.Format(telviVel.Properties.Resources.MVMainMsgFileNotSupported,imageFilePath);
                System.Windows.MessageBox.Show(strMsg, telviVel.Properties.Resources.MVGeneralFileUnsupportedTitle);

                return false;
            }
            return true;
        }

        private void btnRemoveWatermarkImage_Click(object sender, RoutedEventArgs e)
        {
            RemoveWatermarkImage();
            return;
        }

        /// <summary>
        /// Needs an adorner layer above the image. If none is found, nothing changes, including any
        /// existing adorner.
        /// </summary>
        private void gridWatermarkImage_SetupResizeAdorner()
        {
            _adornerLayer = AdornerLayer.GetAdornerLayer(gridWatermarkImage);
            if (null != _adornerLayer)
            {
                RemoveResizeAdorner();
                _resizeAdorner = new Toolbox.ResizeAdorner(gridWatermarkImage);
                // The adorner keeps resizes at the image's aspect ratio.
                _resizeAdorner.AspectRatio = _dWatermarkImageAR;
                _resizeAdorner.IsSymmetricalResized = false;
                _adornerLayer.Add(_resizeAdorner);
            }
        }

        private void RemoveResizeAdorner()
        {
            if (null != _resizeAdorner)
            {
                _adornerLayer.Remove(_resizeAdorner);
                _resizeAdorner = null;
            }
        }

        /// <summary>
        /// Turns the image box into a rectangle normalized to the border, the reverse of
        /// PlaceWatermarkTarget. X and Y are the margin divided by the free space, W and H are the
        /// size divided by the border size, and all four are rounded to three decimals. For
        /// example, border 400×300 and box 100×50 at margin (150, 125) give (0.5, 0.5, 0.25,
        /// 0.167).
        /// </summary>
        private Rect GetNormWatermarkTarget()
        {
            double rect_X = 0;
            double rect_Y = 0;
            double rect_W = 1.0;
            double rect_H = 1.0;

            if (null != bodrWatermarkPreview && null != rectWatermarkImage)
            {
                double areaW = bodrWatermarkPreview.ActualWidth;
                double areaH = bodrWatermarkPreview.ActualHeight;
                
                double maxMarginL = areaW - gridWatermarkImage.Width;
                double maxMarginT = areaH - gridWatermarkImage.Height;

                // A box exactly as wide or as tall as the border has no free space on that axis,
                // so that axis gets 0 instead of a division by zero.
                rect_X = ((0 != maxMarginL)? gridWatermarkImage.Margin.Left / maxMarginL : 0);
                rect_Y = ((0 != maxMarginT) ? gridWatermarkImage.Margin.Top / maxMarginT : 0);

                rect_W = gridWatermarkImage.Width / areaW;
                rect_H = gridWatermarkImage.Height / areaH;

                // round to 3 decimals
                rect_X = Math.Round(rect_X, 3, MidpointRounding.AwayFromZero);
                rect_Y = Math.Round(rect_Y, 3, MidpointRounding.AwayFromZero);
                rect_W = Math.Round(rect_W, 3, MidpointRounding.AwayFromZero);
                rect_H = Math.Round(rect_H, 3, MidpointRounding.AwayFromZero);
            }
            
            return new Rect(rect_X, rect_Y, rect_W, rect_H);
        }

        #region Copyright

        /// <summary>
        /// Opens the font dialog on the overlay text block, using the preview scale factor. The
        /// applied handler is attached only for this modal session and removed after ShowDialog
        /// returns.
        /// </summary>
        private void OpenCopyrightFontDialog()
        {
            double scaleFactor = GetCopyrightScaleFactor(_mainWindow.AspectRatio);
            Toolbox.BasicFontDialog fontDlg = new Toolbox.BasicFontDialog(tbkCopyrightOverlay, scaleFactor);
            fontDlg.DialogApplied += new Toolbox.DialogAppliedEventHandler(fontDlg_CopyrightApplied);
            // The sample box background is set only when the application defines
            // FontPreviewBoxBackgroundColor.
            if (System.Windows.Application.Current.TryFindResource("FontPreviewBoxBackgroundColor") != null)
            {
                System.Windows.Media.Color clrBG = (System.Windows.Media.Color)System.Windows.Application.Current.Resources["FontPreviewBoxBackgroundColor"];
                fontDlg.SetSampleBoxBackgroundColor(clrBG);
            }

            // Setting Owner keeps the font dialog above this dialog while it is open.
            fontDlg.Owner = this;
            fontDlg.ShowDialog();


            fontDlg.DialogApplied -= new Toolbox.DialogAppliedEventHandler(fontDlg_CopyrightApplied);
            fontDlg = null;
            return;
        }

        private void btnCopyrightFont_Click(object sender, RoutedEventArgs e)
        {
            OpenCopyrightFontDialog();
        }

        /// <summary>
        /// For every aspect ratio, the factor is the border's actual height divided by 349.2, so a
        /// border 698.4 high gives 2.0.
        /// </summary>
        private double GetCopyrightScaleFactor(double dAspectRatio)
        {
            if (dAspectRatio == (16.0 / 9.0))
            {
                return (bodrWatermarkPreview.ActualHeight / 349.2);
            }
            else
            {
                return (bodrWatermarkPreview.ActualHeight / 349.2);
            }
        }

        private void fontDlg_CopyrightApplied(object sender, Toolbox.DialogAppliedEventsArgs e)
        {
            // The chosen colour and font are stored only in _curCopyrightData.
            _curCopyrightData.txtInfo.nFontColor = Toolbox.Utils.GetHexFromColor(e.FontItem.Foreground.Color);
            Toolbox.LOGFONT lf = new Toolbox.LOGFONT(e.FontItem);
            _curCopyrightData.txtInfo.sLogFont = lf.ToString(); // 保存SDK自定義的字串格式
            txtCopyright.Focus(); // 讓 preview box 更新立即更新
            return;
        }

        /// <summary>
        /// Records the mouse position and the overlay's top edge. The top is derived from the
        /// bottom margin because the overlay is placed by Margin.Bottom: a border 300 high, an
        /// overlay 40 high and a bottom margin of 20 give a top of 240. A double click cancels the
        /// drag and opens the font dialog instead.
        /// </summary>
        private void gridCopyrightOverlay_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _isStartDragCopyright = true; // Start dragging copyright overlay

            _dragCopyrightMouseStartPos = System.Windows.Input.Mouse.GetPosition(this);

            double leftTablocation = 0;
            double topTablocation = 0;
            if (gridCopyrightOverlay.Margin != null)
            {
                leftTablocation = gridCopyrightOverlay.Margin.Left;
                topTablocation  = bodrWatermarkPreview.ActualHeight - (gridCopyrightOverlay.Margin.Bottom + gridCopyrightOverlay.ActualHeight);
            }
            _dragCopyrightInitialOffset = new Point(leftTablocation, topTablocation);
            System.Windows.Input.Mouse.Capture(gridCopyrightOverlay);

            //Double click copyright overlay to open font dialog
            if (e.ClickCount == 2)
            {
                _isStartDragCopyright = false;
                System.Windows.Input.Mouse.Capture(null);
                OpenCopyrightFontDialog(); //Open font dialog
            }
            
            return;
        }
        private void gridCopyrightOverlay_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The overlay moves only while the left button is still down.
            if (_isStartDragCopyright && (MouseButtonState.Pressed == System.Windows.Input.Mouse.LeftButton))
            {
                Point offsetPos = GetDraggedOffset(_dragCopyrightMouseStartPos, _dragCopyrightInitialOffset,
                                               bodrWatermarkPreview.ActualWidth - gridCopyrightOverlay.ActualWidth, 
                                               bodrWatermarkPreview.ActualHeight - gridCopyrightOverlay.ActualHeight);

                // The clamped top offset is turned back into a bottom margin: a top of 240 with a
                // border 300 high and an overlay 40 high gives a bottom margin of 20.
                gridCopyrightOverlay.Margin = new Thickness(offsetPos.X, 0, 0, bodrWatermarkPreview.ActualHeight - (gridCopyrightOverlay.ActualHeight + offsetPos.Y));
            }
            return;
        }
        private void gridCopyrightOverlay_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isStartDragCopyright)
            {
                _isStartDragCopyright = false; // End dragging copyright overlay
                // The normalized target is saved only when a drag ends, not on every move.
                _curCopyrightData.rcTarget = GetNormCopyrightTarget();
            }
            
            // The capture is released even when no drag was active.
            System.Windows.Input.Mouse.Capture(null);
            return;
        }

        private void btnCopyrightBGColor_Click(object sender, RoutedEventArgs e)
        {
            // OpenSelectColor updates nBgColor by ref, and the overlay background is then
            // repainted from it whether or not it changed.
            OpenSelectColor(ref _curCopyrightData.nBgColor);
            rectCopyrightOverlayBG.Fill = new SolidColorBrush(MapFromARGB(_curCopyrightData.nBgColor));
            return;
        }

        private void cmbCopyrightAnima_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            _curCopyrightData.nTextEffectType = (uint)MapToSDKCopyrightEffect((COPYRIGHT_EFFECT)cmbCopyrightAnima.SelectedIndex);
            return;
        }

        /// <summary>
        /// Any SDK value other than fade or ticker maps to STATIC.
        /// </summary>
        private COPYRIGHT_EFFECT MapFromSDKCopyrightEffect(uint nType)
        {
            switch (nType)
            {
                case (uint)mvAppSDKLib.TXTEFFECTS_ADDON.TXTEFFECTS_FADEINOUT: return COPYRIGHT_EFFECT.TXTEFFECTS_FADEINOUT;
                case (uint)mvAppSDKLib.TXTEFFECTS_ADDON.TXTEFFECTS_TICKERTAPE: return COPYRIGHT_EFFECT.TXTEFFECTS_TICKERTAPE;
                default: break;
            }
            return COPYRIGHT_EFFECT.TXTEFFECTS_STATIC;
        }

        /// <summary>
        /// Any value other than fade or ticker maps to the SDK static effect.
        /// </summary>
        private int MapToSDKCopyrightEffect(COPYRIGHT_EFFECT nType)
        {
            switch (nType)
            {
                case COPYRIGHT_EFFECT.TXTEFFECTS_FADEINOUT: return (int)mvAppSDKLib.TXTEFFECTS_ADDON.TXTEFFECTS_FADEINOUT;
                case COPYRIGHT_EFFECT.TXTEFFECTS_TICKERTAPE: return (int)mvAppSDKLib.TXTEFFECTS_ADDON.TXTEFFECTS_TICKERTAPE;
                default: break;
            }
            return (int)mvAppSDKLib.TXTEFFECTS_ADDON.TXTEFFECTS_STATIC;
        }

        private void SetCopyrightInfoToUI(COPYRIGHT_SETTINGS infoCopyright)
        {
            chkCopyrightInclude.IsChecked = (1 == infoCopyright.nEnabled);

            // Font
            SolidColorBrush b = new SolidColorBrush(Toolbox.Utils.GetColorFromHex(infoCopyright.txtInfo.nFontColor));

            // A log font that fails to apply is logged and replaced by DEFAULT_COPYRIGHT_LOGFONT;
            // if that retry fails, its exception is not caught.
            try
            {
                Toolbox.LOGFONT.SetFontFromLogFontString(infoCopyright.txtInfo.sLogFont, b, tbkCopyrightOverlay);
            }
            catch (Exception ex)
            {
                string strErr = "Exception caught at loading copyright logfont!\n\nDetails:\n" + ex.Message + " logfont=" + infoCopyright.txtInfo.sLogFont;
                Toolbox.Utils.MVLOG(strErr);
                infoCopyright.txtInfo.sLogFont = DEFAULT_COPYRIGHT_LOGFONT; // Default
                Toolbox.LOGFONT.SetFontFromLogFontString(infoCopyright.txtInfo.sLogFont, b, tbkCopyrightOverlay);
            }
            // The size set by the log font is then multiplied by the preview scale factor.
            tbkCopyrightOverlay.FontSize *= GetCopyrightScaleFactor(_mainWindow.AspectRatio);

            // Copyright
            txtCopyright.Text = infoCopyright.txtInfo.sText;

            // Location / size
            cmbCopyrightAnima.SelectedIndex = (int)MapFromSDKCopyrightEffect(infoCopyright.nTextEffectType);
            cmbCopyrightAnima.Visibility = Visibility.Hidden; //Hide copyright effect till next release

            // A zero-width or zero-height target means no stored position: the overlay spans the
            // border width and its margin stays as it was. Otherwise, target (0.1, 0.8, 0.8, 0.1)
            // on a 400×300 border gives width 320, left margin 40 and bottom margin 30.
            if (infoCopyright.rcTarget.Width == 0 || infoCopyright.rcTarget.Height == 0)
            {
                gridCopyrightOverlay.Width = bodrWatermarkPreview.ActualWidth;
            }
            else
            {
                gridCopyrightOverlay.Width = infoCopyright.rcTarget.Width * bodrWatermarkPreview.ActualWidth;

                double left = infoCopyright.rcTarget.Left * bodrWatermarkPreview.ActualWidth;
                double bottom = bodrWatermarkPreview.ActualHeight * (1.0 - (infoCopyright.rcTarget.Top + infoCopyright.rcTarget.Height));
                gridCopyrightOverlay.Margin = new Thickness(left, 0, 0, bottom);
            }

            chkCopyrightBkgrd.IsChecked = (1 == infoCopyright.nUseBgColor);
            rectCopyrightOverlayBG.Fill = new SolidColorBrush(MapFromARGB(infoCopyright.nBgColor));
            // The stored opacity is shown as transparency, which is one minus opacity.
            sldrCopyrightBGTrans.Value  = 1.0F - infoCopyright.dBgOpacity;

            return;
        }

        /// <summary>
        /// Reverses the layout done in SetCopyrightInfoToUI: the top comes from the bottom margin,
        /// and all four values are divided by the border size without rounding. For example, border
        /// 400×300 and an overlay 320×30 at left 40 and bottom 30 give a top of 240 and (0.1, 0.8,
        /// 0.8, 0.1). Without the border or overlay it returns the bottom strip (0, 0.9, 1, 0.1).
        /// </summary>
        private Rect GetNormCopyrightTarget()
        {
            if (null != bodrWatermarkPreview && null != gridCopyrightOverlay)
            {
                double positionTop = 0;
                if (gridCopyrightOverlay.Margin != null)
                {
                    positionTop = bodrWatermarkPreview.ActualHeight - (gridCopyrightOverlay.ActualHeight + gridCopyrightOverlay.Margin.Bottom);
                }

                return new Rect(gridCopyrightOverlay.Margin.Left / bodrWatermarkPreview.ActualWidth,
                                positionTop / bodrWatermarkPreview.ActualHeight,
                                gridCopyrightOverlay.ActualWidth / bodrWatermarkPreview.ActualWidth,
                                gridCopyrightOverlay.ActualHeight / bodrWatermarkPreview.ActualHeight);

            }
            else
                return new Rect(0, 0.9, 1.0, 0.1);
        }
        #endregion
        #endregion Watermark
    }
}
