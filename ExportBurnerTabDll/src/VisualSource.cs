/*
 * Holds a thumbnail file path and a bitmap decoded from it, raising change notifications for both.
 * Setting ThumbPath builds a BitmapImage and assigns ThumbImg, whose notification fires before the
 * ThumbPath one.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace ExportBurnerTabDll
{
    public class VisualSource : INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private const int m_thumbDecodePixelWidth = 360;
        private string m_thumbPath;
        private BitmapImage m_thumbImg;

        public string ThumbPath
        {
            get { return m_thumbPath; }
            set { m_thumbPath = value; OnPropertyChanged("ThumbPath"); }
        }
        public BitmapImage ThumbImg
        {
            get { return m_thumbImg; }
            set { m_thumbImg = value; OnPropertyChanged("ThumbImg"); }
        }

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (name == "ThumbPath")
            {
                BitmapImage BmpImage = new BitmapImage();
                BmpImage.BeginInit();
                // The Uri constructor throws if ThumbPath is null or not a valid URI; the field
                // then keeps the new path but no event is raised.
                BmpImage.UriSource = new Uri(ThumbPath);
                // Only the width is set, so height scales to keep the aspect ratio.
                BmpImage.DecodePixelWidth = m_thumbDecodePixelWidth;
                BmpImage.CacheOption = BitmapCacheOption.OnLoad;
                BmpImage.CreateOptions = BitmapCreateOptions.DelayCreation;
                BmpImage.EndInit();
                ThumbImg = BmpImage;
            }
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
