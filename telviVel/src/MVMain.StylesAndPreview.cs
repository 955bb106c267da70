using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace telviVel
{
    /// <summary>
    /// MVMain
    /// </summary>
    public partial class MVMain : Toolbox.PowerAwareWindow, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #region 'listboxStyle'
        
        private void listboxStyle_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // While cmbMainStyleGroup_SelectionChanged refilters the list and resets SelectedItem
            // or SelectedIndex, this handler returns at once. It does not clear the old style's
            // IsUsed and RunPreview flags, and it keeps _curStyle and the engine on the style that
            // was active before the group change.
            if (_isStyleGroupChanging)
            {
                return; //Bad Workaround to prevent style list from being sorted 2 times 
            }

            // The outgoing style is cleared before the UI check below, so its flags are reset even
            // if this handler then bails out.
            if (_curStyle != null)
            {
                _curStyle.IsUsed = false;
                _curStyle.RunPreview = false;
            }

            if (listboxStyle == null || conctrlDetailedStyle == null)
            {
                Toolbox.Utils.MVLOG("UIElement missing!");
                return;
            }
            Styles selectedStyle = listboxStyle.SelectedItem as Styles;
            if (selectedStyle != null)
            {
                conctrlSelectedStyle.Content = selectedStyle;
                conctrlDetailedStyle.Content = selectedStyle;

                // Reset music list if we switch off artist style
                if (_curStyle != null)
                {
                    // Save the outgoing style before _curStyle is replaced. DoArtistStyle(false)
                    // reads m_sPreviousStyle.ArtistMusic to find the track to remove, and it runs
                    // while _curStyle still points at the old style.
                    m_sPreviousStyle = _curStyle;
                    if (_curStyle.IsArtist)
                    {
                        DoArtistStyle(false);
                    }
                }

                _curStyle = selectedStyle; //The binding to _curMVStyle is one-way only, we need this for the style used/preview flag

                if (_curStyle.CanPreview)
                {
                    _curStyle.RunPreview = true;
                }
                // The engine is switched before the stop or pause below, so those act on the newly
                // selected style.
                App.mvEngine.SelectMVStyle(_curStyle.InternalName);

                // A basic theme stops the preview and resets the transport. Other themes only
                // pause it. The make glow is shown only when an earlier style existed, so the
                // first selection at startup does not light it.
                if (App.mvEngine.IsBasicTheme)
                {
                    StopMV();
                    if (m_sPreviousStyle != null && _makeOverlay != null && _makeOverlay.Visibility != Visibility.Hidden)
                    {
                        _makeOverlay.GlowOnMakeTalmedor();
                    }
                }
                else
                {
                    PauseMV();
                }

                // This must come after _curStyle is reassigned, because DoArtistStyle(true) adds
                // and enables _curStyle.ArtistMusic.
                if (selectedStyle.IsArtist)
                {
                    DoArtistStyle(true);
                }

                DelayedScrollIntoView();

                // A locked style is still selected and sent to the engine. The dialog only informs
                // the user, and MakeMV refuses it later through IsSelectedStyleUsable.
                if (selectedStyle.IsLocked)
                {
                    UpgradeWinForm ugdWinForm = new UpgradeWinForm(TYPE_OF_HTML.BLOCKED_STYLE);
                    ugdWinForm.SetOwnerForEnterKeyDialog(this);
                    Toolbox.Utils.ShowWinForm(ugdWinForm, this);
                }

                if (_btnSeeStyleSample != null && _btnSeeStyleSample.IsLoaded)
                {
                    _btnSeeStyleSample.Focus();
                }
            }
        }
        #endregion


        #region 'listboxStyle'

        /// <summary>
        /// Rescales the selected item's preview border when the list resizes. This happens only if
        /// the preview is already larger than the minimum in either dimension, so a collapsed
        /// preview stays small.
        /// </summary>
        private void listboxStyle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Styles stl = (Styles)listboxStyle.SelectedItem;
            if (stl != null)
            {
                ListBoxItem itmSelected = (ListBoxItem)listboxStyle.ItemContainerGenerator.ContainerFromItem(stl);
                ContentPresenter cp = Toolbox.VisualTreeWalker.FindVisualChild<ContentPresenter>(itmSelected);
                DataTemplate dt = cp.ContentTemplate;
                MediaElement me = dt.FindName("mediaStylePreview", cp) as MediaElement;
                if (me != null)
                {
                    Border borderStylePreview = Toolbox.VisualTreeWalker.FindVisualParent<Border>(me);
                    DoubleAnimation animExpanding = new DoubleAnimation();
                    DoubleAnimation animWidenning = new DoubleAnimation();

                    // With FillBehavior.Stop, the animated values are dropped when the animation
                    // ends. The Completed handler below writes the final size as local values;
                    // without it the border would snap back to its old size.
                    animExpanding.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
                    animWidenning.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;

                    //When resizing the preview to be larger, resize by the ratio to listbox height
                    if (borderStylePreview.Width > _minStylePreviewWidth || borderStylePreview.Height > _minStylePreviewHeight)
                    {
                        double dbExpandedStylePreviewHeight;
                        double dbExpandedStylePreviewWidth;
                        // Height follows the list height and is clamped to
                        // [_minStylePreviewHeight, MaxStylePreviewHeight]. Width keeps 4:3, so a
                        // clamped height of 240 gives a width of 320.
                        dbExpandedStylePreviewHeight = listboxStyle.ActualHeight * ExpandedStylePreviewRatioHeight;

                        if (dbExpandedStylePreviewHeight > MaxStylePreviewHeight)
                        {
                            dbExpandedStylePreviewHeight = MaxStylePreviewHeight;
                        }
                        else if (dbExpandedStylePreviewHeight < _minStylePreviewHeight)
                        {
                            dbExpandedStylePreviewHeight = _minStylePreviewHeight;
                        }
                        dbExpandedStylePreviewWidth = dbExpandedStylePreviewHeight * (4.0 / 3.0);

                        // Only the height animation's Completed sets both dimensions. Both
                        // animations share the same 300 ms duration, so they end together.
                        animExpanding.Completed += delegate
                        {
                            borderStylePreview.Width = dbExpandedStylePreviewWidth;
                            borderStylePreview.Height = dbExpandedStylePreviewHeight;
                            // The rectangle starts 10 units above the border, so a little space
                            // above the preview is scrolled into view as well.
                            borderStylePreview.BringIntoView(new Rect(0, -10, listboxStyle.ActualWidth, listboxStyle.ActualHeight));
                        };
                        animExpanding.To = dbExpandedStylePreviewHeight;
                        animWidenning.To = dbExpandedStylePreviewWidth;

                        Duration duS = new Duration(TimeSpan.FromMilliseconds(300));
                        animExpanding.Duration = duS;
                        animWidenning.Duration = duS;

                        borderStylePreview.BeginAnimation(Border.WidthProperty, animWidenning);
                        borderStylePreview.BeginAnimation(Border.HeightProperty, animExpanding);
                    }
                }
            }
        }
        #endregion // 'listboxStyle'


        #region 'listboxStyle'

        //Linking music to style: Artist logic.
        private void DoArtistStyle(bool bSelected)
        {
            if (bSelected)
            {
                AddArtistStyleMusic(_curStyle.ArtistMusic);
                listboxMainMusic.CanDragDrop = false;
            }
            else
            {
                // Only the first matching track is removed. The break is required, because
                // removing from _musicList inside its own foreach would break the enumeration.
                foreach (MusicSource ms in _musicList)
                {
                    if (ms.FilePath == m_sPreviousStyle.ArtistMusic)
                    {
                        _musicList.Remove(ms); // Exist, then remove it
                        break;
                    }
                }
                listboxMainMusic.CanDragDrop = true;
            }

            // Every non-artist track gets the "not used with this style" prefix on true and loses
            // exactly that many characters on false. Calls must alternate true and false, as the
            // selection handler does. Two trues in a row would double the prefix.
            foreach (MusicSource ms in _musicList)
            {
                ListBoxItem li = (ListBoxItem)listboxMainMusic.ItemContainerGenerator.ContainerFromItem(ms);

                if (ms.FilePath == _curStyle.ArtistMusic)
                {
                    // An item with an existing container is selected once it has loaded. A newly
                    // added track has no container yet, so it is selected directly.
                    if (li != null)
                    {
                        li.IsEnabled = true;
                        li.Loaded += new RoutedEventHandler(listboxArtistStyleMusic_Loaded);
                    }
                    else
                    {
                        // The track was just added, so it has no container yet: select it here.
                        listboxMainMusic.SelectedItem = ms;
                    }
                }
                else
                {
                    if (li != null)
                    {
                        // Other tracks are greyed out while an artist style is active and enabled
                        // again when it is left.
                        li.IsEnabled = !bSelected;
                    }
                    string sTmpMsg = telviVel.Properties.Resources.MVMainMsgNotUseWithThisStyle;
                    if (bSelected)
                    {
                        ms.FileName = ms.FileName.Insert(0, sTmpMsg);
                    }
                    else
                    {
                        ms.FileName = ms.FileName.Substring(sTmpMsg.Length);
                    }
                }
            }
            // No music can be added while an artist style owns the music list.
            btnMainMusicAdd.IsEnabled = !bSelected;
        }

        private void listboxArtistStyleMusic_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so each hookup selects and focuses the artist track only
            // once.
            ListBoxItem li = sender as ListBoxItem;
            listboxMainMusic.SelectedItem = li.DataContext;
            li.Loaded -= new RoutedEventHandler(listboxArtistStyleMusic_Loaded);
            li.Focus();
        }

        //UI is not ready therefore we delay it to scroll the preview into view
        private void DelayedScrollIntoView()
        {
            // One-shot timer. It stops itself on its first tick, 800 ms later. It scrolls to
            // whatever is selected at tick time, not at call time. Each call creates a separate
            // timer.
            System.Windows.Threading.DispatcherTimer dispTimerShiftToSelection = new System.Windows.Threading.DispatcherTimer();
            dispTimerShiftToSelection.Interval = new TimeSpan(0, 0, 0, 0, 800);
            dispTimerShiftToSelection.Tick += delegate
            {
                listboxStyle.ScrollIntoView(listboxStyle.SelectedItem);
                dispTimerShiftToSelection.Stop();
            };
            dispTimerShiftToSelection.Start();
        }

        #endregion // 'listboxStyle'


        #region 'cmbMainStyleGroup'

        //Display styles after group is selected
        private void cmbMainStyleGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before engine init, or before the view source exists, the group index is only
            // recorded; no filtering happens.
            if (!App.mvEngine.m_bInitDone)
            {
                _curStyleGroup = cmbMainStyleGroup.SelectedIndex;
                return;
            }

            if (m_styleListCollectionViewSource == null)
            {
                _curStyleGroup = cmbMainStyleGroup.SelectedIndex;
                return;
            }

            // Reselecting the current group does nothing. This also ends the re-entry caused by
            // reverting the selection below.
            if (cmbMainStyleGroup.SelectedIndex == _curStyleGroup)
            {
                e.Handled = true;
                return;
            }
            _isStyleGroupChanging = true;

            ComboBox cBox = sender as ComboBox;
            // The last combo item is the "get more styles" link added by EnumStylesGroup, not a
            // group. The selection is reverted and the server page is opened instead.
            if (cBox.SelectedIndex == cBox.Items.Count - 1)
            {
                cmbMainStyleGroup.SelectedIndex = _curStyleGroup;
                _isStyleGroupChanging = false;
                App.mvEngine.OpenServerURL((uint)ServerURL.NEW_STYLE_GROUPS, "");
            }
            else
            {
                _curStyleGroup = cmbMainStyleGroup.SelectedIndex;
                ComboBoxItem selectedGroupComboboxItem = cBox.SelectedItem as ComboBoxItem;
                string sSelectedStyleGroup = selectedGroupComboboxItem.Content as string;
                // RefreshStylesByGroup updates each style's IsShown. Assigning Filter refreshes
                // the view, and that refresh makes the new IsShown values take effect.
                App.mvEngine.MVStylesList.RefreshStylesByGroup(sSelectedStyleGroup);

                //This cannot be placed in xaml
                m_styleListCollectionViewSource.View.Filter = delegate(object o)
                {
                    return ((o as Styles).IsShown);
                };

                if (listboxStyle.Items.Count > 0)
                {
                    listboxStyle.ScrollIntoView(listboxStyle.Items[0]);
                }
                // Selection changes here are ignored by listboxStyle_SelectionChanged because
                // _isStyleGroupChanging is still set. If the current style is outside the group,
                // the list shows no selection, but _curStyle and the engine keep it.
                if (m_styleListCollectionViewSource.View.Contains(_curStyle))
                {
                    listboxStyle.SelectedItem = _curStyle;
                    listboxStyle.Focus();
                }
                else
                {
                    listboxStyle.SelectedIndex = -1;
                }

                _curStyleGroup = cmbMainStyleGroup.SelectedIndex;
                _isStyleGroupChanging = false;
            }
        }
        #endregion // 'cmbMainStyleGroup'


        /// <summary>
        /// Fills the group combo as group names followed by the link item, which must stay last. It
        /// does nothing until styles are listed and engine init is done.
        /// </summary>
        private void EnumStylesGroup()
        {
            // This functions is called after all styles are enumerated
            if (listboxStyle.Items.Count > 0 && App.mvEngine.m_bInitDone)
            {

                #region add available styles
                if (App.mvEngine.MVStyleGroups != null)
                {
                    for (int i = 0; i < App.mvEngine.MVStyleGroups.Length; i++)
                    {
                        ComboBoxItem itm = new ComboBoxItem();
                        itm.Style = (Style)Application.Current.Resources["SplitButtonComboBoxItemStyle"];
                        itm.Content = App.mvEngine.MVStyleGroups[i];
                        cmbMainStyleGroup.Items.Add(itm);
                    }
                }
                #endregion // add available styles

                #region the last item - get more styles(groups)
                ComboBoxItem itmLink = new ComboBoxItem();
                itmLink.Style = (Style)Application.Current.Resources["SplitButtonComboBoxItemStyle"];
                itmLink.Content = telviVel.Properties.Resources.MVMainBtnMainGetMoreStyles;
                cmbMainStyleGroup.Items.Add(itmLink);
                #endregion // the last item - get more styles(groups)

                cmbMainStyleGroup.IsEnabled = true;

                string sDefaultStyle;
                Styles style = null;
                App.mvEngine.GetDefaultStyle(out sDefaultStyle);

                // There is no break, so if several styles share the default internal name, the
                // last one wins.
                foreach (Styles stl in App.mvEngine.MVStylesList)
                {
                    if (sDefaultStyle == stl.InternalName)
                    {
                        style = stl;
                    }
                }

                // The default style is applied only when nothing is selected yet. If it is not
                // found, the first item is used.
                if (listboxStyle.SelectedIndex == -1)//default format
                {
                    if (style != null)
                    {
                        listboxStyle.SelectedItem = style;
                    }
                    else
                    {
                        listboxStyle.SelectedIndex = 0;
                    }
                    listboxStyle.Focus();
                }
                // Remove the temp cover, so that we can safely recalc the position of the transport etc
                rectTempCover_sty.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void btnMainGetMoreStyles_Click(object sender, RoutedEventArgs e)
        {
            App.mvEngine.OpenServerURL((uint)ServerURL.NEW_STYLES, "");
        }

        private void DisplayDetailedStyle(bool bShow)
        {
            Toolbox.Utils.MVLOG("DisplayDetailedStyle");
            
            if (listboxStyle == null || conctrlDetailedStyle == null)
            {
                Toolbox.Utils.MVLOG("UIElement missing!");
                return;
            }
            Toolbox.Utils.MVLOG("DisplayDetailedStyle - checkpoint");

            // When the storyboard resource is absent, visibility is switched directly with no
            // animation.
            if (bShow)
            {
                if (!AnimateDetailedStyleDisplay("storyboardShowDetailedStyle", storyboardShowDetailedStyle_Completed))
                {
                    conctrlDetailedStyle.Visibility = Visibility.Visible;
                    listboxStyle.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (!AnimateDetailedStyleDisplay("storyboardHideDetailedStyle", null))
                {
                    listboxStyle.Visibility = Visibility.Visible;
                    conctrlDetailedStyle.Visibility = Visibility.Collapsed;
                }
            }
            Toolbox.Utils.MVLOG("DisplayDetailedStyle - done");
        }

        /// <summary>
        /// Returns false when no storyboard of that name exists in the window resources. Each call
        /// with a handler adds another Completed subscription.
        /// </summary>
        private bool AnimateDetailedStyleDisplay(string storyboardName, EventHandler storyboard_Completed)
        {
            Storyboard storyBoard = (Storyboard)Resources[storyboardName];
            if (storyBoard != null)
            {
                if (storyboard_Completed != null)
                {
                    storyBoard.Completed += storyboard_Completed;
                }
                // The storyboard targets these elements by name, so both are given the window's
                // name scope and registered before Begin.
                NameScope.SetNameScope(listboxStyle, NameScope.GetNameScope(this));
                RegisterName("listboxStyle", listboxStyle);
                NameScope.SetNameScope(conctrlDetailedStyle, NameScope.GetNameScope(this));
                RegisterName("conctrlDetailedStyle", conctrlDetailedStyle);
                storyBoard.Begin(this);
                return true;
            }
            return false;
        }

        private void storyboardShowDetailedStyle_Completed(object sender, EventArgs e)
        {
            //Workaround for focus loss after animation
            if (_btnSeeStyleSample != null && _btnSeeStyleSample.IsLoaded)
            {
                _btnSeeStyleSample.Focus();
            }
        }

        private void btnPrevDetailedStyle_Click(object sender, RoutedEventArgs e)
        {
            // Prev stops at the first item. Next stops at the last one. From no selection (-1),
            // Next moves to index 0 and Prev does nothing.
            if (0 < listboxStyle.SelectedIndex)
            {
                listboxStyle.SelectedIndex--;
            }
        }

        private void btnNextDetailedStyle_Click(object sender, RoutedEventArgs e)
        {
            if (listboxStyle.Items.Count - 1 > listboxStyle.SelectedIndex)
            {
                listboxStyle.SelectedIndex++;
            }
        }

        private void listboxStyle_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double clicks that land inside an item container open the detail view; clicks
            // on the scrollbar or empty space are ignored.
            if (ItemsControl.ContainerFromElement(listboxStyle, e.OriginalSource as DependencyObject) != null)
            {
                DisplayDetailedStyle(true);
            }
        }

        private void btnCloseDetailedSty_Click(object sender, RoutedEventArgs e)
        {
            DisplayDetailedStyle(false);
        }

        private void btnSeeStyleSample_Click(object sender, RoutedEventArgs e)
        {
            PauseMV();
            // Styles without a preview show the usage tip instead, so the user still sees the
            // action message.
            if (_curStyle.CanPreview)
            {
                if (_btnSeeStyleSample != null && _btnSeeStyleSample.IsLoaded)
                {
                    _btnSeeStyleSample.Focus();
                }
                _curStyle.RunPreview = true;
            }
            else
            {
                hyplnkStyleUsageTip_Click(sender, e); // Workaround for preview unavailable to get important action message 
            }
        }

        private void btnSeeStyleSample_MouseEnter(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Hover brings the button to full opacity. MouseLeave returns it to 0.7.
                button.Opacity = 1.0f;
            }
        }

        private void btnSeeStyleSample_MouseLeave(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                button.Opacity = 0.7f;
            }
        }

        #region ctrlhostMVPreview

        private void ctrlhostMVPreview_Paint(object sender, RoutedEventArgs e)
        {
            // Only the NULL state, when nothing has been made yet, paints the host black. In other
            // states the engine draws the host.
            switch (m_MVPreviewState)
            {
                case MV_PREVIEW_STATE.NULL:
                    {
                        // NOTE: Fill black rectangle on sshost host
                        ctrlhostMVPreview.PaintBlackScreen(this);
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// The preview rectangle is given relative to the host window, at (0,0), with the host's
        /// size rounded to whole pixels. A refresh is requested only once a preview exists.
        /// </summary>
        private void SetupMVWindow()
        {
            // NOTE: Setup rectangle to host MV preview
            App.mvEngine.SetPreviewWndHandle(ctrlhostMVPreview.Handler);
            App.mvEngine.PreviewWinX = 0;
            App.mvEngine.PreviewWinY = 0;
            App.mvEngine.PreviewWinW = (int)Math.Round(ctrlhostMVPreview.ActualWidth);
            App.mvEngine.PreviewWinH = (int)Math.Round(ctrlhostMVPreview.ActualHeight);

            if (m_MVPreviewState != MV_PREVIEW_STATE.NULL)
            {
                App.mvEngine.RefreshPreviewWin();
            }
            // The host is hidden, not collapsed, while the visual panel is expanded or
            // _bMakeForARChange is set. Otherwise it is shown.
            ctrlhostMVPreview.Visibility =
            (_isVisualPanelExpanded || _bMakeForARChange) ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion // 'ctrlhostMVPreview'


        /// <summary>
        /// The remake path discards the current preview and makes from position 0, then plays.
        /// Otherwise the last made video is replayed without a remake.
        /// </summary>
        internal void PreviewMV()
        {
            StopMusPreview();
            if (NeedToRemake()) //If users just watch an old videos, don't waste the remake.
            {
                _bSkipPostMakeStatus = false;
                App.mvEngine.ShutDownPreview();
                m_MVPreviewState = MV_PREVIEW_STATE.NULL; 
                //if it's skip, we don't update it especially it's the onetime, and it can't be reset when error occurs after skip is set.
                MakeMV(0, true);
            }
            else
            {
                _bSkipPostMakeStatus = true;
                PlayMV();
            }
        }


        internal bool NeedToRemake()
        {
            string sImgPath, sImgPath_R, sImgPath_W;
            // The checks short-circuit in this order. Thumbnails must be idle with Progress
            // exactly 2, and any missing or invalid input forces a remake.
            return App.mvEngine.IsSystemSuspended()
                || IsCurrentSettingsDirty() // 1 more check for settings dirty (shouldn't need to remake)
                || App.mvThumbManager.CurState != ThumbManagerState.IDLE
                || App.mvThumbManager.Progress != 2
                || _visualSourceList.HasInvalidFiles         // check for any invalid media files in source list
                || _musicList.HasInvalidFiles               // check for any invalid music files in music list
                || IsTCBackgroundImageMissing(true, out sImgPath_R)
                || IsTCBackgroundImageMissing(false, out sImgPath_W)
                || IsWatermarkImageMissing(out sImgPath);
        }

        private bool IsCurrentSettingsDirty()
        {
            // Holding either Shift key always forces a remake.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // if shift key is pressed then force remake
                return true;
            }
            else if (MVPreviewState == MV_PREVIEW_STATE.NULL && !_bMakeForLoadAddon)
                //if talmedor is never made, we just make it normally.
            {
                return true;
            }
            else
            {
                return IsSessionDiffFromLastMake();
            }
        }

        private bool IsSessionDiffFromLastMake()
        {
            {//dirty check is awlays to the last made one
                string sProjLastMade;
                App.mvEngine.GetLastMadeMuveeProject(out sProjLastMade);
                return IsSessionDiffFromProject(sProjLastMade, true);
            }
        }

        private bool IsSessionDiffFromProject(string sProject, bool bCompareLastMake)
        {
            if (sProject != null)
                Toolbox.Utils.MVLOG("sProject = " + sProject);
            else
                Toolbox.Utils.MVLOG("sProject is null!");

            // The scratch project paths are derived once, on the first call: a folder named
            // DIRTYCOMPARE next to the crash recovery project, and the same path with ".rvl" as
            // the project file.
            if (_sDirtyCompareProj == "")                 //initialization at the first time
            {
                string sAutoProject;
                App.mvEngine.GetCrashRecoveryProject(out sAutoProject);
                _sDirtyCompareVOFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sAutoProject), DIRTYCOMPARE);
                _sDirtyCompareProj = _sDirtyCompareVOFolder + ".rvl";
            }

            // SaveProject writes to the engine's CurrentProject. The current path is swapped for
            // the scratch file for this save and restored afterwards.
            string sOriginalProject = App.mvEngine.CurrentProject; //backuo the original one in the engine

            App.mvEngine.CurrentProject = _sDirtyCompareProj;
            App.mvEngine.SaveProject(_visualSourceList, _musicList, bCompareLastMake, true);

            // Returns true when the freshly saved session differs from sProject. The scratch file
            // and folder are deleted on every call.
            bool isSameFile = Toolbox.Utils.CompareFiles(sProject, App.mvEngine.CurrentProject);
            Toolbox.Utils.MVLOG("isSameFile="+isSameFile.ToString());

            DeleteFile(_sDirtyCompareProj);
            DeleteFolder(_sDirtyCompareVOFolder);

            if (sOriginalProject != null)
                Toolbox.Utils.MVLOG("reset cached project = " + sOriginalProject);
            else
                Toolbox.Utils.MVLOG("reset cached project is null");

            App.mvEngine.CurrentProject = sOriginalProject;
            return !isSameFile;
        }

        /*
         * Compares with the saved project, so the option has no dirty flag when we just saved the project
         */
        private bool IsProjNeedSave()
        {
            string sCurrentProj = App.mvEngine.CurrentProject;

            // With no project path, an unsaved session needs saving only when it holds visuals. An
            // empty session reports nothing to save.
            if (sCurrentProj == null || sCurrentProj == "")
            {
                /*
                 * Without this check the menu shows two lamps when entering the application;
                 */
                if (_visualSourceList == null || _visualSourceList.Count == 0)
                    return false;
                //visual case.
                return true;
            }
            else
            {
                // This compares against the saved project (bCompareLastMake false), so the flag
                // clears right after a save.
                return IsSessionDiffFromProject(sCurrentProj, false);            
            }

        }

        internal void DeleteFile(string sFile)
        {
            // Failures to delete are swallowed. These are best-effort cleanups of scratch output.
            try
            {
                if (System.IO.File.Exists(sFile))
                {
                    System.IO.File.Delete(sFile);
                }
            }
            catch (Exception)
            {
                //Ignore
            }
        }

        internal void DeleteFolder(string sDir)
        {
            try
            {
                if (System.IO.Directory.Exists(sDir))
                {
                    // The delete is recursive and removes the whole folder tree.
                    System.IO.Directory.Delete(sDir, true);
                }
            }
            catch (Exception)
            {
                //Ignore
            }            
        }
        
        private bool IsSelectedStyleUsable()
        {
            if (_curStyle == null)
            {
                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgStyleNeeded, telviVel.Properties.Resources.MVMainMsgStyleNeededTitle);
                Toolbox.Utils.MVLOG("- exit, err= style not selected");
                return false;
            }
            if (_curStyle.IsLocked)
            {
                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgStyleLocked, telviVel.Properties.Resources.MVMainMsgStyleLockedTitle);
                Toolbox.Utils.MVLOG("- exit, err= style is locked");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Returns true once a make has started or been queued, not when it has finished. Each
        /// early return restores the UI except the media-limit one, which cancels analysis instead.
        /// </summary>
        internal bool MakeMV(double pos, bool bPlayAfterMake)
        {
            Toolbox.Utils.MVLOG("Make talmedor, pos=" + pos.ToString() + ", bPlayAfterMake=" + bPlayAfterMake.ToString());
            if (_makeOverlay != null && _makeOverlay.Visibility != Visibility.Hidden)
            {
                _makeOverlay.GlowOffMakeTalmedor();
            }

            //Exceed Media Limit should be added for Make Tab too
            if (ExceedMediaLimit(true, true, true))
            {
                _isSetFullScreen = false;
                CancelMediaAnalysis();
                Toolbox.Utils.MVLOG("- exit, err= exceed media limit");
                return false;
            }
            if (!IsSelectedStyleUsable())
            {
                _isSetFullScreen = false;
                // to enable UI back
                EnableMainUIForMake(true);
                return false;
            }
            // The style is marked used before the checks below, so it stays marked even if the
            // make then stops for lack of visuals or unsupported media.
            if (!_curStyle.IsUsed)
            {
                _curStyle.IsUsed = true;
            }
            if (_curStyle.RunPreview)
            {
                _curStyle.RunPreview = false;
            }

            if (_visualSourceList.Count == 0)  // no media can't do make, note that make and lock tab support the locked style
            {
                System.Windows.Forms.MessageBox.Show(telviVel.Properties.Resources.MVMainMsgVisualNeeded, telviVel.Properties.Resources.MVMainMsgVisualNeededTitle);
                _isSetFullScreen = false;
                // to enable UI back
                EnableMainUIForMake(true);
                sldrMainTransportSlider.IsEnabled = false;
                Toolbox.Utils.MVLOG("- exit, err= no visual source");
                return false;
            }

            if (!CheckUnsupportedMedia())
            {
                EnableMainUIForMake(true);
                Toolbox.Utils.MVLOG("- exit, err= unsupported media");
                return false;
            }

            // The window handle and size must reach the engine in SetupMVWindow before MakeMV runs
            // below.
            CloseTips();
            EnableMainUIForMake(false);
            DisplayAnalysisPanel();
            SetupMVWindow();
            sldrMainTransportSlider.Value = pos;

            StopMusPreview();
            
            // While thumbnails are still loading, the make is only flagged through
            // m_bLoadBeforeMake. The engine inputs below are not set in this branch.
            if (App.mvThumbManager.Progress < 1)
            {
                Toolbox.Utils.MVLOG("still loading thumb, make talmedor put on thread");
                prgbarMVProgress.Visibility = Visibility.Visible;
                btnCancelAnalyse.Visibility = Visibility.Visible;
                lblMainPreviewProgress.Content = telviVel.Properties.Resources.MVMainMsgLoadingMedia;

                // make talmedor after done, and we assume that make talmedor would not fail
                m_bLoadBeforeMake = true;
            }
            else
            {
                prgbarMVProgress.Visibility = Visibility.Visible;
                btnCancelAnalyse.Visibility = Visibility.Visible;
                lblMainPreviewProgress.Content = telviVel.Properties.Resources.MVRTLMsgAnalysingMedia;

                App.mvEngine.AddMVVisual(_visualSourceList);
                App.mvEngine.AddMVMusic(_musicList);
                // A position of 0 leaves any earlier PosAfterMake in the engine unchanged.
                if (pos > 0)
                {
                    App.mvEngine.PosAfterMake = pos;
                }
                App.mvEngine.PlayAfterMake = bPlayAfterMake;

                App.mvEngine.MakeMV(true, true);
            }

            Toolbox.Utils.MVLOG(" - done");
            return true;
        }

        /// <summary>
        /// Check unsupported media for source media.
        /// </summary>
        public bool CheckUnsupportedSourceMedia()
        {
            //Check unsupported source media first
            bool bMissing = false;
            bool bQuickTime = false;
            bool bMp2 = false;
            bool bHd = false;
            bool bOthers = false;
            bool bAC3 = false;
            bool bH264 = false;
            bool bMp1 = false;
            _visualSourceList.GetItemStatus(out bMissing, out bQuickTime, out bMp2, out bHd, out bOthers, out bAC3, out bH264, out bMp1);

            // Only the first missing visual is marked and offered for locating. The method returns
            // false even after a successful locate, so the user must start the make again.
            if (bMissing)
            {
                VisualSource vsMissing = null;
                foreach (VisualSource vsTmp in _visualSourceList)
                {
                    if (vsTmp.IsMissing || !System.IO.File.Exists(vsTmp.FilePath))
                    {
                        vsTmp.IsMissing = true;
                        vsTmp.ThumbImg = _missingThumb;
                        vsMissing = vsTmp;
                        break;
                    }
                }

                if (vsMissing != null)
                {
                    if (AskLocateMissingFiles())
                    {
                        Toolbox.Utils.MVLOG("before locate missing file");
                        LocateVisual(vsMissing);
                        Toolbox.Utils.MVLOG("located missing file: " + vsMissing.FilePath);
                    }
                }
                return false;
            }
            // Only one message is shown, in this priority order: AC3, HD, MP2, H264, QuickTime,
            // MP1, others.
            if (bAC3)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_AC3);
                return false;
            }
            if (bHd)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_HD);
                return false;
            }
            if (bMp2)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_MP2);
                return false;
            }
            if (bH264)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_H264);
                return false;
            }
            if (bQuickTime)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_QT);
                return false;
            }
            if (bMp1)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_MP1);
                return false;
            }
            if (bOthers)
            {
                ShowUnsupportedMessage(BADFILE_MODE.FILE_UNSUP_OTHERS);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check unsupported media for both source and music list.
        /// </summary>
        /// <returns>is all medias supported or not?</returns>
        internal bool CheckUnsupportedMedia()
        {
            //Check unsupported source media first
            if (!CheckUnsupportedSourceMedia())
            {
                Toolbox.Utils.MVLOG("exist unsupported media");
                return false;
            }
            //Check missed file then.
            if (!CheckMissingFilesInSession((uint)(4 | 8 | 16 | 64)))
            {
                Toolbox.Utils.MVLOG("exist missing files");
                return false;
            }

            return true;
        }

        private bool AskLocateMissingFiles()
        {
            Toolbox.YesNoMessageWindow msgWin = new Toolbox.YesNoMessageWindow(telviVel.Properties.Resources.MVMainMsgFileMissingDuringMake);
            msgWin.SetNoText(telviVel.Properties.Resources.MVGeneralBtnCancel);
            msgWin.SetYesText(telviVel.Properties.Resources.MVGeneralBtnLocateFile);

            msgWin.Owner = this;
            msgWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgWin.ShowDialog();
            return (msgWin.closedState == Toolbox.YesNoMessageWindow.btnClicked.YesBtnClicked);
        }

        /// <summary>
        /// Check missing files and unsupported files what's up to given types
        /// Still need to check after unlocking a style, since we did not go to make tab, we may found the missing files.
        /// </summary>
        public bool CheckMissingFilesInSession(uint fileTypes)
        {
            if ((1 == (fileTypes & 1)) || (2 == (fileTypes & 2)))
            {
                //Check Visual missing files
                bool bMissing = false;
                VisualSource visualSource = null;
                foreach (VisualSource vsTmp in _visualSourceList)
                {
                    if (vsTmp.IsMissing || !System.IO.File.Exists(vsTmp.FilePath))
                    {
                        visualSource = vsTmp;
                        bMissing = true;
                        break;
                    }
                }
                if (bMissing)
                {
                    if (visualSource != null)//it's empty at first, so after loading a project, it will be possible to be null.
                    {
                        if (AskLocateMissingFiles())
                        {
                            Toolbox.Utils.MVLOG("before locate missing file");
                            LocateVisual(visualSource);
                            Toolbox.Utils.MVLOG("locate missing file: " + visualSource.FilePath);
                        }
                    }
                    return false;
                }
            }//end visual check

            if (4 == (fileTypes & 4))
            {
                //Check Music source missing files
                bool misMus = false;
                MusicSource mSource = null;
                foreach (MusicSource msTmp in _musicList)
                {
                    if (msTmp.IsMissing || !System.IO.File.Exists(msTmp.FilePath))
                    {
                        mSource = msTmp;
                        misMus = true;
                        break;
                    }
                }
                if (misMus)
                {
                    if (mSource != null)
                    {
                        if (AskLocateMissingFiles())
                        {
                            LocateMusic(mSource);
                        }
                    }
                    return false;
                }
            }//end music check

            //Check background image missing files
            string sMissBgImg = "";
            if (8 == (fileTypes & 8))
            {
                if (IsTCBackgroundImageMissing(true, out sMissBgImg))
                {
                    if (AskLocateMissingFiles())
                    {
                        LocateTCBackgroundImage(true, sMissBgImg);
                    }
                    return false;
                }
            }

            if (16 == (fileTypes & 16))
            {
                bool bRet = IsTCBackgroundImageMissing(false, out sMissBgImg);
                if (bRet)
                {
                    if (AskLocateMissingFiles())
                    {
                        LocateTCBackgroundImage(false, sMissBgImg);
                    }
                    return false;
                }
            }//end bgImg check

            if (64 == (fileTypes & 64))
            {
                //Check Watermark image missing files
                string sMissWatermarkImg = "";
                if (IsWatermarkImageMissing(out sMissWatermarkImg))
                {
                    if (AskLocateMissingFiles())
                    {
                        LocateWatermarkImage(sMissWatermarkImg);
                    }
                    return false;
                }
            }//end watermark image check

            return true;
        }

        internal void PlayMV()
        {
            ctrlhostMVPreview.Visibility = Visibility.Visible;
            // Only PAUSED or STOPPED resume playback. In NULL or PLAYING the host is just made
            // visible.
            if ((m_MVPreviewState == MV_PREVIEW_STATE.PAUSED) || (m_MVPreviewState == MV_PREVIEW_STATE.STOPPED))
            {
                m_MVPreviewState = MV_PREVIEW_STATE.PLAYING;
                App.mvEngine.PlayPreview();
                UpdateTransportPlayBtn(false, true);
            }
        }

        internal void PauseMV()
        {
            // Pausing has an effect only while PLAYING, so it is a no-op in the other states.
            if (m_MVPreviewState == MV_PREVIEW_STATE.PLAYING)
            {
                App.mvEngine.PausePreview();
                m_MVPreviewState = MV_PREVIEW_STATE.PAUSED;
                UpdateTransportPlayBtn(true, true);
            }
        }
        private void PlayPauseMV()
        {
            Toolbox.Utils.MVLOG("PlayPauseMV, m_MVPreviewState=" + m_MVPreviewState.ToString("G"));
            if (m_MVPreviewState == MV_PREVIEW_STATE.PLAYING)
            {
                PauseMV();
            }
            else
            {
                // Any state other than PLAYING goes through PreviewMV, which may trigger a remake
                // instead of resuming.
                PreviewMV();
            }
            Toolbox.Utils.MVLOG("- done");
        }

        private void StopMV()
        {
            Toolbox.Utils.MVLOG("StopMV, m_MVPreviewState=" + m_MVPreviewState.ToString("G"));
            // Stopping resets both the main transport and the full-screen transport to 0 and hides
            // the host. It has no effect in the NULL or STOPPED states.
            if ((m_MVPreviewState == MV_PREVIEW_STATE.PLAYING) || (m_MVPreviewState == MV_PREVIEW_STATE.PAUSED))
            {
                m_MVPreviewState = MV_PREVIEW_STATE.STOPPED;
                App.mvEngine.StopPreview();
                sldrMainTransportSlider.Value = 0;
                lblMainPreviewDuration.Content = telviVel.Properties.Resources.MVGeneralLblDuration;
                ctrlhostMVPreview.Visibility = Visibility.Collapsed;
                UpdateTransportPlayBtn(true, true);
                if (_isFullScreen && _mFullScrTransport != null)
                {
                    _mFullScrTransport.sldrTransport.Value = 0;
                    _mFullScrTransport.lblFullScrPreviewDur.Content = telviVel.Properties.Resources.MVGeneralLblDuration;
                }
            }
            Toolbox.Utils.MVLOG("- done");
        }

        // bCheckVisible: flag to re-adjust UI if make talmedor overlay window is visible
        // note that the parameter is ONLY for starting in basic theme - this is not needed after that.
        private void RelocateMakeTalmedorOverlay(bool bCheckOverlayVisible)
        {
            // The first argument tells the overload whether the preview host is currently visible.
            RelocateMakeTalmedorOverlay(ctrlhostMVPreview.Visibility == Visibility.Visible, bCheckOverlayVisible);
        }
    }
}
