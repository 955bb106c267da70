using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using mvAppSDKLib;

namespace telviVel
{
#if !NO_TAB_MUVEE_REVEAL
    public partial class MVMain : Toolbox.PowerAwareWindow
    {
        #region Preview/Transport Gadget
        private void sldrMainTransportSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            switch (m_MVPreviewState)
            {
                case MV_PREVIEW_STATE.NULL:
                    break;
                case MV_PREVIEW_STATE.PLAYING:
                    if (sldrMainTransportSlider.Thumb.IsMouseCaptured || sldrMainTransportSlider.IsSeeking)
                        UpdateDurationDisplay(sldrMainTransportSlider.Value);
                    break;
                case MV_PREVIEW_STATE.PAUSED:
                case MV_PREVIEW_STATE.STOPPED:

                   double dPos = sldrMainTransportSlider.Value;

                   if (!sldrMainTransportSlider.Thumb.IsMouseCaptured)
                       SeekPreview(dPos);

                   UpdateDurationDisplay(dPos);
                   HighlightThumbnails();
   
                    break;
            }
            
        }

        private void sldrMainTransportSlider_ThumbLostCaptured(object sender, RoutedEventArgs e)
        {
            double dPos = sldrMainTransportSlider.Value;
            SeekPreview(dPos);
            UpdateDurationDisplay(dPos);
        }

        private void SeekPreview(double dPos)
        {
            if (dPos > 0 && !_bMakeForARChange)
                ctrlhostMVPreview.Visibility = Visibility.Visible;

            App.mvEngine.SeekPreviewToPos(dPos);

        }
        #endregion Preview Gadget

        private void btnMainPersonalize_Click(object sender, RoutedEventArgs e)
        {
            PERSONAL_SETTING_TAB nTabToOpen = PERSONAL_SETTING_TAB.TAB_TEMP;
            Button btn = (Button)sender;

            if (btn != null)
            {
                if (btn == btnMainPersonalizeDurationNet)
                    nTabToOpen = PERSONAL_SETTING_TAB.TAB_DURATION;
                else if ( btn == btnMainPersonalizeTitleCreditNet )
                    nTabToOpen = _lastTCTab == PERSONAL_SETTING_TAB.TAB_CREDITS ? PERSONAL_SETTING_TAB.TAB_CREDITS : PERSONAL_SETTING_TAB.TAB_TITLE;
                else if (btn == btnMainPersonalizeLogoNet)
                    nTabToOpen = PERSONAL_SETTING_TAB.TAB_WATERMARK;
                else if (btn == btnMainPersonalizeAudioNet)
                    nTabToOpen = PERSONAL_SETTING_TAB.TAB_SETTINGS;
                else if (btn == btnMainPersonalizeTitle)
                    nTabToOpen = PERSONAL_SETTING_TAB.TAB_TITLE;
                else if (btn == btnMainPersonalizeCredits)
                    nTabToOpen = PERSONAL_SETTING_TAB.TAB_CREDITS;
                else
                    nTabToOpen = PERSONAL_SETTING_TAB.TAB_TEMP;
            }

            OpenMVPersonalize(nTabToOpen);

        }

        private bool IsAppStillLoading()
        {
            // if we are still loading the style then exist
            if (App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_STYLE ||
                App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_EXPORT ||
                App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_IMPORT )
            {
                return true;
            }

            return false;
        }

        private void StopMainUIPreview()
        {
            StopMusPreview();

            if (m_MVPreviewState != MV_PREVIEW_STATE.NULL)
            {
                // switch to stop mode
                StopMV();

                // we no longer can do preview
                sldrMainTransportSlider.IsEnabled = false;
                App.mvEngine.ShutDownPreview();

                // reset the state
                m_MVPreviewState = MV_PREVIEW_STATE.NULL;
            }
        }

        private void OpenMVPersonalize(PERSONAL_SETTING_TAB openTab)
        {
            if (IsAppStillLoading())
                return;

            // stop all preview
            StopMainUIPreview();

            // stop timer updates so that the main window doesn't call preview UI seek functions
            App.mvEngine.evTimerUpdate -= new TalmedorEventHandler(mvEngine_evTimerUpdate);
            App.mvThumbManager.evTimerUpdate -= new telviVel.TMEventHandler(mvThumbManager_evTimerUpdate);


            _bPauseListeningVolNotification = true;

            MVPersonalize pers = new MVPersonalize();

            // 2011.05.25 to make the modality function in MS windows 7 
            pers.Owner = this;

            // only if the tab is valid then we update the last tab visited
            if (PERSONAL_SETTING_TAB.TAB_TEMP != openTab)
                _lastPersonalizeTab = openTab;

            // set the last visited tab
            pers.CurrentTab = _lastPersonalizeTab;

            if (m_dcSegBoundaries == null)
                m_dcSegBoundaries = new DoubleCollection();

            // retrieved cached segment boundaries if any
            pers.GetSegBoundariesCached(m_dcSegBoundaries);

            // show the window
            bool? isOk = pers.ShowDialog();
            if (isOk.HasValue && isOk.Value)
            {
                // with OK update the max time we spent for this
                _lastPersonalizeTab = pers.CurrentTab;

                if (pers.LastVisitedTCTab == PERSONAL_SETTING_TAB.TAB_TITLE || pers.LastVisitedTCTab == PERSONAL_SETTING_TAB.TAB_CREDITS)
                    _lastTCTab = pers.LastVisitedTCTab;

            }
            
            m_dcSegBoundaries = pers.CacheSegmentBoundaries();

            // Permit to update the VO and music volume
            _bPauseListeningVolNotification = false;

            // start timer updates agains
            App.mvEngine.evTimerUpdate += new TalmedorEventHandler(mvEngine_evTimerUpdate);
            App.mvThumbManager.evTimerUpdate += new telviVel.TMEventHandler(mvThumbManager_evTimerUpdate);

        }

        private int FindTheClosestPhoto()
        {
            int nVisualCount = listboxMainVisual.Items.Count;

            if (nVisualCount > 0)
            {
                int nRightPhotoIdx = -1;
                int nSelIdx = -1;
                int nIdx = 0;

                foreach (VisualSource visual in listboxMainVisual.SelectedItems)
                {
                    nIdx = listboxMainVisual.Items.IndexOf(visual);

                    // get first selected index
                    if (-1 == nSelIdx || nIdx < nSelIdx )
                        nSelIdx = nIdx;

                    if (visual.IsVideo == false && (-1 == nRightPhotoIdx || nRightPhotoIdx > nIdx) )
                        nRightPhotoIdx = nIdx;
                }

                if (-1 == nRightPhotoIdx)
                {
                    VisualSource visual;

                    // prior to the selection 
                    if (nSelIdx > 0)
                    {
                        // up
                        for (int nUpIdx = nSelIdx - 1; nUpIdx >= 0; nUpIdx--)
                        {
                            visual = (VisualSource )listboxMainVisual.Items[nUpIdx];
                            if (visual.IsVideo == false)
                            {
                                nRightPhotoIdx = nUpIdx;
                                break;
                            }
                        }
                    }

                    // bottom
                    for (int nDownIdx = nSelIdx + 1; -1 == nRightPhotoIdx && nDownIdx < nVisualCount; nDownIdx++)
                    {
                        visual = (VisualSource)listboxMainVisual.Items[nDownIdx];
                        if (visual.IsVideo == false)
                        {
                            nRightPhotoIdx = nDownIdx;
                            break;
                        }
                    }
                }

                return nRightPhotoIdx;

            }
            else
                return -1;

        }

        private void ShowUpgradeWinForm(TYPE_OF_HTML nType, string lang)
        {
            UpgradeWinForm upgradeDialog = new UpgradeWinForm(nType, lang);
            upgradeDialog.SetOwnerForEnterKeyDialog(this);
            Toolbox.Utils.ShowWinForm(upgradeDialog, this);
        }

        private void TestStandardMarketingHtml()
        {
            if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_20))
            {
                // enterprise download only has Product Registration prompt
                TestMarketingHtml(TYPE_OF_HTML.PRODUCT_REGISTRATION);
            }
            else if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_LITE))
            {
                TestMarketingHtml(TYPE_OF_HTML.FIRST_TIME_LAUNCH);
                TestMarketingHtml(TYPE_OF_HTML.FULL_SCREEN_PREVIEW);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT_ALT);
                TestMarketingHtml(TYPE_OF_HTML.HD_OUTPUT);
                TestMarketingHtml(TYPE_OF_HTML.INPUT_LIMITATION);
                TestMarketingHtml(TYPE_OF_HTML.PRODUCT_REGISTRATION);
                TestMarketingHtml(TYPE_OF_HTML.MPEG2);

                // trial
                TestMarketingHtml(TYPE_OF_HTML.EXPIRED_A);
                TestMarketingHtml(TYPE_OF_HTML.CONTINUE);

            }
            else if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_PK))
            {
                TestMarketingHtml(TYPE_OF_HTML.PERSONALIZE);
                TestMarketingHtml(TYPE_OF_HTML.FIRST_TIME_LAUNCH);
                TestMarketingHtml(TYPE_OF_HTML.FULL_SCREEN_PREVIEW);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT_ALT);
                TestMarketingHtml(TYPE_OF_HTML.HD_OUTPUT);
                TestMarketingHtml(TYPE_OF_HTML.INPUT_LIMITATION);
                TestMarketingHtml(TYPE_OF_HTML.PRODUCT_REGISTRATION);
                TestMarketingHtml(TYPE_OF_HTML.MPEG2);
            }
            else if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_PK1))
            {
                TestMarketingHtml(TYPE_OF_HTML.MPEG1);
                TestMarketingHtml(TYPE_OF_HTML.PERSONALIZE);
                TestMarketingHtml(TYPE_OF_HTML.FIRST_TIME_LAUNCH);
                TestMarketingHtml(TYPE_OF_HTML.FULL_SCREEN_PREVIEW);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT_ALT);
                TestMarketingHtml(TYPE_OF_HTML.HD_OUTPUT);
                TestMarketingHtml(TYPE_OF_HTML.INPUT_LIMITATION);
                TestMarketingHtml(TYPE_OF_HTML.PRODUCT_REGISTRATION);
                TestMarketingHtml(TYPE_OF_HTML.MPEG2);
            }
            else if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_PK2))
            {
                ShowUpgradeWinForm(TYPE_OF_HTML.SHARE, "ja-JP");
                ShowUpgradeWinForm(TYPE_OF_HTML.FIRST_TIME_LAUNCH, "ja-JP");
            }
            else if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_NB))
            {
                TestMarketingHtml(TYPE_OF_HTML.FIRST_TIME_LAUNCH);
                TestMarketingHtml(TYPE_OF_HTML.PRODUCT_REGISTRATION);
            }
            else if (App.mvEngine.ForWhom == "Netbook")
            {
                ShowUpgradeWinForm(TYPE_OF_HTML.PERSONALIZE, "");
                ShowUpgradeWinForm(TYPE_OF_HTML.FIRST_TIME_LAUNCH, "");
                ShowUpgradeWinForm(TYPE_OF_HTML.INPUT_LIMITATION, "");
                ShowUpgradeWinForm(TYPE_OF_HTML.BLOCKED_STYLE, "");

            }
            else // full release for EN only
            {
                TestMarketingHtml(TYPE_OF_HTML.FIRST_TIME_LAUNCH);
                TestMarketingHtml(TYPE_OF_HTML.FULL_SCREEN_PREVIEW);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT);
                TestMarketingHtml(TYPE_OF_HTML.AC3_INPUT);
                TestMarketingHtml(TYPE_OF_HTML.HD_INPUT_ALT);
                TestMarketingHtml(TYPE_OF_HTML.HD_OUTPUT);
                TestMarketingHtml(TYPE_OF_HTML.INPUT_LIMITATION);
                TestMarketingHtml(TYPE_OF_HTML.PRODUCT_REGISTRATION);
                TestMarketingHtml(TYPE_OF_HTML.MPEG2);
                TestMarketingHtml(TYPE_OF_HTML.H264);

                // draft expiration htmls
                TestMarketingHtml(TYPE_OF_HTML.EXPIRED_A);
                TestMarketingHtml(TYPE_OF_HTML.EXPIRED_B);
                TestMarketingHtml(TYPE_OF_HTML.EXPIRED_C);
                TestMarketingHtml(TYPE_OF_HTML.CONTINUE);
            }
        }
        private void TestMarketingHtml(TYPE_OF_HTML nType)
        {
            // Test the whole foreign languages we have.
            ShowUpgradeWinForm(nType, "");      //a: English
            ShowUpgradeWinForm(nType, "de-DE"); //b: Germany
            ShowUpgradeWinForm(nType, "es-ES"); //c: Spain
            ShowUpgradeWinForm(nType, "fr-FR"); //d: France
            ShowUpgradeWinForm(nType, "it-IT"); //e: Italian
            ShowUpgradeWinForm(nType, "ja-JP"); //f: Japanese
            ShowUpgradeWinForm(nType, "ko-KR"); //g: Korean
            ShowUpgradeWinForm(nType, "nl-NL"); //i: Dutch
            ShowUpgradeWinForm(nType, "pt-BR"); //j: Portuguese
            ShowUpgradeWinForm(nType, "pt-PT"); //j: Portuguese (Portugal)
            ShowUpgradeWinForm(nType, "ru-RU"); //k: Russian
            ShowUpgradeWinForm(nType, "sv-SE"); //l: Swedish
            ShowUpgradeWinForm(nType, "zh-CN"); //m: Simplified Chinese
            ShowUpgradeWinForm(nType, "zh-TW"); //n: Chinese(Traditional)
        }
        private void TestMarketingHtml(string lang)
        {
            ShowUpgradeWinForm(TYPE_OF_HTML.FIRST_TIME_LAUNCH, lang);      
            ShowUpgradeWinForm(TYPE_OF_HTML.PRODUCT_REGISTRATION, lang);      
            ShowUpgradeWinForm(TYPE_OF_HTML.EXPIRED_C, lang);
            ShowUpgradeWinForm(TYPE_OF_HTML.HD_INPUT, lang); 
        }
        private void TestMarketingHtmlAllLang()
        {
            // Test the whole foreign languages we have.
            TestMarketingHtml("");      //a: English
            TestMarketingHtml("de-DE"); //b: Germany
            TestMarketingHtml("es-ES"); //c: Spain
            TestMarketingHtml("fr-FR"); //d: France
            TestMarketingHtml("it-IT"); //e: Italian
            TestMarketingHtml("ja-JP"); //f: Japanese
            TestMarketingHtml("ko-KR"); //g: Korean
            TestMarketingHtml("nl-NL"); //i: Dutch
            TestMarketingHtml("pt-BR"); //j: Portuguese
            TestMarketingHtml("pt-PT"); //j: Portuguese (Portugal)
            TestMarketingHtml("ru-RU"); //k: Russian
            TestMarketingHtml("sv-SE"); //l: Swedish
            TestMarketingHtml("zh-CN"); //m: Simplified Chinese
            TestMarketingHtml("zh-TW"); //n: Chinese(Traditional)
        }

        private void btnPicCaptions_Click(object sender, RoutedEventArgs e)
        {
            if (IsAppStillLoading())
                return;

            // stop the preview first
            StopMainUIPreview();

            int nPhotoIdx = FindTheClosestPhoto();

            if (-1 == nPhotoIdx )
            {
                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainNoPhotoForCaption, App.mvEngine.MvAppTitle());
                return;
            }

            // unselect all
            listboxMainVisual.SelectedItems.Clear();
            
            // find the item and scroll to it
            Toolbox.DragDropListBoxItem dragDropItem;
            dragDropItem = (Toolbox.DragDropListBoxItem)(listboxMainVisual.ItemContainerGenerator.ContainerFromIndex(nPhotoIdx));
            dragDropItem.IsSelected = true;
            listboxMainVisual.ScrollIntoViewCenter(listboxMainVisual.Items[nPhotoIdx]);


            MVPhotoDialog dlg = new MVPhotoDialog();
            dlg.CurrentTab = PHOTO_DIALOG_TAB.CAPTION;
            dlg.Owner = this;
            dlg.ShowDialog();

        }

        #region Personalize Audio Mix

        private void InitSyncSoundInclude()
        {
            App.mvEngine.GetAudioMix((int)MVSTYLE_MIX.MIX_STYLE_DEFAULT,
                                out _defaultAudioMix.dMusic, out _defaultAudioMix.dSoundtrack, out _defaultAudioMix.dEffects, out _defaultAudioMix.dVoiceover);
            UpdateSyncSoundIncludeUI();
        }

        private void DefaultSyncSoundIncludeUI()
        {
            chkSyncSoundMute.IsChecked = (_defaultAudioMix.dSoundtrack <= 0.0f);
        }
        private void UpdateSyncSoundIncludeUI()
        {
            if (chkSyncSoundMute.IsLoaded)
            {
                App.mvEngine.GetAudioMix((int)MVSTYLE_MIX.MIX_BASIC, out _basicAudioMix.dMusic, out _basicAudioMix.dSoundtrack,
                                                out _basicAudioMix.dEffects, out _basicAudioMix.dVoiceover);
                chkSyncSoundMute.IsChecked = (_basicAudioMix.dSoundtrack <= 0.0f);

            }
        }


        private void chkSyncSoundMute_Click(object sender, RoutedEventArgs e)
        {
            PauseMV();

            _basicAudioMix.dSoundtrack = chkSyncSoundMute.IsChecked == true ? 0.0 : _defaultAudioMix.dSoundtrack;
            App.mvEngine.SetAudioMix(_basicAudioMix.dMusic, _basicAudioMix.dSoundtrack, _basicAudioMix.dEffects, _basicAudioMix.dVoiceover, 0 );
        }

        #endregion
        #region Basic Share Button Tooltips
        private void btnShwupNet_Loaded(object sender, RoutedEventArgs e)
        {
            CreateBasicShareButtonToolTip(telviVel.Properties.Resources.MVMainBasicShareShwupBtn, btnShwupNet);
        }

        private void btnFacebookNet_Loaded(object sender, RoutedEventArgs e)
        {
            CreateBasicShareButtonToolTip(telviVel.Properties.Resources.MVMainBasicShareFacebookBtn, btnFacebookNet);
        }

        private void btnYouTubeNet_Loaded(object sender, RoutedEventArgs e)
        {
            CreateBasicShareButtonToolTip(telviVel.Properties.Resources.MVMainBasicShareYouTubeBtn, btnYouTubeNet);
        }

        private void btnComputer_Loaded(object sender, RoutedEventArgs e)
        {
            CreateBasicShareButtonToolTip(telviVel.Properties.Resources.MVMainBasicShareComputerBtn, btnComputer);
        }

        private void btnipod_Loaded(object sender, RoutedEventArgs e)
        {
            CreateBasicShareButtonToolTip(telviVel.Properties.Resources.MVMainBasicShareiPodBtn, btnipod); 
        }

        private void CreateBasicShareButtonToolTip(string sTip, FrameworkElement tipTargetElement)
        {
            if (tipTargetElement != null)
            {
                TextBlock tblk = new TextBlock();
                tblk.Text = sTip;
                tblk.TextWrapping = TextWrapping.Wrap;
                ToolTip toolTip = new ToolTip();
                toolTip.MaxWidth = listboxStyle != null ? stackShareNet.ActualWidth : 200.0;
                toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                toolTip.Content = tblk;
                tipTargetElement.ToolTip = toolTip;

                toolTip.CustomPopupPlacementCallback += place_ShareToolTip;
            }

        }
        System.Windows.Controls.Primitives.CustomPopupPlacement[] place_ShareToolTip(Size popupSize, Size targetSize, Point p)
        {

            p.Y += targetSize.Height;
            return new System.Windows.Controls.Primitives.CustomPopupPlacement[] 
                { new System.Windows.Controls.Primitives.CustomPopupPlacement(p,System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical ) };
        }
        #endregion

        #region HTML Links

        private void btnShwupNet_Click(object sender, RoutedEventArgs e)
        {
            LoadAddonTab((uint)AddOnId.SHWUP);
        }

        private void btnUpgradeNet_Click(object sender, RoutedEventArgs e)
        {
            App.mvEngine.OpenServerURL((uint)MVHTMLTYPE.TO_COMPARE_EDITIONS_LINK, "");
        }

        private void btnYouTubeNet_Click(object sender, RoutedEventArgs e)
        {
            LoadAddonTab((uint)AddOnId.YOUTUBE);
        }

        private void btnFacebookNet_Click(object sender, RoutedEventArgs e)
        {
            LoadAddonTab((uint)AddOnId.FACEBOOK);
        }

        private void btnComputer_Click(object sender, RoutedEventArgs e)
        {
            // if we are Basic Plus clone then load straight
            // don't show HTML
            if (System.IO.File.Exists(BASIC_COMPUTER_HD))
            {
                LoadAddonTab(4194304u);
                return;
            }

            int nIsPurchased = 0;
            App.mvEngine.IsPurchased(out nIsPurchased);

            if (nIsPurchased == 0 &&
                ( App.mvEngine.IsForWhom(15u, 1) || 
                 App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_PK1,1)
                )
               )
            {
                UpgradeWinForm frmUpgrade = new UpgradeWinForm(TYPE_OF_HTML.OUTPUT_COMPUTER);
                frmUpgrade.SetOwnerForEnterKeyDialog(this);
                Toolbox.Utils.ShowWinForm(frmUpgrade, this);
            }
            else
            {
                LoadAddonTab((uint)AddOnId.COMPUTER);
            }

        }

        private void btnipod_Click(object sender, RoutedEventArgs e)
        {
            int nIsPurchased = 0;
            App.mvEngine.IsPurchased(out nIsPurchased);

            if (nIsPurchased == 0 &&
                (App.mvEngine.IsForWhom(15u, 1) ||
                 App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_PK1, 1)
                )
                )
            {
                UpgradeWinForm frmUpgrade = new UpgradeWinForm(TYPE_OF_HTML.OUTPUT_IPHONE);
                frmUpgrade.SetOwnerForEnterKeyDialog(this);
                Toolbox.Utils.ShowWinForm(frmUpgrade, this);
            }
            else
            {
                LoadAddonTab((uint)AddOnId.APPLE);
            }
        }

        private void LoadAddonTab(uint uAddonId)
        {
            _bMakeForLoadAddon = true;
            _uAddonCachedId = uAddonId;
            StopMainUIPreview();

            if (!NeedToRemake())
            {
                // directly launch if we don't need to remake
                _bMakeForLoadAddon = false;
                LaunchAddonTab();
            }
            else
            {
                // check for number of visual source, if that's zero, no need to remake, just switch to Main UI
                if (_visualSourceList.Count == 0)
                {
                    // directly launch if we don't need to remake
                    _bMakeForLoadAddon = false;

                    // The list is empty.  Tell the user to add media and return
                    System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgShareIfNoBatchList, App.mvEngine.MvAppTitle());

                }
                else if (!MakeMV(0.0, false))
                    _bMakeForLoadAddon = false;

            }

        }
        private bool LaunchAddonTab()
        {
            _bMakeForLoadAddon = false;
            uint uAddonId = _uAddonCachedId;

            Toolbox.Utils.MVLOG("OpenMVShare");

            // if we're still loading, don't launch
            if (App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_STYLE ||
                 App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_EXPORT ||
                 App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_IMPORT ||
                 App.mvThumbManager.Progress != 2.0
                )
            {
                Toolbox.Utils.MVLOG("- exit, EngineCurState=" + App.mvEngine.EngineCurState.ToString("G") + ", ThumbProgress=" + App.mvThumbManager.Progress);
                return false;
            }

            // stop all preview
            StopMainUIPreview();

            // enumerate the batch muvees
            App.mvEngine.EnumBatchMuvees("", 0);

            // There are no muvees.  Tell the user to make muvees first and return
            if (App.mvEngine.GetBatchMuveeCount() <= 0)
            {
                Toolbox.Utils.MVLOG(" - exit, err=" + telviVel.Properties.Resources.MVMainMsgShareIfNoBatchList);
                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgShareIfNoBatchList, App.mvEngine.MvAppTitle());
                return false;
            }

            // Sanity check
            uint uMgrCount = 0;
            App.mvEngine.GetExportAddonManagerCount(out uMgrCount);
            if (uMgrCount == 0)
            {
                return false;
            }

            // Iterate through the addin managers, and find our target addon dll path
            for (uint m = 0; m < uMgrCount; m++)
            {
                uint uMgrId = 0;
                try
                {
                    App.mvEngine.GetExportAddonId(m, out uMgrId);
                }
                catch (Exception)
                {
                    // Don't stop the loop, just skip this DLL
                    continue;
                }

                // Is this the target Addon?
                if (uAddonId == uMgrId)
                {
                    // even if we are closing preview we still don't want to shut down
                    App.mvEngine.SuspendSession();

                    // stop timer updates so that the main window doesn't call preview UI seek functions
                    App.mvEngine.evTimerUpdate -= new TalmedorEventHandler(mvEngine_evTimerUpdate);

                    // Get the DLL Path
                    string dllPath;
                    App.mvEngine.GetExportTabDllPath(m, out dllPath);

                    // Construct the addon share/upload UI
                    MVShare dlgShare = new MVShare();
                    dlgShare.Owner = this;

                    // Tell the UI tab where its DLL path is
                    dlgShare.SetTabDllPath(dllPath);

                    // Create the UI
                    dlgShare.LoadTab();

                    // In the basic version/license, we need to restrict the output format
                    if (App.mvEngine.IsBasicTheme)
                    {
                        // a) Get default outputs
                        uint addonList = 0u;

                        // Check for ? output target
                        if (System.IO.File.Exists(BASIC_COMPUTER_HD))
                        {
                            addonList |= 256u;
                            addonList |= 512u;
                        }
                        else
                        {
                            addonList |= 4u;
                        }
                            
                        // b) Get default
                        uint resList = 0u;
                        if (System.IO.File.Exists(BASIC_COMPUTER_HD))
                        {
                            resList |= 8u;
                        }

                        // Since some outputs may be disabled, we need to call SetAllowList()
                        dlgShare.SetAllowList(addonList, resList);
                    }

                    // Display the UI
                    dlgShare.ShowDialog();

                    // If we're not closing the app:
                    // Resume the session so that the preview and auto-saving resumes
                    // Restore the old addon share/upload helper dll
                    if (!_bWMEndingSession)
                    {
                        // "make video" and "load style" turn off the running session
                        //  so that they can re-create/load videos.
                        App.mvEngine.ResumeSession();

                        // Resume the timer updates to the UI
                        App.mvEngine.evTimerUpdate += new TalmedorEventHandler(mvEngine_evTimerUpdate);

                        Toolbox.Utils.MVLOG("- done");
                    }

                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Preview Code
        
        internal void StopMusPreview()
        {
            if (_isMusicSourcePreviewSetup)
            {
                App.mvEngine.ShutDownPreviewSrcMus();

                foreach (MusicSource srcMus in listboxMainMusic.SelectedItems)
                {
                    Toolbox.DragDropListBoxItem dragDropItem;
                    dragDropItem = (Toolbox.DragDropListBoxItem)(listboxMainMusic.ItemContainerGenerator.ContainerFromItem(srcMus));
                    if (dragDropItem != null)
                    {
                        // Find the content presenter
                        ContentPresenter contentPresenter = Toolbox.VisualTreeWalker.FindVisualChild<ContentPresenter>(dragDropItem);

                        // Find the play button template
                        DataTemplate contentTemplate = contentPresenter.ContentTemplate;
                        if (contentTemplate != null)
                        {
                            Button btnPreview = (Button)contentTemplate.FindName("btnPlayMus", contentPresenter);

                            // Restore the preview button imgs
                            UpdateMusicPlayBtn(btnPreview, false );

                            // Restore the Slider position
                            Slider sldr = (Slider)contentTemplate.FindName("sldrMus", contentPresenter);
                            sldr.Value = IsValidMusicSource(srcMus) ? srcMus.StartTime / srcMus.OriginalDuration.TotalSeconds : 0.0;

                        }
                    }
                }

                _isMusicSourcePreviewSetup = false;
            }
        }


        private void OpenMVShare()
        {
            Toolbox.Utils.MVLOG("OpenMVShare");

            // if we are still loading the style then exist
            if (App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_STYLE ||
                 App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_EXPORT ||
                 App.mvEngine.EngineCurState == ENGINE_STATE.LOADING_ADDON_IMPORT ||
                 App.mvEngine.EngineCurState == ENGINE_STATE.ANALYZING_MEDIA ||
                 App.mvEngine.EngineCurState == ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY ||
                 App.mvThumbManager.Progress != 2.0
                )
            {
                Toolbox.Utils.MVLOG("- exit, EngineCurState=" + App.mvEngine.EngineCurState.ToString("G") + ", ThumbProgress=" + App.mvThumbManager.Progress);
                return;
            }

            // Enumerate the batch muvees in the current batch list
            App.mvEngine.EnumBatchMuvees("", 0);

            // There are no muvees.  Tell the user to make muvees first and return
            if (App.mvEngine.GetBatchMuveeCount() <= 0)
            {
                Toolbox.Utils.MVLOG(" - exit, err=" + telviVel.Properties.Resources.MVMainMsgShareIfNoBatchList);
                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgShareIfNoBatchList, App.mvEngine.MvAppTitle());
                return;
            }

            // even if we are closing preview we still don't want to shut down
            App.mvEngine.SuspendSession();

            StopMainUIPreview();

            // stop timer updates so that the main window doesn't call preview UI seek functions
            App.mvEngine.evTimerUpdate -= new TalmedorEventHandler(mvEngine_evTimerUpdate);

            // trial/purchase prompt
            int nIsPurchased = 0;
            App.mvEngine.IsPurchased(out nIsPurchased);
            if (App.mvEngine.IsForWhom(MVNET_DOWNLOAD.MVNET_ID_PK2)  && nIsPurchased == 0)
            {
                UpgradeWinForm frmUpgrade = new UpgradeWinForm(TYPE_OF_HTML.SHARE); 
                frmUpgrade.SetOwnerForEnterKeyDialog(this);
                Toolbox.Utils.ShowWinForm(frmUpgrade, this);
            }
            else
            {
                // cache visible items
                MVShareMain winShare = new MVShareMain();
                winShare.m_nImage = (uint)_visualSourceList.TotalPicture;
                winShare.m_nMusic = (uint)_musicList.Count;
                winShare.m_nVideo = (uint)(_visualSourceList.Count - _visualSourceList.TotalPicture);

                // 2011.05.25 to make the modality function in MS windows 7 
                winShare.Owner = this;

                winShare.LoadTabs();

                winShare.ShowDialog();

                // if jump to enter prodcut key was requested then we nned
                // to close this main window
                if (winShare._bToEnterPdtKey)
                {
                    EnterProductKey();
                }
            }

            // If we're not closing the app:
            // Resume the session so that the preview and auto-saving resumes
            // Restore the old addon share/upload helper dll
            if (!_bWMEndingSession)
            {
                // "make video" and "load style" turn off the running session
                //  so that they can re-create/load videos.
                App.mvEngine.ResumeSession();

                // Resume the timer updates to the UI
                App.mvEngine.evTimerUpdate += new TalmedorEventHandler(mvEngine_evTimerUpdate);

                Toolbox.Utils.MVLOG("- done");
            }

        }
        #endregion Preview Code

        #region muvee Editor Features Tab

        private void btnMainShare_Click(object sender, RoutedEventArgs e)
        {
            // pause thumb generation while in share screen
            App.mvThumbManager.PauseThumbGenerating();

            OpenMVShare();

            // resume thumb gen
            App.mvThumbManager.ResumeThumbGenerating();

        }

        #endregion

    }
#endif
}
