/*
 * Builds four step-by-step guide overlays over the visual, style, music and preview areas of the
 * main window, and removes each one as the user starts working in its area. ShowWaterMarkGuides
 * waits 500 ms, then rebuilds the guides through AddWatermarkGuides and hooks preview mouse and
 * drag handlers on each area grid. Each Close method fades its guide, unhooks that area's
 * handlers, and removes the guide once the fade completes. The preview guide closes after the
 * visual and style guides are both gone, and closing it also sets up the main preview once.
 * IsBasicTheme chooses between a header-and-icon layout with shared brushes and a numbered layout
 * with per-step brushes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Toolbox;

namespace telviVel
{
	public partial class MVMain : Toolbox.PowerAwareWindow
	{
        /// <summary>
        /// Stops the tips timer, then shrinks the tips border to zero height over 500 ms and
        /// collapses it. bShowLink decides whether btnMVTipsNet is shown or only hidden afterwards.
        /// </summary>
        private void HidePopupTips(bool bShowLink)
        {
            if(null != _tipsPopupTimer)
            {
                _tipsPopupTimer.Stop();
            }

            // IsVisible is also false when an ancestor is hidden, so in that case nothing is
            // animated and the link button is left as it was.
            if(!bodrTips.IsVisible)
            {
                return;
            }

            //first disable the scroll bar
            scrollviewerTips.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            //then animation it to 0 height
            bodrTips.Height = bodrTips.ActualHeight; //to disable the Auto setting.
            // With only a To value, the animation starts from the current Height, which is the
            // ActualHeight pinned just above.
            DoubleAnimation tipsAnim = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(500)));
            // With FillBehavior.Stop, Height falls back to the pinned base value once the
            // animation ends, so the border stays small only because it is collapsed in the
            // Completed handler. The base Height stays at the old ActualHeight.
            tipsAnim.FillBehavior = FillBehavior.Stop;

            tipsAnim.Completed += (e, i) =>
            {
                bodrTips.Visibility = Visibility.Collapsed;
               
					// Hidden keeps the button's layout space, while Collapsed would give that
					// space back to the layout.
					btnMVTipsNet.Visibility = (bShowLink ? Visibility.Visible : Visibility.Hidden);
                     
            };
            bodrTips.BeginAnimation(Border.HeightProperty, tipsAnim);
        }

        /// <summary>
        /// Order matters only for which Close methods run during a rebuild. Each Add method first
        /// tears down any earlier guide of its area.
        /// </summary>
        private void AddWatermarkGuides()
        {
            AddVisualWatermarkGuide();
            AddStyleWatermarkGuide();
            AddMusicWatermarkGuide();
            AddPreviewWatermarkGuide();
        }

        private void AddVisualWatermarkGuide()
        {
            // Tearing down an old guide runs its Close method, so controls are re-enabled and, in
            // the basic theme, netMenuPanel is shown, before the new guide changes them again. The
            // old guide is removed at once, and its later fade-completed handler sees a different
            // field value and leaves the new guide alone.
            if(null != _visualWatermarkGuide)
            {
                CloseVisualWatermarkGuide();
                this.gridMainVisual.Children.Remove(_visualWatermarkGuide);
                _visualWatermarkGuide = null;
            }
    
            _visualWatermarkGuide = new WatermarkGuide();
            // The guide shares the application's resource dictionary, so the keys it looks up
            // resolve the same way as the lookups in this method.
            _visualWatermarkGuide.Resources = Application.Current.Resources;
            _visualWatermarkGuide.SetContentTransparent();

            if (App.mvEngine.IsBasicTheme)
            {
				// Basic theme: a step header, an icon geometry, the shared brushes, and placement
				// from cell (0,0) spanning the rest of gridMainVisual.
				_visualWatermarkGuide.Header = telviVel.Properties.Resources.MVWatermarkStepHeaderFormat("1");
				_visualWatermarkGuide.Description = telviVel.Properties.Resources.MVWatermarkAddVisualDesc;
                _visualWatermarkGuide.SetIconGeometry((Geometry)Application.Current.Resources["WatermarkAddVisualGeometry"]);
                _visualWatermarkGuide.Margin = new Thickness(5, 3, 5, 3);
                PrepareWatermarkBrushes(_visualWatermarkGuide);

                this.InsertWatermark(_visualWatermarkGuide, gridMainVisual, 0, 0);
                // netMenuPanel stays hidden while this guide is up. CloseVisualWatermarkGuide
                // shows it again.
                this.netMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Numbered layout: the brushes come from the per-step keys. The mouse-over
                // foreground reuses the normal brush, so the text colour does not change on hover.
                _visualWatermarkGuide.Number = "1";
                _visualWatermarkGuide.Description = telviVel.Properties.Resources.MVMainWaterMarkGuide1Description;
                _visualWatermarkGuide.BackgroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuide1BackgroundNormalBrush"];
                _visualWatermarkGuide.BackgroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuide1BackgroundMouseOverBrush"];
                _visualWatermarkGuide.ForegroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _visualWatermarkGuide.ForegroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _visualWatermarkGuide.BorderMouseOverThickness = new Thickness(0.0);
                _visualWatermarkGuide.Margin = new Thickness(5);

                // This layout uses a fixed place, row 1 across five columns, instead of
                // InsertWatermark.
                Grid.SetRow(_visualWatermarkGuide, 1);
                Grid.SetColumnSpan(_visualWatermarkGuide, 5);
                this.gridMainVisual.Children.Add(_visualWatermarkGuide);
            }
        }

        private void AddStyleWatermarkGuide()
        {
            if (null != _styleWatermarkGuide)
            {
                // The Close call also registers a fade handler that removes this guide from
                // whichever panel is its parent when the fade ends.
                CloseStyleWatermarkGuide();

                this.gridListBoxStyle.Children.Remove(_styleWatermarkGuide);
                _styleWatermarkGuide = null;
            }

            _styleWatermarkGuide = new WatermarkGuide();
            _styleWatermarkGuide.Resources = Application.Current.Resources;
            _styleWatermarkGuide.SetContentTransparent();

            if (App.mvEngine.IsBasicTheme)
            {
                _styleWatermarkGuide.SetIconGeometry((Geometry)Application.Current.Resources["WatermarkSelectStyleGeometry"]);
				_styleWatermarkGuide.Header = telviVel.Properties.Resources.MVWatermarkStepHeaderFormat("2");
				_styleWatermarkGuide.Description = telviVel.Properties.Resources.MVWatermarkSelectStyleDesc;
                // The negative right and bottom margins let the guide reach 2 units past the edges
                // of its cell.
                _styleWatermarkGuide.Margin = new Thickness(5, 3, -2, -2);
                PrepareWatermarkBrushes(_styleWatermarkGuide);
                // Basic theme places the guide in gridMainStyle starting at row 1. The numbered
                // layout uses gridMainStyleBody from row 0.
                this.InsertWatermark(_styleWatermarkGuide, gridMainStyle, 1, 0);
            }
            else
            {
                _styleWatermarkGuide.Number = "2";
                _styleWatermarkGuide.Description = telviVel.Properties.Resources.MVMainWaterMarkGuide2Description;
                _styleWatermarkGuide.BackgroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuide2BackgroundNormalBrush"];
                _styleWatermarkGuide.BackgroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuide2BackgroundMouseOverBrush"];
                _styleWatermarkGuide.ForegroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _styleWatermarkGuide.ForegroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _styleWatermarkGuide.BorderMouseOverThickness = new Thickness(0.0);

                this.InsertWatermark(_styleWatermarkGuide, gridMainStyleBody, 0, 0);
            }
        }

        private void AddMusicWatermarkGuide()
        {
            if (null != _musicWatermarkGuide)
            {
                CloseMusicWatermarkGuide();

                this.gridMainMusic.Children.Remove(_musicWatermarkGuide);
                _musicWatermarkGuide = null;
            }

            _musicWatermarkGuide = new WatermarkGuide();
            _musicWatermarkGuide.Resources = Application.Current.Resources;
            _musicWatermarkGuide.SetContentTransparent();

            if (App.mvEngine.IsBasicTheme)
            {
                _musicWatermarkGuide.SetIconGeometry((Geometry)Application.Current.Resources["WatermarkAddMusicGeometry"]);
				_musicWatermarkGuide.Header = telviVel.Properties.Resources.MVWatermarkStepHeaderFormat("3");
				_musicWatermarkGuide.Description = telviVel.Properties.Resources.MVWatermarkAddMusicDesc;
                _musicWatermarkGuide.Margin = new Thickness(3, 3, 3, 3);
                PrepareWatermarkBrushes(_musicWatermarkGuide);
                // As with the style guide, the parent grid depends on the theme: gridMainMusic
                // from row 1, or gridMainMusicBody from row 0.
                this.InsertWatermark(_musicWatermarkGuide, gridMainMusic, 1, 0);
            }
            else
            {
                _musicWatermarkGuide.Number = "3";
                _musicWatermarkGuide.Description = telviVel.Properties.Resources.MVMainWaterMarkGuide3Description;
                _musicWatermarkGuide.BackgroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuide3BackgroundNormalBrush"];
                _musicWatermarkGuide.BackgroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuide3BackgroundMouseOverBrush"];
                _musicWatermarkGuide.ForegroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _musicWatermarkGuide.ForegroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _musicWatermarkGuide.BorderMouseOverThickness = new Thickness(0.0);
                this.InsertWatermark(_musicWatermarkGuide, gridMainMusicBody, 0, 0);
            }
        }

        private void AddPreviewWatermarkGuide()
        {
            if (null != _talmedorPreviewWatermarkGuide)
            {
                ClosePreviewWatermarkGuide();

                this.gridMainPreview.Children.Remove(_talmedorPreviewWatermarkGuide);
                _talmedorPreviewWatermarkGuide = null;
            }

            _talmedorPreviewWatermarkGuide = new WatermarkGuide();
            _talmedorPreviewWatermarkGuide.Resources = Application.Current.Resources;
            _talmedorPreviewWatermarkGuide.SetContentTransparent();

            if (App.mvEngine.IsBasicTheme)
            {
                _talmedorPreviewWatermarkGuide.SetIconGeometry((Geometry)Application.Current.Resources["WatermarkPreviewTalmedorGeometry"]);
                // The preview guide has no step header in the basic theme, and its content is
                // centred horizontally.
                _talmedorPreviewWatermarkGuide.Header = "";
                _talmedorPreviewWatermarkGuide.Margin = new Thickness(5, 0, 5, 5);
                _talmedorPreviewWatermarkGuide.Description = telviVel.Properties.Resources.MVWatermarkPreviewTalmedorDesc;
                _talmedorPreviewWatermarkGuide.HorizontalCenterAlign();
                PrepareWatermarkBrushes(_talmedorPreviewWatermarkGuide);
                this.InsertWatermark(_talmedorPreviewWatermarkGuide, gridMainPreview, 1, 0);
            }
            else
            {
                // Step 4 exists only in the numbered layout. The basic theme shows no number for
                // the preview.
                _talmedorPreviewWatermarkGuide.Number = "4";
                _talmedorPreviewWatermarkGuide.Description = telviVel.Properties.Resources.MVMainWaterMarkGuide4Description;
                _talmedorPreviewWatermarkGuide.BackgroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuide4BackgroundNormalBrush"];
                _talmedorPreviewWatermarkGuide.BackgroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuide4BackgroundMouseOverBrush"];
                _talmedorPreviewWatermarkGuide.ForegroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _talmedorPreviewWatermarkGuide.ForegroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                _talmedorPreviewWatermarkGuide.BorderMouseOverThickness = new Thickness(0.0);
                _talmedorPreviewWatermarkGuide.Margin = new Thickness(5);
                this.InsertWatermark(_talmedorPreviewWatermarkGuide, gridMainPreview, 0, 0);
            }
        }

        /// <summary>
        /// Gives the basic-theme guides one common brush set. Unlike the numbered layout, the
        /// mouse-over foreground has its own brush. A null guide is ignored.
        /// </summary>
        private void PrepareWatermarkBrushes(WatermarkGuide watermark)
        {
            if (null != watermark)
            {
                watermark.BackgroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuideBackgroundNormalBrush"];
                watermark.BackgroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuideBackgroundMouseOverBrush"];
                watermark.ForegroundNormalBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundNormalBrush"];
                watermark.ForegroundMouseOverBrush = (Brush)Application.Current.Resources["WatermarkGuideForegroundMouseOverBrush"];
            }
        }

        /// <summary>
        /// Places the guide at the given cell and stretches it to the grid's last row and column.
        /// Example: 3 row definitions and idxInsertToRow 1 give RowSpan 2, covering rows 1 and 2.
        /// </summary>
        private void InsertWatermark(WatermarkGuide watermark, Grid gridParent,
            int idxInsertToRow, int idxInsertToCol)
        {
            if(null == watermark || null == gridParent)
            {
                return;
            }

			int nRowCount = gridParent.RowDefinitions.Count;
			int nColCount = gridParent.ColumnDefinitions.Count;

			Grid.SetRow(watermark, idxInsertToRow);
            Grid.SetColumn(watermark, idxInsertToCol);

            // With zero or one definition the span is left at its default of 1. With more, the
            // index must be below the count, because the span is count minus index.
            if ( 1 < nRowCount)
            {
                Grid.SetRowSpan(watermark, nRowCount - idxInsertToRow);
            }
            
            if( 1 < nColCount)
            {
                Grid.SetColumnSpan(watermark, nColCount - idxInsertToCol);
            }

            // The guide is added last, so it sits above the grid's earlier children at the same
            // z-level.
            gridParent.Children.Add(watermark);
        }

        private void ShowWaterMarkGuides()
        {
            int nState = 0;

            // One-shot timer: the first tick stops it, so the guides are built once, 500 ms after
            // this call, on the UI thread.
            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            if(App.mvEngine.IsBasicTheme)
            {
                // In the basic theme the make overlay is hidden while the guides show.
                // ClosePreviewWatermarkGuide restores it after the preview guide's fade.
                ShowMakeTalmedorOverlay(false);
            }

            timer.Tick += (sender, e) =>
               {
                   timer.Stop();
                   // Each guide closes (Close*WatermarkGuide) through the handlers of its area,
                   // which detach themselves again.
                   AddWatermarkGuides();
                   // Visual-area controls stay disabled until CloseVisualWatermarkGuide turns them
                   // back on.
                   DisableVisualGridCtrlsForWatermark(true);
                   // Handlers are hooked only after the guides exist, so a click before the tick
                   // closes nothing.
                   this.gridMainVisual.PreviewMouseDown += gridMainVisual_PreviewMouseDown;
                   this.gridMainVisual.PreviewDragEnter += gridMainVisual_PreviewDragEnter;
                   this.gridMainStyle.PreviewMouseDown += gridMainStyle_PreviewMouseDown;
                   this.gridMainMusic.PreviewMouseDown += gridMainMusic_PreviewMouseDown;
                   this.gridMainMusic.PreviewDragEnter += gridMainMusic_PreviewDragEnter;
                   this.gridMainPreview.PreviewMouseDown += gridMainPreview_PreviewMouseDown;
               };

            timer.Start();
        }

        /// <summary>
        /// A click anywhere in the visual area except on the add combo opens or closes the combo's
        /// drop-down and is swallowed. Clicks on the combo itself reach it unchanged. This handler
        /// does not close the guide; a drag entering the area does.
        /// </summary>
        private void gridMainVisual_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!cmbMainVisualAdd.IsMouseOver)
            {
                cmbMainVisualAdd.Focus();
                cmbMainVisualAdd.IsDropDownOpen = !cmbMainVisualAdd.IsDropDownOpen;
                e.Handled = true;
            }
        }

        private void gridMainVisual_PreviewDragEnter(object sender, DragEventArgs e)
        {
            CloseVisualWatermarkGuide();
        }

        /// <summary>
        /// The click is marked handled, so the first click only dismisses the guide and does not
        /// reach the style list underneath.
        /// </summary>
        private void gridMainStyle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            CloseStyleWatermarkGuide();
        }

        /// <summary>
        /// The guide is closed before AddMusics runs. The click is not marked handled, so it keeps
        /// routing to the music area.
        /// </summary>
        private void gridMainMusic_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseMusicWatermarkGuide();
            AddMusics();
        }

        private void gridMainMusic_PreviewDragEnter(object sender, DragEventArgs e)
        {
            CloseMusicWatermarkGuide();
        }

        private void gridMainPreview_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClosePreviewWatermarkGuide();
        }

        /// <summary>
        /// Fades the visual guide and re-enables the visual controls. Its handlers are unhooked
        /// right away, so further clicks and drags behave normally while it fades.
        /// </summary>
        private void CloseVisualWatermarkGuide()
        {
            if (null != _visualWatermarkGuide)
            {
                DisableVisualGridCtrlsForWatermark(false);
                _visualWatermarkGuide.FadeOut();
                this.gridMainVisual.PreviewMouseDown -= gridMainVisual_PreviewMouseDown;
                this.gridMainVisual.PreviewDragEnter -= gridMainVisual_PreviewDragEnter;

                // The handler works on the guide that fades, as the field may hold a rebuilt one
                // by the time the fade completes.
                WatermarkGuide fadingGuide = _visualWatermarkGuide;
                // The guide is removed from gridMainVisual only after the fade. The field is
                // cleared only if it still refers to this guide.
                fadingGuide.FadeOutCompleted += (e, i) =>
                {
                    this.gridMainVisual.Children.Remove(fadingGuide);
                    if (fadingGuide == _visualWatermarkGuide)
                        _visualWatermarkGuide = null;
                };
            }

            // _styleWatermarkGuide becomes null only after the style fade completes, or when no
            // style guide exists. In that case steps 1 and 2 are both done, so the preview guide
            // closes too.
            if (null == _styleWatermarkGuide)
            {
                ClosePreviewWatermarkGuide();
            }

            // netMenuPanel is restored in the basic theme even when there was no visual guide to
            // close.
            if (App.mvEngine.IsBasicTheme)
            {
                this.netMenuPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CloseStyleWatermarkGuide()
        {
            if (null != _styleWatermarkGuide)
            {
                _styleWatermarkGuide.FadeOut();
                this.gridMainStyle.PreviewMouseDown -= gridMainStyle_PreviewMouseDown;

                WatermarkGuide fadingGuide = _styleWatermarkGuide;
                fadingGuide.FadeOutCompleted += (e, i) =>
                {
                    // The guide's parent is whichever grid the current theme inserted it into, so
                    // it is removed through Parent rather than a fixed grid.
                    Panel parentPanel = fadingGuide.Parent as Panel;
                    if (null != parentPanel)
                    {
                        parentPanel.Children.Remove(fadingGuide);
                    }
                    if (fadingGuide == _styleWatermarkGuide)
                        _styleWatermarkGuide = null;

                    // After the style guide is gone, keyboard focus moves to the selected style.
                    // ContainerFromIndex gives null for an item whose container has not been
                    // generated, and then focus is left as it is.
                    if (0 <= listboxStyle.SelectedIndex && listboxStyle.SelectedIndex < listboxStyle.Items.Count)
                    {
                        ListBoxItem selectedItem = listboxStyle.ItemContainerGenerator.ContainerFromIndex(listboxStyle.SelectedIndex) as ListBoxItem;
                        if (null != selectedItem)
                        {
                            selectedItem.Focus();
                        }
                    }
                };
            }

            // Mirrors the check in CloseVisualWatermarkGuide: whichever of the two guides is
            // cleared second triggers closing the preview guide.
            if (null == _visualWatermarkGuide)
            {
                ClosePreviewWatermarkGuide();
            }
        }

        private void CloseMusicWatermarkGuide()
        {
            if (null != _musicWatermarkGuide)
            {
                _musicWatermarkGuide.FadeOut();
                // Both music handlers are detached together, so a later drag or click in the music
                // area neither closes anything again nor runs AddMusics from here.
                this.gridMainMusic.PreviewDragEnter -= gridMainMusic_PreviewDragEnter;
                this.gridMainMusic.PreviewMouseDown -= gridMainMusic_PreviewMouseDown;

                WatermarkGuide fadingGuide = _musicWatermarkGuide;
                fadingGuide.FadeOutCompleted += (e, i) =>
                {
                    // Removed through Parent for the same reason as the style guide: the grid
                    // depends on the theme.
                    Panel parentPanel = fadingGuide.Parent as Panel;
                    if (null != parentPanel)
                    {
                        parentPanel.Children.Remove(fadingGuide);
                    }
                    if (fadingGuide == _musicWatermarkGuide)
                        _musicWatermarkGuide = null;
                };
            }
        }

        private void ClosePreviewWatermarkGuide()
        {
            if (null != _talmedorPreviewWatermarkGuide)
            {
                _talmedorPreviewWatermarkGuide.FadeOut();
                this.gridMainPreview.PreviewMouseDown -= gridMainPreview_PreviewMouseDown;

                WatermarkGuide fadingGuide = _talmedorPreviewWatermarkGuide;
                fadingGuide.FadeOutCompleted += (e, i) =>
                {
                    this.gridMainPreview.Children.Remove(fadingGuide);
                    if (fadingGuide == _talmedorPreviewWatermarkGuide)
                        _talmedorPreviewWatermarkGuide = null;

                    // The make overlay hidden by ShowWaterMarkGuides returns only after the
                    // preview guide has faded out.
                    if (App.mvEngine.IsBasicTheme)
                    {
                        ShowMakeTalmedorOverlay(true);
                    }
                };
            }

            // Runs on every call, even when there is no preview guide, but does its work only
            // once. The flag prevents SetupMVWindow and InitializeMainPreview from running again,
            // and ctrlhostMVPreview starts collapsed.
            if (!_bMainPreviewSetup)
            {
                SetupMVWindow();
                App.mvEngine.InitializeMainPreview();
                this.ctrlhostMVPreview.Visibility = System.Windows.Visibility.Collapsed;
                _bMainPreviewSetup = true;
            }
        }

        /// <summary>
        /// Fills the shared tips panel with the feedback-option texts, with the application title
        /// inserted into the title, and then shows it through ShowTips.
        /// </summary>
        private void ShowBizIntelliTips()
        {
            tbkTipsTitle.Text = telviVel.Properties.Resources.MVMainFeedbackOptionTitleFormat(App.mvEngine.MvAppTitle());
            tbkTips.Text = telviVel.Properties.Resources.MVMainFeedbackOptionDescription;
            txtblkhyplnkTipsMore.Text = telviVel.Properties.Resources.MVMainFeedbackOptionLearnMore;
            ShowTips();
        }

        private void LogBusinessInfo(string sDeviceName)
        {
            // Logging happens only when m_nEnableBI is exactly 1. Any other value, including 0,
            // skips it.
            if (1 == App.mvEngine.m_nEnableBI)
            {
                // The picture count, the total length in seconds of the visual list, and the
                // device name are passed in one call, so the log describes the whole current list.
                double totalSeconds = _visualSourceList.TotalDuration.TotalSeconds;
                int totalPictures = _visualSourceList.TotalPicture;
                App.mvEngine.GenerateImportMediaLog(totalPictures, totalSeconds, sDeviceName);
            }
        }
    }
}
