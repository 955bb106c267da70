#region using declarations

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.IO;
using System.Resources;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Interop;
using Toolbox;
using System.Security.Principal;
using telviVel.Properties;
using System.Windows.Media.Effects;

#endregion

namespace telviVel
{   
    public partial class MVMain : PowerAwareWindow
    {

        void CreateMainMenu (ContentControl container)
        {
            menuMain = new Menu ();
            MenuItem mi;
            Separator sep;

            // File menu

            mi = new MenuItem ();
            mi.Header = Properties.Resources.MVMainMenuItemFile;
            mi.PreviewMouseLeftButtonDown += new MouseButtonEventHandler (menuitemFile_PreviewMouseLeftButtonDown);
            menuitemFile = mi;
           
            MenuItem miNewProj = new MenuItem ();
            miNewProj.Header = Properties.Resources.MVMainMenuItemNewProj;
            miNewProj.Click += new RoutedEventHandler (menuitemNewProj_Click);
            miNewProj.InputGestureText = Properties.Resources.MVMainMenuShortcutNewProj;
            mi.Items.Add (miNewProj);

            MenuItem miOpenProj = new MenuItem ();
            miOpenProj.Header = Properties.Resources.MVMainMenuItemOpenProj;
            miOpenProj.Click += new RoutedEventHandler (menuitemOpenProj_Click);
            miOpenProj.InputGestureText = Properties.Resources.MVMainMenuShortcutOpenProj;
            mi.Items.Add (miOpenProj);

            MenuItem miSaveProject = new MenuItem ();
            miSaveProject.Header = Properties.Resources.MVMainMenuItemSaveProj;
            miSaveProject.Click += new RoutedEventHandler (menuitemSaveProj_Click);
            miSaveProject.InputGestureText = Properties.Resources.MVMainMenuShortcutSaveProj;
            mi.Items.Add (miSaveProject);

            MenuItem miSaveProjAs = new MenuItem ();
            miSaveProjAs.Header = Properties.Resources.MVMainMenuItemSaveProjAs;
            miSaveProjAs.Click += new RoutedEventHandler (menuitemSaveProjAs_Click);
            mi.Items.Add (miSaveProjAs);

            sep = new Separator ();
            mi.Items.Add (sep);

            MenuItem miSaveTalmedor;
            if (!App.mvEngine.IsForFamily (1)) 
            {
                miSaveTalmedor = new MenuItem ();
                miSaveTalmedor.Header = Properties.Resources.MVMainMenuItemSaveShare;
                miSaveTalmedor.Click += new RoutedEventHandler (menuitemSaveShare_Click);
                mi.Items.Add (miSaveTalmedor);

                sep = new Separator ();
                mi.Items.Add (sep);
            }

            menuitemMRU1 = new MenuItem ();
            menuitemMRU1.Header = "----";
            menuitemMRU1.Click += new RoutedEventHandler (menuitemMRU1_Click);
            menuitemMRU1.Visibility = Visibility.Collapsed;
            menuitemMRU1.Style = (Style) FindResource ("MRUMenuItemStyle");
            mi.Items.Add (menuitemMRU1);

            menuitemMRU2 = new MenuItem ();
            menuitemMRU2.Header = "----";
            menuitemMRU2.Click += new RoutedEventHandler (menuitemMRU2_Click);
            menuitemMRU2.Visibility = Visibility.Collapsed;
            menuitemMRU2.Style = (Style) FindResource ("MRUMenuItemStyle");
            mi.Items.Add (menuitemMRU2);

            menuitemMRU3 = new MenuItem ();
            menuitemMRU3.Header = "----";
            menuitemMRU3.Click += new RoutedEventHandler (menuitemMRU3_Click);
            menuitemMRU3.Visibility = Visibility.Collapsed;
            menuitemMRU3.Style = (Style) FindResource ("MRUMenuItemStyle");
            mi.Items.Add (menuitemMRU3);

            menuitemMRU4 = new MenuItem ();
            menuitemMRU4.Header = "----";
            menuitemMRU4.Click += new RoutedEventHandler (menuitemMRU4_Click);
            menuitemMRU4.Visibility = Visibility.Collapsed;
            menuitemMRU4.Style = (Style) FindResource ("MRUMenuItemStyle");
            mi.Items.Add (menuitemMRU4);

            menuitemMRUSeparator = new Separator ();
            menuitemMRUSeparator.Visibility = Visibility.Collapsed;
            mi.Items.Add (menuitemMRUSeparator);

            miSaveProject = new MenuItem ();
            miSaveProject.Header = Properties.Resources.MVGeneralBtnExit; // "Exit";
            miSaveProject.Click += new RoutedEventHandler (menuitemExit_Click);
            miSaveProject.InputGestureText = "Alt+F4";
            mi.Items.Add (miSaveProject);

            menuMain.Items.Add (mi);

            // Help menu

            mi = new MenuItem ();
            mi.Header = Properties.Resources.MVMainMenuItemHelp;
            mi.PreviewMouseLeftButtonDown += new MouseButtonEventHandler (menuitemHelp_PreviewMouseLeftButtonDown);
            menuitemHelp = mi;

            MenuItem miUsingReveal = new MenuItem ();
            miUsingReveal.Header = Properties.Resources.MVMainMenuItemUsingAPFormat (App.mvEngine.MvAppTitle ());
            miUsingReveal.Click += new RoutedEventHandler (menuitemUsingAP_Click);
            miUsingReveal.InputGestureText = "F1";
            mi.Items.Add (miUsingReveal);

            //Free registration
            MenuItem miFInfo = new MenuItem();
            miFInfo.Header = Properties.Resources.MVMainMenuItemFreeRegistration;
            miFInfo.Click += new RoutedEventHandler(menuitemFreeRegistration_Click);
            menuitemFreeRegistration = miFInfo;
            mi.Items.Add(miFInfo);
            
            MenuItem miOnlineSupport = new MenuItem();
            miOnlineSupport.Header = Properties.Resources.MVMainMenuItemOnlineSupport;
            miOnlineSupport.Click += new RoutedEventHandler(menuitemOnlineSupport_Click);
            mi.Items.Add(miOnlineSupport);

            MenuItem miUpdate = new MenuItem();
            miUpdate.Header = Properties.Resources.MVMainMenuItemUpdate;
            miUpdate.Click += new RoutedEventHandler(menuitemUpdate_Click);
            mi.Items.Add(miUpdate);

            MenuItem miEnterProdKey = new MenuItem ();
            miEnterProdKey.Header = Properties.Resources.MVMainMenuItemProdKey;
            miEnterProdKey.Click += new RoutedEventHandler(menuitemEnterProdKey_Click);
            menuitemEnterProdKey = miEnterProdKey;
            mi.Items.Add(miEnterProdKey);

            sep = new Separator ();
            mi.Items.Add (sep);

            MenuItem miQuickTour = new MenuItem ();
            miQuickTour.Header = Properties.Resources.MVMainMenuItemQuickTour;
            miQuickTour.Click += new RoutedEventHandler (menuitemQuickTour_Click);
            menuitemQuickTour = miQuickTour;
            mi.Items.Add (miQuickTour);

            MenuItem miFeedbackMain = new MenuItem ();
            miFeedbackMain.Header = Properties.Resources.MVMainMenuItemFeedback;
            miFeedbackMain.Click += new RoutedEventHandler (menuitemFeedback_Click);            
            mi.Items.Add (miFeedbackMain);

            MenuItem miCommuMain = new MenuItem ();
            miCommuMain.Header = Properties.Resources.MVMainMenuItemCommunity;
            miCommuMain.Click += new RoutedEventHandler (menuitemCommunity_Click);
            menuitemCommunity = miCommuMain;
            mi.Items.Add (miCommuMain);

            sep = new Separator ();
            mi.Items.Add (sep);

            MenuItem miAboutReveal = new MenuItem ();
            miAboutReveal.Header = Properties.Resources.MVMainMenuItemAboutFormat (App.mvEngine.MvAppTitle ());
            miAboutReveal.Click += new RoutedEventHandler (menuitemAbout_Click);
            mi.Items.Add (miAboutReveal);

            menuMain.Items.Add (mi);

            container.Content = menuMain;
        }

        void CreateLogo (StackPanel panel)
        {
            Image imgTalmedorLogo = new Image ();
            if (App.mvEngine.IsForFamily (4))
            {
                imgTalmedorLogo.Source = (BitmapImage) FindResource ("MainLogoBrushPro");
            }
            else
            {
                imgTalmedorLogo.Source = (BitmapImage) FindResource ("MainLogoBrush");
            }
            imgTalmedorLogo.MaxHeight = 50.0;
            imgTalmedorLogo.VerticalAlignment = VerticalAlignment.Center;
            imgTalmedorLogo.Stretch = System.Windows.Media.Stretch.UniformToFill;

            panel.Children.Add (imgTalmedorLogo);

            if (App.mvEngine.IsForWhom (3))
            {
                Image imgLogoHP = new Image ();
                imgLogoHP.Source = (BitmapImage) FindResource ("HPLogoBrush");
                imgLogoHP.MaxHeight = 50.0;
                imgLogoHP.Margin = new Thickness (10, 0, 0, 0);
                imgLogoHP.VerticalAlignment = VerticalAlignment.Center;
                imgLogoHP.Stretch = System.Windows.Media.Stretch.UniformToFill;
                panel.Children.Add (imgLogoHP);
            }


        }

        void HideTopLeftHeader (
            Border centerBorder, 
            System.Windows.Shapes.Path topSlopeStroke, 
            System.Windows.Shapes.Path topSlopeFill, 
            Border headerBorder)
        {
            topSlopeStroke.Visibility = Visibility.Hidden;
            topSlopeFill.Visibility = Visibility.Hidden;
            headerBorder.Visibility = Visibility.Hidden;
            centerBorder.CornerRadius = new CornerRadius (centerBorder.CornerRadius.TopLeft, centerBorder.CornerRadius.TopRight, centerBorder.CornerRadius.BottomLeft, centerBorder.CornerRadius.BottomLeft);
        }

        void CollapseBottomRightFooter (
            Border centerBorder, 
            System.Windows.Shapes.Path bottomSlopeStroke, 
            System.Windows.Shapes.Path bottomSlopeFill, 
            Border footerBorder)
        {
            bottomSlopeStroke.Visibility = Visibility.Collapsed;
            bottomSlopeFill.Visibility = Visibility.Collapsed;
            footerBorder.Visibility = Visibility.Collapsed;
            centerBorder.CornerRadius = new CornerRadius (centerBorder.CornerRadius.TopLeft, centerBorder.CornerRadius.TopRight, centerBorder.CornerRadius.BottomLeft, centerBorder.CornerRadius.BottomLeft);
        }
        
        void DisplayBottomRightFooter (
            Border centerBorder, 
            System.Windows.Shapes.Path bottomSlopeStroke, 
            System.Windows.Shapes.Path bottomSlopeFill, 
            Border footerBorder)
        {
            bottomSlopeStroke.Visibility = Visibility.Visible;
            bottomSlopeFill.Visibility = Visibility.Visible;
            footerBorder.Visibility = Visibility.Visible;
            centerBorder.CornerRadius = new CornerRadius (centerBorder.CornerRadius.TopLeft, centerBorder.CornerRadius.TopRight, 0, centerBorder.CornerRadius.BottomLeft);
        }

        void SetupDefaultUI ()
        {
            mainMenuContainerDefault.Visibility = Visibility.Visible;
            CreateMainMenu (mainMenuContainerDefault);
            lblMainPreviewDuration = lblMainPreviewDurationDefault;

#if !DISABLE_SHARE
             btnMainShare = btnMainShareDefault;
#endif
            
#if !DISABLE_GET_MORE_STYLE
            btnMainGetMoreStyles = btnMainGetMoreStylesDefault;
#endif
           
            logoContainerDefault.Visibility = Visibility.Visible;
            CreateLogo (logoContainerDefault);
            
            btnMainTransportPlay = btnMainTransportPlayDefault;
            btnMainTransportPause = btnMainTransportPauseDefault;
            btnMainTransportStop = btnMainTransportStopDefault;
            btnAspectRatio = btnAspectRatioDefault;
            btnFullScreen = btnFullScreenDefault;
            btnMainTransportMuteAudio = btnMainTransportMuteAudioDefault;
            btnMainTransportUnmuteAudio = btnMainTransportUnmuteAudioDefault;
            sldrVolumeControl = sldrVolumeControlDefault;
            analysisPrg.Height = double.NaN;
            btnMainMusicAdd = btnMainMusicAddDefault;
        }

        void SetupNetbookUI (bool bForNetbook)
        {
            netMenuPanel.Visibility = Visibility.Visible;
            CreateMainMenu (mainMenuContainerNet);
           
            // Menu related
            menuMain.Style = (Style) FindResource ("netMenuStyle");

            // Visual panel related

            btnMainVisualExpand.Visibility = Visibility.Collapsed;
            CollapseBottomRightFooter (
                bodrMainVisualCenter,
                pathMainVisualSlopeBottomStroke,
                pathMainVisualSlopeBottom,
                bodrMainVisualBottomRight 
                );
            btnMainVisualExpandBasic.Visibility = Visibility.Visible;

            // Style panel related
            Grid.SetRowSpan (gridMainStyle, 3);
            gridMainStyleGroup.Visibility = Visibility.Collapsed;
            bodrSelectedStyle.Visibility = Visibility.Collapsed;
            Grid.SetRow (conctrlSelectedStyle, 2);

#if !DISABLE_GET_MORE_STYLE
            btnMainGetMoreStylesDefault.Visibility = Visibility.Collapsed;
#endif

            // Music panel related
            Grid.SetRowSpan (gridMainMusic, 5);
            lblMusicDuration.Visibility = Visibility.Collapsed;

            // Preview panel related

            Grid.SetRow (gridMainPreview,4);
            Grid.SetRowSpan(gridMainPreview, 9);

            lblMainPreviewDurationDefault.Visibility = Visibility.Collapsed;
            lblMainPreviewDurationNet.Content = lblMainPreviewDurationDefault.Content;
            lblMainPreviewDurationNet.Visibility = Visibility.Visible;
            dockProgress.Visibility = Visibility.Collapsed;
            lblMainPreviewDuration = lblMainPreviewDurationNet;

            // Make talmedor button on share panel related
            gridMainShareTalmedorNet.Visibility = Visibility.Visible;

            // Share panel related.

#if !DISABLE_SHARE
            if (bForNetbook)
            {
                btnComputer.Visibility = Visibility.Collapsed;
                btnipod.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnMainShareNet.Visibility = Visibility.Collapsed;
            }
#endif

            btnMainPersonalizeDefault.Visibility = Visibility.Collapsed;

#if !DISABLE_SHARE
            btnMainShareDefault.Visibility = Visibility.Collapsed;
            btnMainShare = btnMainShareNet;
#endif

            gridMainShareTalmedor.Children.Remove (bodrTips);
            bodrTips.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            bodrTips.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            bdrHideTips.Visibility = Visibility.Visible;
            bdrCloseTips.Visibility = Visibility.Collapsed;
            popupTips.Child = bodrTips;
            gridMainShareTalmedor.Visibility = Visibility.Collapsed;

            if (bForNetbook)
            {
                int iPurchased = 0;
                App.mvEngine.IsPurchased (out iPurchased);
                if (iPurchased == 1)
                {
                    btnUpgradeNet.Visibility = Visibility.Hidden;
                }

                // Logo

                CreateLogo (logoContainerNet);

                btnMainTransportPlay = btnMainTransportPlayDefault;
                btnMainTransportPause = btnMainTransportPauseDefault;
                btnMainTransportStop = btnMainTransportStopDefault;
                btnAspectRatio = btnAspectRatioDefault;
                btnFullScreen = btnFullScreenDefault;
                btnMainTransportMuteAudio = btnMainTransportMuteAudioDefault;
                btnMainTransportUnmuteAudio = btnMainTransportUnmuteAudioDefault;
                sldrVolumeControl = sldrVolumeControlDefault;
                analysisPrg.Height = double.NaN;
                btnMainMusicAdd = btnMainMusicAddDefault;
            }
            
        }

        void SetupBasicUI ()
        {
            SetupNetbookUI (false);

            // Preview and share panels
            gridMain.RowDefinitions [0].Height = new GridLength(0, GridUnitType.Pixel);
            gridMain.RowDefinitions [1].Height = new GridLength (0, GridUnitType.Pixel);

            btnLearnReveal.Visibility = Visibility.Visible;

            gridMain.RowDefinitions [8].Height = new GridLength (0, GridUnitType.Pixel);
            gridMain.RowDefinitions [9].Height = new GridLength (0, GridUnitType.Pixel);
            gridMain.RowDefinitions [11].Height = new GridLength (0, GridUnitType.Pixel);
            gridMain.RowDefinitions [12].Height = new GridLength (0, GridUnitType.Pixel);
            gridMain.RowDefinitions [13].Height = new GridLength (0, GridUnitType.Pixel); // upgrade button

            btnUpgradeNet.Visibility = Visibility.Collapsed; // in the basic version, it is displayed using another way
            logoContainerNet.Visibility = Visibility.Collapsed;

            // Trial box

            if (App.mvEngine.IsForWhom (15, 0) || App.mvEngine.IsForWhom (32, 1))
            {
                gridTrialPeriodBox.RowDefinitions [0].Height = new GridLength (0, GridUnitType.Pixel);
                tbkDaysLeft.Visibility = Visibility.Collapsed;
                tbkMessage.Visibility = Visibility.Hidden;
                rectTrialBox.Visibility = Visibility.Hidden;
                stkTrialInfo.Margin = new Thickness (10, 7, 10, 7);
                btnUpgradeBasic.Margin = new Thickness (0, 5, 0, 0);
                tbkUpgradeBasic.Text = Properties.Resources.MVShareMainMarketingHookEmphasize;
            }
            
            // "Personalize"

            stackPersonalizeNet.Visibility = Visibility.Collapsed;
            stackPersonalizeBasic.Visibility = Visibility.Visible;

            // Preview panel related

            Grid.SetRow (bdrMainTransportSlider, 0);
            bdrMainTransport.Visibility = Visibility.Hidden;
            tbkPreviewTalmedor.Visibility = Visibility.Hidden;
          
            // Make share movee button related.
            if (!File.Exists("C:\\muveedebug\\nomakeoverlay.txt"))
            {
                _bAllowMakeOverlay = true;
            }
            ShowMakeTalmedorOverlay (true);

            btnMainTransportPlay = btnMainTransportPlayBasic;
            btnMainTransportPause = btnMainTransportPauseBasic;
            btnMainTransportStop = btnMainTransportStopBasic;
            btnAspectRatio = btnAspectRatioBasic;
            btnFullScreen = btnFullScreenBasic;
            btnMainTransportMuteAudio = btnMainTransportMuteAudioBasic;
            btnMainTransportUnmuteAudio = btnMainTransportUnmuteAudioBasic;
            sldrVolumeControl = sldrVolumeControlBasic;
        
            // Style panel related

            dockpanelMainStyleHeader.Visibility = Visibility.Collapsed;
            Grid.SetRow (conctrlSelectedStyle, 0);

            // Visual panel related

            gridMainVisual.ColumnDefinitions[0].Width = new GridLength (1, GridUnitType.Star);
            gridMainVisual.ColumnDefinitions[2].Width = new GridLength (30, GridUnitType.Pixel);
            gridMainVisual.ColumnDefinitions[3].Width = new GridLength (1, GridUnitType.Auto); 


            Grid.SetColumn (gridMainVisualAdd, 1);
            Grid.SetColumn (lblMainPicAndVidNum, 2);
            pathMainVisualSlopeTop.Visibility = Visibility.Collapsed;
            pathMainVisualSlopeTopStroke.Visibility = Visibility.Collapsed;
            lblMainPicAndVid.Content = Properties.Resources.MVBasicMainVisualPanelLbl;
            tbkMainVisualAdd.Visibility = Visibility.Collapsed;
            tbkMainVisualArrange.Visibility = Visibility.Collapsed;
            cmbBtnMainVisualArrangeBasic.Visibility = Visibility.Visible;
            lblMainPicAndVid.Margin = new Thickness (0, -3, 5, 0);
            lblMainPicAndVidNum.Margin = new Thickness (0, 0, 25, 0);


            bodrMainVisualBottomLeft.Visibility = Visibility.Collapsed;
            
            // Music panel related

            lblMainMusic.Content = Properties.Resources.MVBasicMainMusicPanelLbl;
            lblMusicDuration.Visibility = Visibility.Visible;
           
            btnMainMusicAdd = btnMainMusicAddBasic;

            btnMainMusicAddDefault.Visibility = Visibility.Collapsed;
            btnMainMusicAdd.Visibility = Visibility.Visible;
        }

        public void UpdateTrialLockOnShareButton (bool bShow)
        {
            if (App.mvEngine.IsForWhom (15, 0) || App.mvEngine.IsForWhom (32, 1))
            {
                ShowTrialLockOnShareButton (btnComputer, bShow);
                ShowTrialLockOnShareButton (btnipod, bShow);
            }
        }

        void ShowTrialLockOnShareButton (Button shareBtn, bool bShow)
        {
            ControlTemplate ctp = shareBtn.Template;
            if (ctp != null)
            {
                Canvas trialLockPath = (Canvas) ctp.FindName ("pathTrialLock", shareBtn);
                if (trialLockPath != null)
                {
                    trialLockPath.Visibility = (bShow ? Visibility.Visible : Visibility.Hidden);
                }
            }
        }


        public bool UpdateBasicTrialDaysUI ()
        {
            int iPurchased = 0;
            App.mvEngine.IsPurchased (out iPurchased);

            int iSKU = 0;
            App.mvEngine.GetSKU (out iSKU);

            if (iPurchased == 0)
            {
                if (SetTrialDaysLeft () || iSKU == 3)
                {
                    gridTrialDaysHook.Visibility = Visibility.Visible;
                    return true;
                }
            }

            gridTrialDaysHook.Visibility = Visibility.Hidden;

            return false;
        }

        bool SetTrialDaysLeft ()
        {
            int iTrialMode = 0;
            int iTrialDaysRemain = -1;
            int nTotalTrialDays = 0;
            if (!App.mvEngine.GetTrialPeriod (out iTrialMode, out iTrialDaysRemain, out nTotalTrialDays))
            {
                return false;
            }

            if (nTotalTrialDays == 1)
            {
                return false;
            }

            if (iTrialMode == 1)
            {
                iTrialDaysRemain = 0;
            }

            tbkDaysLeft.Text = string.Format ("{0:00}", iTrialDaysRemain);
            return true;
        }

        private void btnImgLogo_Click (object sender, RoutedEventArgs e)
        {
            string sURL = "www.videomaker.example";
            if (App.mvEngine.IsForWhom (64))
            {
                sURL = "www.videomaker-jp.example";
            }
            App.mvEngine.SHExecOpen (sURL);
        }
        public void EndRecoveryMeasures ()
        {
            if (_appListener != null)
            {
                _appListener.Kill ();
            }

            if (_bAutoRecoverEnabled)
            {

                try
                {
                    if (_bEnableDebugMode && _bClearDebugFolder)
                    {
                        Directory.Delete (MVDEBUG_FOLDER, true);
                    }
                    ClearAutoRecoverProject ();
                }
                catch (Exception) { }
            }
        }
        // Cache volatile project
        public void CacheAutoRecoverProject ()
        {
            if (_bAutoRecoverEnabled)
            {
                ClearAutoRecoverProject ();
                string sCurrentProj = App.mvEngine.CurrentProject;
                if (_sCrashRecoverProj == "")
                {
                    App.mvEngine.GetCrashRecoveryProject (out _sCrashRecoverProj);
                }
                App.mvEngine.CurrentProject = _sCrashRecoverProj;
                App.mvEngine.SaveProject (_visualSourceList, _musicList, false, true);
                App.mvEngine.CurrentProject = sCurrentProj;
            }
        }

        void ClearAutoRecoverProject ()
        {
            DeleteFile (_sCrashRecoverProj);
            DeleteFolder (_sCrashRecoverVOFolder);
        }

        void DetectAutoRecovery ()
        {
            // assumption: there is only one instance of the Reveal running
            App.mvEngine.IsAutoRecoveryEnabled (out _bAutoRecoverEnabled);
            if (!_bAutoRecoverEnabled)
            {
                return;
            }

            bool bLastExitOK = false;
            App.mvEngine.IsLastExitOK (out bLastExitOK);
            if (bLastExitOK)
            {
                // Nothing wrong with the last exit, just return
                return;
            }

            // messy but make it simple:
            AppMain.CloseSplashScreen ();

            AskAutoRecover (out _bRecoverCrashProj, out _bEnableDebugMode);

            if (_bEnableDebugMode)
            {
                // If AppListener dl is missing, don't do anything about logging

                string sModuleDir = Path.GetDirectoryName (System.Windows.Forms.Application.ExecutablePath);
                if (!File.Exists (Path.Combine (sModuleDir, APPLISTENER)))   
                {
                    _bEnableDebugMode = false;
                }
                else
                {
                    App.mvEngine.CreateDebugLogs (MVDEBUG_FOLDER, true);

                    string sAppTracePath = Path.Combine (MVDEBUG_FOLDER, APPTRACE_LOG);
                    if (App.mvEngine.CreateMVFile (sAppTracePath))
                    {
                        Utils.EnableAppTrace (true, true, sAppTracePath);
                    }

                    // We want to clear the debug folder at the end of the session,
                    // to avoid accumulating lots of logs
                    _bClearDebugFolder = !File.Exists (Path.Combine (MVDEBUG_FOLDER, "nodelete.txt"));

                }
            }

               
            if (_bRecoverCrashProj)
            {
                EnableMainUI (false);
            } 
 
        }

        // This must be called after the main UI has been initialized
        private void DoAutoRecovery ()
        {
            // Assumption : done before this point - in parsing args, if no crash detected no need to have log dir "none"
            if (_bEnableDebugMode)
            {

                string sUploadURL = "";
                App.mvEngine.GetCrashUploadURL (out sUploadURL);
                
                string sLang = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                _appListener = new Process ();
                string sParam = " -lang:" + sLang + " -pid:" + Process.GetCurrentProcess ().Id.ToString () + " -url:" + sUploadURL + " -logdir:" + "\"" + "C:\\talmedorDebug" + "\"" + " -appname:" + "\"" + App.mvEngine.MvAppTitle () + "\"";
                string sFamily = App.mvEngine.Family;
                if (sFamily != null)
                {
                    sParam = sParam + " -family:" + "\"" + sFamily + "\"";
                }
                if (!_bClearDebugFolder)
                {
                    sParam += " -noclear";
                }

                string executablePath = Path.GetDirectoryName (System.Windows.Forms.Application.ExecutablePath);
                _appListener = Process.Start (Path.Combine (executablePath, APPLISTENER), sParam);


            }

            App.mvEngine.GetCrashRecoveryProject (out _sCrashRecoverProj);

            // guessing at the folder path for crash project vo, so as to have a means for deletion at the end of the session
            int nextToLastDot;
            if (_sCrashRecoverProj.Contains (".rvl"))
            {
                nextToLastDot = _sCrashRecoverProj.LastIndexOf (".");
                _sCrashRecoverVOFolder = _sCrashRecoverProj.Substring (0, nextToLastDot);
            }

            if (_bRecoverCrashProj && File.Exists (_sCrashRecoverProj))
            {
                Utils.MVLOG ("Load crash recovery project");
                LoadProjectFile (_sCrashRecoverProj, false);
                Utils.MVLOG ("Load crash recovery project - done");

            }

            EnableMainUI (true);

        }

        private void AskAutoRecover (out bool bRecover, out bool bEnableLog)
        {
            bRecover = false;
            bEnableLog = false;
            string sMsg = Properties.Resources.MVAutoRecoverPromptFormat (App.mvEngine.MvAppTitle ());
            if (sMsg == null || sMsg == "")
            {
                return;
            }
            YesNoMessageWindow yesnoWindow = new YesNoMessageWindow (sMsg);
            yesnoWindow.Title = Properties.Resources.MVAutoRecoverTitle;
            Button btnYes = (Button) yesnoWindow.FindName ("btnYes");
            Button btnNo = (Button) yesnoWindow.FindName ("btnNo");
            StackPanel stackOld = VisualTreeWalker.FindVisualParent<StackPanel> (btnYes);
            stackOld.Orientation = Orientation.Vertical;
            stackOld.HorizontalAlignment = HorizontalAlignment.Stretch;
            stackOld.Children.Remove (btnYes);
            stackOld.Children.Remove (btnNo);

            CheckBox chkboxDebug = new CheckBox ();
            chkboxDebug.Content = Properties.Resources.MVEnableLoggingFormat (App.mvEngine.MvAppTitle ());
            chkboxDebug.IsChecked = false;
            chkboxDebug.Margin = new Thickness (10, 0, 0, 30);
            if (IsDebugFolderAccessible ())
            {
                chkboxDebug.IsChecked = true;
                stackOld.Children.Add (chkboxDebug);
            }

            StackPanel stackNew = new StackPanel ();
            stackNew.Orientation = Orientation.Horizontal;
            stackNew.HorizontalAlignment = HorizontalAlignment.Center;
            stackNew.Children.Add (btnYes);
            stackNew.Children.Add (btnNo);
            stackOld.Children.Add (stackNew);

            yesnoWindow.Owner = this;
            yesnoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            yesnoWindow.ShowDialog ();
            bRecover = (yesnoWindow.closedState == 1);
            bEnableLog = bRecover ? (bool) chkboxDebug.IsChecked : false;
        }

        private bool IsDebugFolderAccessible ()
        {
            try 
            {
                if (Directory.Exists (MVDEBUG_FOLDER))
                {
                    string sDummy = Path.Combine (MVDEBUG_FOLDER, "dummy");
                    if (File.Exists (sDummy))
                    {
                        File.Delete (sDummy);
                    }
                    if (!App.mvEngine.CreateMVFile (sDummy))
                    {
                        return false;
                    }
                    else
                    {
                        File.Delete (sDummy);
                        return true;
                    }
                }
                else
                {
                    Directory.CreateDirectory (MVDEBUG_FOLDER);
                    Directory.Delete (MVDEBUG_FOLDER);
                    return true;
                }
            }

            catch (Exception) { return false; }
        }

    }
}
