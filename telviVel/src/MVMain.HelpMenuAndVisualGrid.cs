/*
 * Handles the Help menu commands and the expandable thumbnail panel of the main window, and
 * manages the rotate adorners on selected photo thumbnails. Each click handler here pauses
 * App.mvThumbManager thumbnail generation, runs its action, and then resumes it. Expanding the
 * panel raises gridMainVisual over the rows below it and replaces the live preview host with a
 * still screenshot. It then animates the bottom margin to zero. Collapsing animates the margin
 * back and restores the host in the animation's Completed handler, which is also where
 * _isVisualPanelExpanded changes. Selection changes add or remove RotateAdorner instances on the
 * shared m_listBoxAdornerLayer, and a restartable timer opens a popup for the last selected item.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using mvLifeSaver;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using WMPLib;
using Toolbox;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using telviVel.Properties;

namespace telviVel
{
    public partial class MVMain : Toolbox.PowerAwareWindow
    {
        /// <summary>
        /// Does not run the call-in itself: it sets m_timerState and a zero delay so that m_timer
        /// picks up the manual call-in. Thumbnail generation is resumed as soon as the timer has
        /// been started, not after the call-in finishes.
        /// </summary>
        private void menuitemUpdate_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            m_timerState = TIMERSTATE.CALLIN_NOW_MANUAL;
            m_timerDelay = 0;
            m_timer.Start();
            App.mvThumbManager.ResumeThumbGenerating();
        }
		
		/// <summary>
		/// The installed tour is launched here, not LaunchOnlineQuickTour.
		/// </summary>
		private void menuitemQuickTour_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            LaunchInstalledQuickTour();
            
            App.mvThumbManager.ResumeThumbGenerating();
        }

        /// <summary>
        /// Asks the engine to open the server page for the quick-tour shortcut, with an empty extra
        /// argument.
        /// </summary>
        private void LaunchOnlineQuickTour()
        {
            App.mvEngine.OpenServerURL((uint)CONST.MV_REVEAL_SHORTCUT.MV_REVEAL_SHORTCUT_QUICKTOUR, "");
        }

        /// <summary>
        /// Starts the tour executable from the reveal_quicktour folder under the application's
        /// startup folder and passes the current UI culture as a numeric code in a "lang="
        /// argument.
        /// </summary>
        private void LaunchInstalledQuickTour()
        {
            string sPath = System.Windows.Forms.Application.StartupPath;
            sPath += "\\reveal_quicktour\\deploy_ready\\loader_pc_mprojector.exe";
            Utils.MVLOG("sPath");

            //==== Q&A use current UI ulture
            string lang = CultureInfo.CurrentUICulture.Name.ToString();
            // Only exact culture names match, so a culture such as "en-GB" or "fr-CA" falls
            // through to the final else and gets the same code as en-US.
            string langResult = String.Empty;
            if (lang == "en-US") { langResult = "1033"; }
            else if (lang == "zh-CN") { langResult = "2052"; }
            else if (lang == "zh-TW") { langResult = "1028"; }
            else if (lang == "ja-JP") { langResult = "1041"; }
            else if (lang == "ko-KR") { langResult = "1042"; }
            else if (lang == "nl-NL") { langResult = "1043"; }
            else if (lang == "fr-FR") { langResult = "1036"; }
            else if (lang == "de-DE") { langResult = "1031"; }
            else if (lang == "it-IT") { langResult = "1040"; }
            else if (lang == "es-ES") { langResult = "3082"; } // Spain
            else if (lang == "pt-BR") { langResult = "1046"; } // PT - Brazil
            else if (lang == "sv-SE") { langResult = "1053"; } // Sweden;
            else if (lang == "ru-RU") { langResult = "1049"; } // RU - Russian - Russia 
            else if (lang == "pt-PT") { langResult = "2070"; } // POR - Portuguese - Portugal
            else { langResult = "1033"; } // en-US
            App.mvEngine.SHExecOpen(sPath, " lang=" + langResult);
        }
        /// <summary>
        /// Thumbnail generation stays paused for the whole registration flow and the follow-up
        /// engine query.
        /// </summary>
        private void menuitemFreeRegistration_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            HandleUserRegistration();
            uint bAskForRegAgain;
            // The engine reports whether registration should be offered again. Zero hides the menu
            // item for the rest of this window's life, and any nonzero value leaves it visible.
            App.mvEngine.GetAskForRegAgain(out bAskForRegAgain);

            if (bAskForRegAgain == 0)
            {
                menuitemFreeRegistration.Visibility = Visibility.Collapsed;
            }

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemCommunity_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            // GetBasicURLParams is appended directly to STRCOMMUNITYURI, with no separator added
            // here.
            string purl = STRCOMMUNITYURI;
            purl += GetBasicURLParams();
            App.mvEngine.SHExecOpen(purl);
            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemFeedback_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            OpenFeedbackOptions();

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemAbout_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            // ShowDialog blocks until the About box closes, so thumbnail generation stays paused
            // while it is open.
            MVAbout dlgAbout = new MVAbout();
            dlgAbout.Owner = this;
            dlgAbout.ShowDialog();

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void btnMainVisualExpand_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            ToggleGridMainVisual();

            App.mvThumbManager.ResumeThumbGenerating();
        }

        /// <summary>
        /// Set only in the Completed handlers of the expand and collapse animations, so it still
        /// holds the old state while an animation runs.
        /// </summary>
        private bool _isVisualPanelExpanded = false;

        /// <summary>
        /// A second click within the 500 ms animation sees the unchanged flag and starts the same
        /// direction again.
        /// </summary>
        private void ToggleGridMainVisual()
        {
            if (_isVisualPanelExpanded)
            {
                CollapseGridMainVisual();
            }
            else
            {
                ExpandGridMainVisual();
            }
        }


        private void ExpandGridMainVisual()
        {
            // The z-index and the larger row span let the panel draw over the rows below it. The
            // bottom margin set next, equal to the height of those rows, makes it start at its
            // collapsed height before it grows.
            Panel.SetZIndex(gridMainVisual, 1);
            Grid.SetRowSpan(gridMainVisual, 11);

            // Example: if rows 5 to 12 of gridMain are each 20 px high, the margin is 160 px, and
            // the animation then shrinks it to 0 so the panel grows downward by 160 px.
            double marginBottom = this.GetGridMainMarginBottom();
            gridMainVisual.Margin = new Thickness(0, 0, 0, marginBottom);
            PauseMV();

            // Swaps the live preview host for a still image first, so the preview area keeps its
            // look while the panel grows over it.
            InsertScreenshotOnPreview();
            if (App.mvEngine.IsBasicTheme == true)
            {
                // The flag is cleared again only in the collapse animation's Completed handler.
                _bKeepMakeOverlayHidden = true;
                ShowMakeTalmedorOverlay(false);
            }
            Thickness expandedGridThickness;
            expandedGridThickness = new Thickness(0, 0, 0, 0);

            ThicknessAnimation gridAnimation = new ThicknessAnimation(expandedGridThickness, TimeSpan.FromMilliseconds(500));
            gridAnimation.AccelerationRatio = MUSIC_SNAP_PROXIMITY;
            gridAnimation.DecelerationRatio = 0.85;
            // With FillBehavior.Stop the animated value is released when the animation ends, and
            // Margin would jump back to its local value (marginBottom). The Completed handler
            // therefore writes the final zero margin as the local value.
            gridAnimation.FillBehavior = FillBehavior.Stop;
            gridAnimation.Completed += (s, e) =>
                {
                    // The share button is hidden and the resize slider shown only once the panel
                    // has fully expanded.
                    btnMainShare.Visibility = Visibility.Hidden;
                    gridMainVisual.Margin = expandedGridThickness;
                    sldrMainVisualResize.Visibility = Visibility.Visible;
                    _isVisualPanelExpanded = true;

                };
            gridMainVisual.BeginAnimation(FrameworkElement.MarginProperty, gridAnimation);
            // In the expanded panel the list scrolls vertically. CollapseGridMainVisual switches
            // it back to horizontal scrolling.
            listboxMainVisual.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            listboxMainVisual.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);

            if (App.mvEngine.IsBasicTheme == true || App.mvEngine.IsNetbookTheme == true)
            {
                DisplayBottomRightFooter(bodrMainVisualCenter, pathMainVisualSlopeBottomStroke,
                    pathMainVisualSlopeBottom, bodrMainVisualBottomRight);
                tbkMainVisualExpandBasic.Text = Properties.Resources.MVMainVisualCollapse;
                pathMainVisualExpandBasic.Data = (Geometry)Application.Current.Resources["CollapseVisualListBoxGeometry"];       
            }
            else
            {
                tbkMainVisualExpand.Text = Properties.Resources.MVMainVisualCollapse;
                pathMainVisualExpand.Data = (Geometry)Application.Current.Resources["CollapseVisualListBoxGeometry"];       
            }

            bodrMainVisualBottomLeft.Visibility = Visibility.Visible;

            // CornerRadius takes its corners in the order top-left, top-right, bottom-right,
            // bottom-left. Only the bottom-left corner is squared here, since
            // bodrMainVisualBottomLeft is now shown beneath it.
            CornerRadius crBodr = bodrMainVisualCenter.CornerRadius;
            bodrMainVisualCenter.CornerRadius = new CornerRadius(crBodr.TopLeft, crBodr.TopRight,
                crBodr.BottomRight, 0);

            //===== update the border thickness

            Thickness th = bodrMainVisualCenter.BorderThickness;
            // The bottom edge of the center border is removed. CollapseGridMainVisual later sets
            // it back from the right edge's thickness.
            bodrMainVisualCenter.BorderThickness = new Thickness(th.Left, th.Top, th.Right, 0);
            pathMainVisualSlopeBottomStroke.Visibility = Visibility.Hidden;
        }


        private void CollapseGridMainVisual()
        {
            // The slider is reset to its minimum so the next expansion starts from the smallest
            // size.
            sldrMainVisualResize.Visibility = Visibility.Hidden;
            sldrMainVisualResize.Value = sldrMainVisualResize.Minimum;

            if (App.mvEngine.IsBasicTheme == true)
            {
                btnMainShare.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnMainShare.Visibility = Visibility.Visible;
            }

            // Recomputed from the current ActualHeight values, so the panel animates back to the
            // present height of the rows it covers.
            double marginBottom = this.GetGridMainMarginBottom();
            Thickness gridTh = new Thickness(0, 0, 0, marginBottom);

            // Same timing as the expand animation; the panel shrinks from a zero margin to
            // marginBottom.
            ThicknessAnimation gridAnimation = new ThicknessAnimation(gridTh, TimeSpan.FromMilliseconds(500));
            gridAnimation.AccelerationRatio = MUSIC_SNAP_PROXIMITY;
            gridAnimation.DecelerationRatio = 0.85;
            gridAnimation.FillBehavior = FillBehavior.Stop;
            // With FillBehavior.Stop the animated margin is dropped at the end. This handler then
            // shrinks the row span back to 3 and clears the margin, so the panel occupies its own
            // rows again instead of relying on the margin.
            gridAnimation.Completed += (s, e) =>
            {
                Panel.SetZIndex(gridMainVisual, 0);
                // The screenshot is removed only here, after the animation, so the still image
                // stays in place while the panel slides back.
                RemoveScreenshotOnPreview();
                Grid.SetRowSpan(gridMainVisual, 3);
                gridMainVisual.Margin = new Thickness(0);
                // The live preview host is shown again only when a preview state is set. Otherwise
                // it stays hidden after the screenshot is removed.
                if (m_MVPreviewState != MV_PREVIEW_STATE.NULL)
                {
                    ctrlhostMVPreview.Visibility = Visibility.Visible;
                }
                if (App.mvEngine.IsBasicTheme == true)
                {
                    _bKeepMakeOverlayHidden = false;
                    ShowMakeTalmedorOverlay(true);
                }
                _isVisualPanelExpanded = false;
            };
            gridMainVisual.BeginAnimation(FrameworkElement.MarginProperty, gridAnimation);

            listboxMainVisual.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            listboxMainVisual.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);

            bodrMainVisualBottomLeft.Visibility = Visibility.Collapsed;
            Thickness th = bodrMainVisualCenter.BorderThickness;
            // The bottom thickness is restored from the right edge's thickness, and the
            // bottom-left corner radius from the top-right one (next statement), reversing what
            // ExpandGridMainVisual zeroed.
            bodrMainVisualCenter.BorderThickness = new Thickness(th.Left, th.Top, th.Right, th.Right);
            CornerRadius crBodr = bodrMainVisualCenter.CornerRadius;
            bodrMainVisualCenter.CornerRadius = new CornerRadius(crBodr.TopLeft, crBodr.TopRight,
                crBodr.BottomRight, crBodr.TopRight);

            //======= update text block and geometry

            if (App.mvEngine.IsBasicTheme == true || App.mvEngine.IsNetbookTheme == true)
            {
                CollapseBottomRightFooter(bodrMainVisualCenter, pathMainVisualSlopeBottomStroke,
                    pathMainVisualSlopeBottom, bodrMainVisualBottomRight);

                tbkMainVisualExpandBasic.Text = Properties.Resources.MVMainVisualExpand;
                pathMainVisualExpandBasic.Data = (Geometry)Application.Current.Resources["ExpandVisualListBoxGeometry"];
            }
            else
            {
                pathMainVisualSlopeBottomStroke.Visibility = Visibility.Visible;

                tbkMainVisualExpand.Text = Properties.Resources.MVMainVisualExpand;
                pathMainVisualExpand.Data = (Geometry)Application.Current.Resources["ExpandVisualListBoxGeometry"];
            }
        }

        /// <summary>
        /// Adds up the ActualHeight of gridMain rows at indexes 5 through 12 inclusive, which are
        /// the rows the expanded panel grows over. Rows beyond the grid's row count are simply not
        /// counted, and the result is 0 before layout has run.
        /// </summary>
        private double GetGridMainMarginBottom()
        {
            double marginBottom = 0;
            foreach (RowDefinition rd in gridMain.RowDefinitions)
            {
                // IndexOf searches the collection for each row. Every row counts once, since a
                // RowDefinition can belong to only one grid.
                int rdPosition = gridMain.RowDefinitions.IndexOf(rd);

                if (rdPosition >= 5 && rdPosition <= 12)
                {
                    marginBottom += rd.ActualHeight;
                }
            }
            return marginBottom;
        }

        private void InsertScreenshotOnPreview()
        {
            // Only a visible preview host is replaced. When it is already hidden, no image is
            // added and the host stays as it is.
            if (ctrlhostMVPreview.Visibility == Visibility.Visible)
            {
                Image imgPreview = new System.Windows.Controls.Image();
                imgPreview.Source = GrabPreviewScreenshot();
                this.gridMVPreview.Children.Add(imgPreview);
                // Hidden rather than collapsed, so the preview grid keeps its layout for the image
                // in its place.
                ctrlhostMVPreview.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Captures the pixels currently on screen over gridMVPreview. The grid's top-left corner
        /// is mapped to window coordinates and then to screen coordinates, and a rectangle of the
        /// grid's ActualWidth by ActualHeight is copied from there. The sizes are truncated to int,
        /// and a zero width or height makes the Bitmap constructor throw.
        /// </summary>
        private BitmapImage GrabPreviewScreenshot()
        {
            GeneralTransform trans = gridMVPreview.TransformToAncestor(this);
            Point srcOriginPoint = trans.Transform(new Point(0, 0));
            Point srcOriginInScreen = this.PointToScreen(new Point(srcOriginPoint.X, srcOriginPoint.Y));

            System.Drawing.Bitmap bm = new System.Drawing.Bitmap((int)gridMVPreview.ActualWidth, (int)gridMVPreview.ActualHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm);
            System.Drawing.Size dstSize = new System.Drawing.Size((int)gridMVPreview.ActualWidth, (int)gridMVPreview.ActualHeight);
            g.CopyFromScreen((int)srcOriginInScreen.X, (int)srcOriginInScreen.Y, 0, 0, dstSize);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // The capture is encoded as BMP in memory so WPF can decode it as a BitmapImage.
            bm.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

            bm.Dispose();
            g.Dispose();

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            // The BitmapImage gets its own stream built from a copy of the bytes, so disposing ms
            // afterwards leaves the image's data intact.
            img.StreamSource = new System.IO.MemoryStream(ms.ToArray());
            img.EndInit();
            ms.Dispose();

            return img;
        }

        /// <summary>
        /// Removes only the first Image child of the preview grid. The break is required because
        /// removing from Children while the foreach is still running would throw.
        /// </summary>
        private void RemoveScreenshotOnPreview()
        {
            foreach (UIElement ui in gridMVPreview.Children)
            {
                if (ui is Image)
                {
                    gridMVPreview.Children.Remove(ui);
                    break;
                }
            }
        }



        /// <summary>
        /// Looks up the item's container and removes the first adorner named "RotateAdorner" from
        /// its thumbnail. A null container (for example a virtualized item) or a missing thumbnail
        /// leaves everything unchanged.
        /// </summary>
        internal void RemoveRotateAdorner(VisualSource item)
        {
            // The adorner layer is fetched again on each call and stored in the field that the
            // other adorner methods read.
            m_listBoxAdornerLayer = AdornerLayer.GetAdornerLayer(listboxMainVisual);
            DragDropListBoxItem ddlbi = listboxMainVisual.ItemContainerGenerator.ContainerFromItem(item) as DragDropListBoxItem;
            if (ddlbi != null)
            {
                if (ddlbi.Thumbnail != null)
                {
                    Adorner[] adorners = m_listBoxAdornerLayer.GetAdorners(ddlbi.Thumbnail);
                    if (adorners != null)
                    {
                        foreach (Adorner adorner in adorners)
                        {
                            if (adorner != null && adorner.Name == "RotateAdorner")
                            {
                                m_listBoxAdornerLayer.Remove(adorner);
                                break;
                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Attaches a rotate handle to a selected photo's thumbnail. If the container's thumbnail
        /// does not exist yet, the adorner is added when the item loads. ContainerFromItem returns
        /// null for a virtualized item, and such an item gets no adorner here.
        /// </summary>
        internal void AddRotateAdorner(VisualSource source)
        {
            m_listBoxAdornerLayer = AdornerLayer.GetAdornerLayer(listboxMainVisual);
            // A direct cast, unlike the "as" used in RemoveRotateAdorner, so a container of
            // another type throws here instead of yielding null.
            DragDropListBoxItem ddlbi = (DragDropListBoxItem)listboxMainVisual.ItemContainerGenerator.ContainerFromItem(source);
            if (ddlbi == null)
            {
                return;
            }
            Image thumbnail = ddlbi.Thumbnail;
            if (thumbnail == null)
            {
                // The adorner is added later by VisualListBoxItem_Loaded, which removes this
                // subscription after it runs once.
                ddlbi.Loaded += VisualListBoxItem_Loaded;
            }
            else
            {
                RotateAdorner rotateAdorner = NewRotateAdorner(thumbnail, source);

                m_listBoxAdornerLayer.Add(rotateAdorner);
                rotateAdorner.UpdateThumbCursors();
            }
        }

        /// <summary>
        /// Builds a rotate adorner for one thumbnail and names it "RotateAdorner". Every lookup in
        /// this class finds adorners by that name, so it must stay in step with them.
        /// </summary>
        private RotateAdorner NewRotateAdorner(Image thumbnail, VisualSource source)
        {
            RotateAdorner rotateAdorner = new RotateAdorner(thumbnail, source.RotateOrder * netMinStylePreviewWidth);
            rotateAdorner.Name = "RotateAdorner";
            // Converts the reported angle to a count of quarter turns and stores it on the source
            // and in the engine. Example: -90 becomes 270, then 270 / 90 = 3. Integer division
            // drops any remainder, so 135 gives 1.
            rotateAdorner.Rotate += (sender, e) =>
            {
                int r = (int)e.Rotation;
                if (r < 0)
                {
                    r = r + 360;
                }
                source.RotateOrder = r / 90;
                App.mvEngine.SetImageRotation(source.ID, source.RotateOrder);
            };
            return rotateAdorner;
        }


        /// <summary>
        /// Completes a deferred AddRotateAdorner once the item has loaded and its thumbnail exists.
        /// It relies on m_listBoxAdornerLayer having been set by that earlier call.
        /// </summary>
        private void VisualListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            DragDropListBoxItem ddlbi = sender as DragDropListBoxItem;
            Image img = ddlbi.Thumbnail;
            VisualSource source = ddlbi.DataContext as VisualSource;
            RotateAdorner rotateAdorner = NewRotateAdorner(img, source);
            m_listBoxAdornerLayer.Add(rotateAdorner);
            m_listBoxAdornerLayer.Remove(rotateAdorner);
            m_listBoxAdornerLayer.Add(rotateAdorner);
            rotateAdorner.UpdateThumbCursors();
            // Unsubscribes itself, so the adorner is added only once per deferred request.
            ddlbi.Loaded -= VisualListBoxItem_Loaded;
        }


        private void VisualListBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DragDropListBox dd = sender as DragDropListBox;
            // The flag makes adorners show only on the first MouseEnter after they were hidden.
            if (!m_showRotateAdorners)
            {
                ShowHideAdorners(dd, true);
                m_showRotateAdorners = true;
            }
        }

        private void VisualListBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DragDropListBox dd = sender as DragDropListBox;
            Point p = e.GetPosition(dd);
            // Adorners are hidden only when the pointer really lies outside the list box bounds. A
            // MouseLeave raised while the position is still inside leaves them visible, and the
            // flag stays set.
            if (p.X < 0 || p.Y < 0 || p.X > dd.ActualWidth || p.Y > dd.ActualHeight)
            {
                ShowHideAdorners(dd, false);
                m_showRotateAdorners = false;
            }
        }


        /// <summary>
        /// Only selected photos carry rotate adorners, since selection changes add and remove them,
        /// so only selected non-video items are searched.
        /// </summary>
        private void ShowHideAdorners(DragDropListBox listbox, bool toShow)
        {
            foreach (VisualSource item in listbox.SelectedItems)
            {
                if (!item.IsVideo)
                {
                    DragDropListBoxItem ddlbi = listbox.ItemContainerGenerator.ContainerFromItem(item) as DragDropListBoxItem;
                    if (ddlbi != null)
                    {
                        Image thumbnail = ddlbi.Thumbnail;
                        if (thumbnail != null)
                        {
                            Adorner[] adorners = m_listBoxAdornerLayer.GetAdorners(thumbnail);
                            if (adorners != null)
                            {
                                foreach (Adorner adorner in adorners)
                                {
                                    if (adorner != null && adorner.Name == "RotateAdorner")
                                    {
                                        // Hidden rather than collapsed, so the adorner keeps its
                                        // layout while invisible.
                                        adorner.Visibility = (toShow) ? Visibility.Visible : Visibility.Hidden;
                                        break;
                                    }
                                }

                            }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Applies the same angle to the rotate adorner of every selected non-video item that has a
        /// realized container and thumbnail. Items without one are skipped.
        /// </summary>
        internal void RotateImage(DragDropListBox listbox, double angle)
        {
            foreach (VisualSource item in listbox.SelectedItems)
            {
                if (!item.IsVideo)
                {
                    DragDropListBoxItem ddlbi = listbox.ItemContainerGenerator.ContainerFromItem(item) as DragDropListBoxItem;
                    if (ddlbi != null)
                    {
                        Image thumbnail = ddlbi.Thumbnail;
                        if (thumbnail != null)
                        {
                            Adorner[] adorners = m_listBoxAdornerLayer.GetAdorners(thumbnail);
                            if (adorners != null)
                            {
                                foreach (Adorner adorner in adorners)
                                {
                                    if (adorner != null && adorner.Name == "RotateAdorner")
                                    {
                                        (adorner as RotateAdorner).RotateImage(angle);
                                        break;
                                    }
                                }

                            }

                        }
                    }
                }
            }

        }



        /// <summary>
        /// Same lookup as RotateImage, but each adorner performs its own clockwise step.
        /// </summary>
        internal void RotateClockWise(DragDropListBox listbox)
        {
            foreach (VisualSource item in listbox.SelectedItems)
            {
                if (!item.IsVideo)
                {
                    DragDropListBoxItem ddlbi = listbox.ItemContainerGenerator.ContainerFromItem(item) as DragDropListBoxItem;
                    if (ddlbi != null)
                    {
                        Image thumbnail = ddlbi.Thumbnail;
                        if (thumbnail != null)
                        {
                            Adorner[] adorners = m_listBoxAdornerLayer.GetAdorners(thumbnail);
                            if (adorners != null)
                            {
                                foreach (Adorner adorner in adorners)
                                {
                                    if (adorner != null && adorner.Name == "RotateAdorner")
                                    {
                                        (adorner as RotateAdorner).RotateImageClockWise();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        private void listboxMainVisual_ItemsDrop(object sender, RoutedEventArgs e)
        {
            // The reorder can move the selected thumbnails, so their rotate adorners refresh their
            // thumb cursors afterwards.
            listboxMainVisual.RearrangeItemsOnDrop<VisualSource>();
            UpdateRotateCursors();
        }

        private void UpdateRotateCursors()
        {
            foreach (VisualSource item in listboxMainVisual.SelectedItems)
            {
                if (!item.IsVideo)
                {
                    DragDropListBoxItem ddlbi = listboxMainVisual.ItemContainerGenerator.ContainerFromItem(item) as DragDropListBoxItem;
                    if (ddlbi != null)
                    {
                        Image thumbnail = ddlbi.Thumbnail;
                        if (thumbnail != null)
                        {
                            Adorner[] adorners = m_listBoxAdornerLayer.GetAdorners(thumbnail);
                            if (adorners != null)
                            {
                                foreach (Adorner adorner in adorners)
                                {
                                    if (adorner != null && adorner.Name == "RotateAdorner")
                                    {
                                        (adorner as RotateAdorner).UpdateThumbCursors();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void listboxMainVisual_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removed items are handled before added ones, so adorners follow the new selection.
            // Videos never get rotate adorners.
            foreach (VisualSource item in e.RemovedItems)
            {
                if (!item.IsVideo)
                {
                    RemoveRotateAdorner(item);
                }
            }
            foreach (VisualSource item in e.AddedItems)
            {
                if (!item.IsVideo)
                {
                    AddRotateAdorner(item);
                }
            }
            // The popup logic keys on the last entry in SelectedItems. When the selection is
            // empty, or neither list changed, the popup is closed instead.
            if (listboxMainVisual.SelectedItems.Count > 0 && (e.RemovedItems.Count > 0 || e.AddedItems.Count > 0))
            {
                DragDropListBoxItem ddlbi = (DragDropListBoxItem)listboxMainVisual.ItemContainerGenerator.ContainerFromItem(
                    listboxMainVisual.SelectedItems[listboxMainVisual.SelectedItems.Count - 1]);
                // No popup is scheduled while a drag or rubber-band selection runs, or when the
                // last selected item does not have keyboard focus. In that case an open popup is
                // also left as it is.
                if (ddlbi != null && ddlbi.IsKeyboardFocused && !listboxMainVisual.IsDraggingOrRubberBanding)
                {
                    if (_visualPopup != null && _visualPopup.IsOpen)
                    {
                        // An open popup is closed, and its first child's content is reinitialized
                        // according to its type before the popup is reopened.
                        CloseVisualPopup();
                        if (((_visualPopup.Child as Grid).Children[0]) is MVPhotoContext)
                        {
                            ((_visualPopup.Child as Grid).Children[0] as MVPhotoContext).InitAll();
                        }
                        else if (((_visualPopup.Child as Grid).Children[0]) is MVVideoContext)
                        {
                            ((_visualPopup.Child as Grid).Children[0] as MVVideoContext).InitMenuItems();
                        }
                    }
                    // Created lazily at SystemIdle priority. Stop and Start restart the 500 ms
                    // wait on every qualifying change, so quickly stepping through items opens the
                    // popup only once the selection has been still for 500 ms.
                    if (_dropdownTimer == null)
                    {
                        int interval = 500;
                        _dropdownTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
                        _dropdownTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
                        _dropdownTimer.Tick += dropdownTimer_Tick;
                    }
                    _dropdownTimer.Stop();
                    _dropdownTimer.Start();
                }
            }
            else
            {
                CloseVisualPopup();
            }
        }

        /// <summary>
        /// Works as a one-shot: after opening the popup for the last selected item it stops,
        /// unsubscribes and clears the timer, so the next selection change builds a new one. The
        /// container can be null for a virtualized item and is passed on as is.
        /// </summary>
        void dropdownTimer_Tick(object sender, EventArgs e)
        {
            if (listboxMainVisual.SelectedItems.Count > 0)
            {
                DragDropListBoxItem ddlbi = (DragDropListBoxItem)listboxMainVisual.ItemContainerGenerator.ContainerFromItem(
                    listboxMainVisual.SelectedItems[listboxMainVisual.SelectedItems.Count - 1]);
                OpenVisualPopup(ddlbi);
            }
            _dropdownTimer.Stop();
            _dropdownTimer.Tick -= dropdownTimer_Tick;
            _dropdownTimer = null;
        }

        /// <summary>
        /// The null check guards against a tick arriving after the field has been cleared.
        /// </summary>
        void closePopupTimer_Tick(object sender, EventArgs e)
        {
            if (_closePopupTimer == null)
            {
                return;
            }
            _closePopupTimer.Stop();
            // Tag holds the item container that the popup belongs to. The popup closes only when
            // the mouse is over neither that item nor the popup.
            if (_closePopupTimer.Tag != null)
            {
                DragDropListBoxItem ddlbi = (DragDropListBoxItem)_closePopupTimer.Tag;
                if (!ddlbi.IsMouseOver && _visualPopup != null && !_visualPopup.IsMouseOver)
                {
                    _visualPopup.IsOpen = false;
                }
            }
            // The timer is always dropped after one tick, whether or not the popup was closed.
            _closePopupTimer.Tick -= closePopupTimer_Tick;
            _closePopupTimer = null;
        }

        /// <summary>
        /// Several items start a batch: m_timer is stopped, a blocking progress bar is shown, and
        /// the list and total count are stored with the ENHANCE_IMG timer state. Once
        /// m_bEnhanceStarted is set, or with a single item, only the first item of the list is
        /// enhanced synchronously.
        /// </summary>
        internal void EnhanceImage(VisualSourceList visualSourceList)
        {
            if (!m_bEnhanceStarted && visualSourceList.Count > 1)
            {
                m_timer.Stop();

                m_bEnhanceStarted = true;
                SetupBlockingProgressBar(Properties.Resources.MVMainMsgEnhanceImage);

                m_lCounter = 0;
                m_vsEnhanceList = visualSourceList;
                // The total is captured once, so removing processed items later does not change
                // the progress denominator.
                m_lFileCount = (uint)(visualSourceList.Count);
                m_timerState = TIMERSTATE.ENHANCE_IMG;
                m_timerDelay = 0;
                m_timer.Start();
            }
            else
            {
                VisualSource vs = visualSourceList[0];
                string sEnhanceFile = "";
                uint iWidth, iHeight;
                // The last two inputs are passed as is, and the output width and height are not
                // used here.
                App.mvEngine.EnhanceImage(vs.ID, vs.RedEye, vs.AutoEnhance, vs.NoiseRemove, out sEnhanceFile, 640, 480, out iWidth, out iHeight);
                // A null or empty result means no enhanced file: the thumbnail falls back to the
                // original file and any earlier enhanced file name is cleared.
                if (sEnhanceFile == null || sEnhanceFile == "")
                {
                    vs.ThumbPath = vs.FilePath;
                    vs.EnhancedFile = "";
                }
                else
                {
                    vs.ApplyEnhanceFile(sEnhanceFile);
                }
                // While the batch state is set, each processed item advances the progress and is
                // removed, so the next call takes the new first item. Example: with 4 files, the
                // first item gives 1 / 4 = 0.25.
                if (m_timerState == TIMERSTATE.ENHANCE_IMG)
                {
                    m_lCounter++;
                    double val = ((double)(m_lCounter) / (double)(m_lFileCount));
                    m_blkProgBar.SetProgressBarValue(val);
                    visualSourceList.Remove(vs);
                }
            }
        }

        /// <summary>
        /// Returns true at the first video found. An empty list gives false.
        /// </summary>
        internal bool IsVideoInVisualSourceList()
        {
            foreach (VisualSource visualSource in _visualSourceList)
            {
                if (visualSource.IsVideo)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
