using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using mvCommon;

namespace telviVel
{
    /// <summary>
    /// Main-window panel that shows the media analysis: the thumbnail of the item being analysed,
    /// what kind of item it is, and the progress of the analysis (0 to 1).
    /// </summary>
    public class AnalysisProgress : ContentControl
    {
        private readonly Image _imgThumbnail;
        private readonly TextBlock _txtItem;
        private readonly ProgressBar _prgAnalysis;
        private int _nUniqueID = -1;

        public AnalysisProgress()
        {
            _imgThumbnail = new Image { Height = 40, Margin = new Thickness(0, 0, 6, 0) };
            _txtItem = new TextBlock();
            _prgAnalysis = new ProgressBar { Minimum = 0, Maximum = 1, Height = 12, MinWidth = 120 };
            StackPanel right = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            right.Children.Add(_txtItem);
            right.Children.Add(_prgAnalysis);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_imgThumbnail, Dock.Left);
            panel.Children.Add(_imgThumbnail);
            panel.Children.Add(right);
            Content = panel;
        }

        /// <summary>
        /// The thumbnail and item text change only when a new item (lUniqueID) is reported.
        /// </summary>
        public void SetProgress(double progress, ProgressItemType itemType, int lUniqueID, BitmapSource thumbnail)
        {
            if (lUniqueID != _nUniqueID || _imgThumbnail.Source == null)
            {
                _nUniqueID = lUniqueID;
                _imgThumbnail.Source = thumbnail;
                _txtItem.Text = itemType == ProgressItemType.Music ? "Analysing music" : "Analysing pictures and videos";
            }
            _prgAnalysis.Value = progress;
        }

        public void Clear()
        {
            _nUniqueID = -1;
            _imgThumbnail.Source = null;
            _txtItem.Text = "";
            _prgAnalysis.Value = 0;
        }
    }
}
