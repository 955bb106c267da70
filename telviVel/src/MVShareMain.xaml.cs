/*
 * Builds and runs a WPF dialog that lists the export add-ons reported by the App.mvEngine engine
 * and opens one of them when it is clicked. LoadTabs queries every engine tab, drops some by
 * add-on ID depending on build type and purchase state, and sorts the rest into two shared
 * resource lists, enabled and disabled. It also decides which upsell banner to show. Clicking an
 * enabled item passes its engine index to SelectOption, which loads the tab into an MVShare
 * window, runs the limit and upgrade checks, and shows that window modally in place of this
 * dialog. The dialog reappears afterwards unless the session is ending.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Toolbox;
using mvAppSDKLib;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVShareMain.xaml
    /// </summary>
    public partial class MVShareMain : Toolbox.Dialog
    {
        /// <summary>
        /// Enabled add-ons; LoadTabs binds this to the application resource "talmedorAddOnList", so
        /// it is an object shared beyond this dialog.
        /// </summary>
        private talmedorAddOnList m_AddOnList;
        /// <summary>
        /// Add-ons that LoadTabs marked disabled; bound to the application resource
        /// "talmedorAddOnListDisabled" and shown in listboxAddOnDisabled.
        /// </summary>
        private talmedorAddOnList m_AddOnListDisabled;
        public UInt32 m_nImage;
        public UInt32 m_nMusic;
        public UInt32 m_nVideo;

        /// <summary>
        /// Set only by the enter-product-key button just before the dialog closes; it is public, so
        /// code holding this dialog can read it after the dialog has closed.
        /// </summary>
        public bool _bToEnterPdtKey = false;

        /// <summary>
        /// Refills both add-on lists from the engine and sets up the banners; if the engine reports
        /// no tabs the dialog closes instead. A tab is skipped without trace when its ID lookup
        /// throws or when its ID is filtered out. Otherwise it goes to exactly one of the two lists
        /// and its engine index is appended to _arrOptionsIndex.
        /// </summary>
        public void LoadTabs()
        {
            UInt32 nNumTabs = 0;
            App.mvEngine.GetExportAddonManagerCount(out nNumTabs);

            // Both lists are fetched from application resources and cleared before refilling, so a
            // second call replaces their contents rather than appending to them.
            m_AddOnList			= (talmedorAddOnList)Application.Current.Resources["talmedorAddOnList"];
            m_AddOnListDisabled	= (talmedorAddOnList)Application.Current.Resources["talmedorAddOnListDisabled"];

            m_AddOnListDisabled.Clear();
            m_AddOnList.Clear();

            if ( nNumTabs > 0 )
            {
                bool bUnblockAll = false;
                int nKeyType = 0;
                // A key type of 0 sets bUnblockAll. Further down, on builds that are not for
                // netbooks, that flag moves every add-on without the ALWAYSOK flag into the
                // disabled list.
                App.mvEngine.IsLimitsLifted(out nKeyType);
                if ( nKeyType == 0 )
                    bUnblockAll = true;

                // bAllAddonEnabled and bHasSomeAddonHidden together choose which banner is shown
                // after the loop.
                bool bAllAddonEnabled = true;
                bool bHasSomeAddonHidden = false;
                int nPurchased = 0;
				App.mvEngine.IsPurchased(out nPurchased);

                // i is the engine's tab index. It is stored both in each add-on and in
                // _arrOptionsIndex, so later lookups refer to the engine's numbering and not to
                // list positions.
                for ( uint i = 0; i < nNumTabs; ++i )
                {
                    UInt32 nTabAddOnId = 0;
                    try
                    {
						App.mvEngine.GetExportAddonId(i, out nTabAddOnId);
                    }
                    catch (Exception)
                    {
                        // A tab whose add-on ID cannot be read is skipped entirely and never
                        // appears in either list.
                        continue;
                    }

                    // Netbook builds always skip IDs 1<<24, 1<<29, 1<<30, 1<<22, 1<<20 and 1<<19.
                    // When nothing is purchased they also skip 1<<18, 1<<17 and 1<<23.
                    if ( App.mvEngine.IsForNetbook() )
                    {
                        switch ( nTabAddOnId )
                        {
                            case (uint)(1<<24):     //Photo Book
                            case (uint)(1<<29):     //Photo Reverse 2
                            case (uint)(1<<30):     //Web Publish
                                continue;

                            case (uint)(1<<22):     //Photo Reverse
                            case (uint)(1<<20):     //Video Insert
                                continue;

                            default:
                                break;
                        }
  
                        if ( nPurchased == 0 )
                        {
                            // Set as soon as any tab reaches this check on an unpurchased netbook
                            // build, whether or not that tab is then skipped.
                            bHasSomeAddonHidden = true;
                            if ( (uint)(1<<18) == nTabAddOnId || (uint)(1<<17) == nTabAddOnId ||(uint)(1<<23) == nTabAddOnId )
                                continue;
                        }
                        if ( (uint)(1<<19) == nTabAddOnId)
                            continue;
                    }
                    else if ( App.mvEngine.IsForWhom((int)MV_EMBED_FOR_WHOM.MV_FOR_STD) &&
                         nPurchased == 0        )
                    {
                        // Same rule for the standard build when unpurchased: the flag is set for
                        // every tab reaching here, and IDs 1<<17, 1<<18 and 1<<22 are skipped.
                        bHasSomeAddonHidden = true;
                        switch ( nTabAddOnId )
                        {
                            case (uint)(1<<17):     //Export Mobile Movie
                            case (uint)(1<<18):     //Export iPod Video
                            case (uint)(1<<22):
                                continue;

                            default:
                                break;
                        }
                    }


                    string strTabTitle = "";
                    string strImagePath = "";
                    string nIconId = "";
                    string nIconIdDisabled = "";
                    string nIconIdDisabledGray = "";
                    string strTabDescription = "";
                    string strTabDLLPath = "";
                    UInt32 nFlag = 0;
                    bool bOptionalAddon = false;

                    // Each getter is called with the engine index i, not the add-on ID, so they
                    // describe the same tab that the ID came from.
                    App.mvEngine.GetExportTabTitleAt(i, out strTabTitle);
                    App.mvEngine.GetExportTabIconAt(i, out nIconId, out nIconIdDisabled, out nIconIdDisabledGray);
                    App.mvEngine.GetExportTabDescriptionAt(i, out strTabDescription);
                    App.mvEngine.GetExportTabDllPath(i, out strTabDLLPath);
                    App.mvEngine.GetExportAddonFlag(i, out nFlag);
                    // The optional flag is passed to the add-on only as a bool; the raw flag value
                    // is kept just for the ALWAYSOK test below.
                    if ( (nFlag & (UInt32)AddOnFlag.ADDON_FLAG_OPTIONAL) != 0 )
                        bOptionalAddon = true;
                    
                    talmedorAddOn TempAddOn = new talmedorAddOn(strTabTitle, nIconId, nIconIdDisabled, nIconIdDisabledGray, strTabDescription, strTabDLLPath, bOptionalAddon, i);
                    // Disabled only when all three hold: bUnblockAll is set, the tab lacks
                    // ALWAYSOK, and the build is not for netbooks. For example, with key type 0, a
                    // flag of 0 and a non-netbook build, the add-on lands in the disabled list.
                    if ( bUnblockAll && (nFlag & (uint)AddOnFlag.ADDON_FLAG_ALWAYSOK) == 0 && !App.mvEngine.IsForNetbook() )
                    {
                        TempAddOn.IsEnabled = false;
                        bAllAddonEnabled = false;
                    }
                    else
                    {
                        TempAddOn.IsEnabled = true;
                    }

                    // On an HP build that is not also standard, the engine's feature limits
                    // override the decision above, for ID 1<<21 and for the DVD add-on. This can
                    // re-enable an add-on that was just disabled. bAllAddonEnabled is never set
                    // back to true, though.
                    if ( App.mvEngine.IsForWhom((int)MV_EMBED_FOR_WHOM.MV_FOR_HP) && !App.mvEngine.IsForWhom((int)MV_EMBED_FOR_WHOM.MV_FOR_STD) )
                    {
                        if ( nTabAddOnId == (uint)(1<<21) )
                        {
                            int is_limited = 0;
                            App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_COMPUTER_OUTPUT, out is_limited);
                            if (is_limited ==1)
                            {
                                TempAddOn.IsEnabled = false;
                                bAllAddonEnabled = false;
                            }
                            else
                            {
                                TempAddOn.IsEnabled = true;
                            }
                        }

                        // The DVD add-on is identified by its DLL file name, through IsDVDAddon,
                        // rather than by add-on ID.
                        if ( IsDVDAddon(strTabDLLPath) )
                        {
                            int is_limited = 0;
                            App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_DVD_OUTPUT, out is_limited);
                            if (is_limited == 1)
                            {
                                TempAddOn.IsEnabled = false;
                                bAllAddonEnabled = false;
                            }
                            else
                            {
                                TempAddOn.IsEnabled = true;
                            }
                        }
                    }

                    // The final IsEnabled value alone decides which list, and so which listbox,
                    // the add-on appears in.
                    if ( TempAddOn.IsEnabled )
                        m_AddOnList.Add(TempAddOn);
                    else
                        m_AddOnListDisabled.Add(TempAddOn);

                    //Quick way to get the selected index in the listbox
                    _arrOptionsIndex.Add(i);

                }
                //End for

                if ( bHasSomeAddonHidden )
                {
                    // Hidden add-ons take priority over disabled ones: the extended banner
                    // replaces the normal banner, and the disabled list is collapsed even if it
                    // holds items.
                    borderMarketingHook.Visibility = Visibility.Collapsed;
                    listboxAddOnDisabled.Visibility = Visibility.Collapsed;

                    borderMarketingHookEx.Visibility = Visibility.Visible;
                    listboxAddOnDisabled.Visibility = Visibility.Collapsed;

                    // The formatted message is split around the emphasized resource text so that
                    // only that word is rendered bold. For example, "Get X now" with emphasis "X"
                    // gives index 4 and length 1, producing "Get ", a bold "X", and Substring(5,
                    // 4), which is " now".
                    runMarketingHookMsgEx.Text = Properties.Resources.MVShareMainMarketingHookMessage2Format(Properties.Resources.MVShareMainMarketingHookEmphasize);

                    string strMessage = runMarketingHookMsgEx.Text;
                    tbkMarketingHookMsgEx.Inlines.Clear();
                    int iEmphasizedTextIndex = strMessage.IndexOf(Properties.Resources.MVShareMainMarketingHookEmphasize);
                    int iEmphasizedTextLength = Properties.Resources.MVShareMainMarketingHookEmphasize.Length;
                    TextBlock tbkEmphasized = new TextBlock();
                    tbkEmphasized.FontWeight = FontWeights.Bold;
                    tbkEmphasized.Inlines.Add(Properties.Resources.MVShareMainMarketingHookEmphasize);
                    tbkMarketingHookMsgEx.Inlines.Add( strMessage.Substring(0, iEmphasizedTextIndex) );
                    tbkMarketingHookMsgEx.Inlines.Add(tbkEmphasized);
                    tbkMarketingHookMsgEx.Inlines.Add( strMessage.Substring(iEmphasizedTextIndex + iEmphasizedTextLength, strMessage.Length - (iEmphasizedTextIndex + iEmphasizedTextLength)) );
                }
                else if ( bAllAddonEnabled )
                {
                    // With nothing hidden and nothing disabled, no banner and no disabled list are
                    // shown.
                    borderMarketingHook.Visibility = Visibility.Collapsed;
                    borderMarketingHookEx.Visibility = Visibility.Collapsed;
                    listboxAddOnDisabled.Visibility = Visibility.Collapsed;
                }
                else
                {
                    borderMarketingHookEx.Visibility = Visibility.Collapsed;

                    // For MV_PAYHER builds the disabled list is still shown, but without the
                    // upsell banner.
                    if( App.mvEngine.IsForWhom((int)MV_EMBED_FOR_WHOM.MV_PAYHER) )
                    {
                        borderMarketingHook.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        borderMarketingHook.Visibility = Visibility.Visible;
                        // Same split technique as the extended banner, except the middle part
                        // becomes a Hyperlink whose Click opens the engine's upgrade URL.
                        runMarketingHookMsg.Text = Properties.Resources.MVShareMainMarketingHookMessageFormat(App.mvEngine.MvAppTitle(), 
                                        Properties.Resources.MVShareMainMarketingHookHyplnk);
                        string strMessage = runMarketingHookMsg.Text;
                        tbkMarketingHookMsg.Inlines.Clear();
                        int iHyplnkIndex = strMessage.IndexOf(Properties.Resources.MVShareMainMarketingHookHyplnk);
                        int iHyplnkLength = Properties.Resources.MVShareMainMarketingHookHyplnk.Length;
                        Hyperlink hyplnkMarketingHook = new Hyperlink(); hyplnkMarketingHook.Inlines.Add(Properties.Resources.MVShareMainMarketingHookHyplnk);
                        tbkMarketingHookMsg.Inlines.Add( strMessage.Substring(0, iHyplnkIndex) );
                        tbkMarketingHookMsg.Inlines.Add(hyplnkMarketingHook);
                        tbkMarketingHookMsg.Inlines.Add( strMessage.Substring(iHyplnkIndex + iHyplnkLength, strMessage.Length - (iHyplnkIndex + iHyplnkLength)) );

                        hyplnkMarketingHook.Click += hyplnkMarketingHook_Click;
                    }

                    listboxAddOnDisabled.Visibility = Visibility.Visible;

                }
            }
            else
            {
                //no tabs
                this.Close();
            }
        }

        /// <summary>
        /// Asks the engine to open its upgrade server URL with an empty extra argument; the
        /// purchase button below does the same.
        /// </summary>
        private void hyplnkMarketingHook_Click(object sender, RoutedEventArgs e)
        {
			App.mvEngine.OpenServerURL((int)(MV_SERVER_URL.MV_UPGRADE_URL), "");
        }

        /// <summary>
        /// Compares only the file name after the last backslash, lower-cased, against
        /// "exportburnertabdll.dll". For example "C:\x\ExportBurnerTabDll.dll" gives true. A path
        /// with no backslash makes LastIndexOf return -1, so the whole string is compared.
        /// </summary>
        public bool IsDVDAddon(string dllPath)
        {
            string dllfile = dllPath.Substring(dllPath.LastIndexOf("\\")+1, dllPath.Length -dllPath.LastIndexOf("\\")-1);

            if (dllfile.ToLower() == "exportburnertabdll.dll")
            {
                return true;
            }

            return false;
        }

        public MVShareMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Engine tab indices in the order LoadTabs accepted them, covering both enabled and
        /// disabled add-ons; read back by GetSelectedOption.
        /// </summary>
        List<object> _arrOptionsIndex = new List<object>();

        /// <summary>
        /// When there are disabled add-ons, sizes their listbox from the realized item heights and
        /// gives the remainder of a 430-pixel budget to the enabled list.
        /// </summary>
        private void MVShareMain_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Loading share options dialog");

            if ( this.listboxAddOnDisabled.Items.Count > 0 )
            {
                //Try to resize and scroll the listbox with information
                double dContainerHeight = listboxAddOnDisabled.ActualHeight + 3;
                // The loop adds item heights until the running total exceeds the container height
                // plus 3, then subtracts the last height it read. For example, with 20-pixel items
                // and a container of 57, the total reaches 80 and the height becomes 60, leaving
                // 370 for listboxAddOn.
                double dAutoHeight = 0;
                int i = 0;
                double j = 0;
                for ( i = 0; i < listboxAddOnDisabled.Items.Count; ++i )
                {
                    if (dAutoHeight > dContainerHeight)
                        break;
                    ListBoxItem li = (ListBoxItem)listboxAddOnDisabled.ItemContainerGenerator.ContainerFromIndex(i);
                    j = li.ActualHeight;
                    dAutoHeight += j;
                }

                listboxAddOnDisabled.Height = dAutoHeight - j;
                listboxAddOn.MaxHeight = 430 - listboxAddOnDisabled.Height;

            }

            Utils.MVLOG("- done");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Exit share options dialog");

            this.Close();

            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Selection is handled by the item's preview mouse handler instead, which calls
        /// SelectOption directly.
        /// </summary>
        private void listboxAddOn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the add-on at engine index nOption. It returns early, with no window shown, if the
        /// ID lookup fails, if a netbook placeholder ID matches, if a feature limit still blocks
        /// the tab, if its limits stay in place, or if an HP-specific HD check stops it. Otherwise
        /// it swaps this dialog for the MVShare window.
        /// </summary>
        private void SelectOption(UInt32 nOption)
        {
            Utils.MVLOG("Select share option=" + nOption.ToString());

            UInt32 nAddOnId = 0;

            try
            {
                App.mvEngine.GetExportAddonId(nOption, out nAddOnId);
            }
            catch (Exception)
            {
                return;
            }

            if ( App.mvEngine.IsForNetbook() )
            {
                // On netbooks, ID 0x80000000 means a secondary ID must be read. Secondary IDs
                // 1<<0, 1<<1 and 1<<2 only show a message and return; any other secondary value
                // falls through to normal loading.
                if ( (uint)(0x80000000) == nAddOnId )
                {
                    App.mvEngine.GetExportAddonId2(nOption, out nAddOnId);
                    if ( (uint)(1<<0) == nAddOnId )
                    {
                        MessageBox.Show("Place holder for purchase photobook", "talmedor Reveal");
                        return;
                    }
                    else if ( (uint)(1<<1) == nAddOnId )
                    {
                        MessageBox.Show("Place holder for purchase photo print", "talmedor Reveal");
                        return;
                    }
                    else if ( (uint)(1<<2) == nAddOnId )
                    {
                        MessageBox.Show("Place holder for purchase DVD", "talmedor Reveal");
                        return;
                    }
                }
            }

            string strDllPath = "";
            App.mvEngine.GetExportTabDllPath(nOption, out strDllPath);

            // MVShare is owned by this dialog and configured in order: DLL path, then LoadTab. The
            // limit queries below are made on the loaded tab.
            MVShare wdMVShare = new MVShare();
            wdMVShare.Owner = this;

            //Caller should specify the def file path...
            wdMVShare.SetTabDllPath(strDllPath);

            //Call Tab loading mecheism
            wdMVShare.LoadTab();

            // uBlockType collects bits for SetBlockList: bits 3 and 4 on netbooks, plus 3, 4, 12
            // and 14 for unpurchased HP trial builds that are also MV_PAYHER. uBlockId stays 0.
            UInt32 uBlockType = 0;
            UInt32 uBlockId = 0;

            if ( App.mvEngine.IsForNetbook() )
            {
                uBlockType |= (UInt32)(1<<3);
                uBlockType |= (UInt32)(1<<4);
            }

            // IsLimited may already have shown an upgrade form; true means the feature is still
            // limited afterwards, so the tab is abandoned.
            if ( IsLimited(wdMVShare) )
            {
                Utils.MVLOG("- exit, err= blocked addon");
                return;
            }
            if ( wdMVShare.IsLimitsLifted() == false )
            {
                Utils.MVLOG("- exit, err= addon remained blocked");
                return;
            }

            if ( App.mvEngine.IsForWhom((int)MV_EMBED_FOR_WHOM.MV_FOR_HP) )
            {
                int	iPurchased = 0;
                App.mvEngine.IsPurchased(out iPurchased);

                int iTrialPeriod = 0;
                int iDaysToExpire = 0;
                int iAccessDayCount = 0;
                App.mvEngine.GetTrialPeriod(out iTrialPeriod, out iDaysToExpire, out iAccessDayCount);

                // The HD upgrade page is shown only when nothing is purchased and the trial period
                // value is 0. Afterwards, HD export continues only if the engine no longer reports
                // EXPORT_HD_OUTPUT as limited.
                if ( iPurchased == 0  && iTrialPeriod == 0 )
                {
                    //If it's trial version, popup the html if user trying to select HD Output
                    string strFeature = string.Empty;
                    if ( wdMVShare.GetFeatureLimitName(out strFeature) )
                    {
                        if ( strFeature == "HdSaveAddOnLimit" )
                        {
                            UpgradeWinForm hdOutputHtmlWin = new UpgradeWinForm(TYPE_OF_HTML.HD_OUTPUT);
                            hdOutputHtmlWin.SetOwnerForEnterKeyDialog(this);
                            Utils.ShowWinForm(hdOutputHtmlWin, this);

                            int nLimited = 0;
                            App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_HD_OUTPUT, out nLimited);
                            if ( nLimited != 0 )		
                            {
                                Utils.MVLOG("- exit, err= blocked HD export for Contoso trial/expired");
                                return;
                            }
                        }
                    }

                    // The MV_PAYHER bits are added in this unpurchased-and-zero-trial case even
                    // when the feature is not HD.
                    if ( App.mvEngine.IsForWhom((int)MV_EMBED_FOR_WHOM.MV_PAYHER) )
                    {
                        uBlockType |= (UInt32)(1<<3);
                        uBlockType |= (UInt32)(1<<4);
                        uBlockType |= (UInt32)(1<<12);
                        uBlockType |= (UInt32)(1<<14);
                    }
                }
                else if ( iPurchased ==  1 )
                {
                    //If it's purchased version, popup the html if user trying to purchase the HD
                    if( App.mvEngine.IsHDAddonExist() == false)
                    {
                        string strFeature = string.Empty;
                        if ( wdMVShare.GetFeatureLimitName(out strFeature) )
                        {
                            if ( strFeature == "HdSaveAddOnLimit" )
                            {
                                MVInstallHDDialog installHDDlg = new MVInstallHDDialog()
                                {
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                };
                                installHDDlg.ShowDialog();
                                Utils.MVLOG("- exit, err= HD addon not exist");
                                return;
                            }
                        }
                    }
                }
            }

            // This dialog hides while the MVShare window is modal. It is then shown modally again,
            // unless PowerAwareWindow reports that the session is ending.
            wdMVShare.SetBlockList(uBlockType, uBlockId);
            this.Hide();
            wdMVShare.ShowDialog();
            if (!PowerAwareWindow._bWMEndingSession)
            {
                this.ShowDialog();
                Utils.MVLOG("- done, back to share options");
            }
        }

        /// <summary>
        /// Maps the clicked container to its position in listboxAddOn, so only enabled add-ons
        /// reach SelectOption. The engine index carried by the add-on is used, not the list
        /// position.
        /// </summary>
        private void TalmedorAddonsListBoxItemStyle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem curItem = sender as ListBoxItem;
            int index = listboxAddOn.ItemContainerGenerator.IndexFromContainer(curItem);
            talmedorAddOn TempAddOn = (talmedorAddOn)listboxAddOn.Items[index];
            if ( TempAddOn != null )
            {
                SelectOption(TempAddOn.EngineIndex);
            }
        }

        /// <summary>
        /// Returns the engine tab index stored at listIndex in _arrOptionsIndex. An index at or
        /// past Count shows an error box and returns 0, the same value the first engine tab has.
        /// </summary>
        int GetSelectedOption(int listIndex)
        {
            int nSelectedOption = 0;
            if ( _arrOptionsIndex != null && _arrOptionsIndex.Count > listIndex )
            {
                nSelectedOption = Convert.ToInt32(_arrOptionsIndex[listIndex]);
            }
            else
            {
                MessageBox.Show("Error, wrong index");
            }
            return nSelectedOption;
        }

        /// <summary>
        /// Maps the tab's feature-limit name to a FEATURE_LIMIT value. When the engine reports
        /// exactly 1 for it, the upgrade form decides the result. "HdSaveAddOnLimit", unknown
        /// names, and a failed name lookup all return false.
        /// </summary>
        private bool IsLimited(MVShare mShare)
        {
            string strFeature = string.Empty;

            if ( mShare.GetFeatureLimitName(out strFeature) )
            {
                int is_limited = 0;
                if ( strFeature == "MobileAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_MOBILE_OUTPUT, out is_limited);
                    if ( is_limited == 1 )
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_MOBILE_OUTPUT);
                    }
                }
                else if ( strFeature == "iPodAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_IPOD_OUTPUT, out is_limited);
                    if (is_limited == 1)
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_IPOD_OUTPUT);
                    }                    
                }
                else if ( strFeature == "HdSaveAddOnLimit" )
                {
                    //It check trial or expire during/after HD output is done
                    //Not allow user to do HD save here
                }
                else if ( strFeature == "DvdBurningAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_DVD_OUTPUT, out is_limited);
                    if ( is_limited == 1 )
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_DVD_OUTPUT);
                    }                        
                }
                else if ( strFeature == "SaveToComputerAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_COMPUTER_OUTPUT, out is_limited);
                    if ( is_limited == 1 )
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_COMPUTER_OUTPUT);
                    }                        
                }
                else if ( strFeature == "AdvancedSaveFormatAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_ADVANCED_OUTPUT, out is_limited);
                    if ( is_limited == 1 )
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_ADVANCED_OUTPUT);
                    }                        
                }
                else if ( strFeature == "PspAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_PSP_OUTPUT, out is_limited);
                    if ( is_limited == 1 )
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_PSP_OUTPUT);
                    }                        
                }
                else if ( strFeature == "ShentonAddOnLimit" )
                {
                    App.mvEngine.IsLimited((int)FEATURE_LIMIT.EXPORT_SHENTON_OUTPUT, out is_limited);
                    if ( is_limited == 1 )
                    {
                        return ShowUpgradeWinForm(FEATURE_LIMIT.EXPORT_SHENTON_OUTPUT);
                    }                        
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the normal upgrade form with this dialog as owner, then asks the engine again. The
        /// form may lift the limit, so any nonzero value after it closes returns true, still
        /// limited.
        /// </summary>
        private bool ShowUpgradeWinForm( FEATURE_LIMIT fl )
        {
            UpgradeWinForm upgradeForm = new UpgradeWinForm(TYPE_OF_HTML.NORMAL);
            upgradeForm.SetOwnerForEnterKeyDialog( this );
            Toolbox.Utils.ShowWinForm(upgradeForm, this);

            int is_limited = 0;
            App.mvEngine.IsLimited((int)fl, out is_limited);
            if ( is_limited == 0 )
            {
                return false;
            }

            return true;
        }

        private void btnPurchase_Click(object sender, RoutedEventArgs e)
        {
			App.mvEngine.OpenServerURL((int)(MV_SERVER_URL.MV_UPGRADE_URL), "");
        }

        /// <summary>
        /// Records the request and closes the dialog; nothing here opens a key dialog.
        /// </summary>
        private void btnEnterProdKey_Click(object sender, RoutedEventArgs e)
        {
            _bToEnterPdtKey = true;
            this.Close();
        }
    }
}
