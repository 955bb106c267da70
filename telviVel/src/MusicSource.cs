namespace telviVel
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// One music file the user chose: file facts, tags, album art and the trimmed start/end times
    /// (seconds). The properties the music list shows raise PropertyChanged.
    /// </summary>
    public class MusicSource : INotifyPropertyChanged
    {
        /// <summary>Kind of source, numbered as the engine's media collections (music 0, visual 1).</summary>
        public enum sourceType
        {
            SOURCE_AUDIO = 0,
            SOURCE_VISUAL = 1,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        // file (engine registered id)
        public int ID { get; set; }
        public uint IdxInProj { get; set; }
        public bool IsFromProj { get; set; }
        public string FilePath { get; set; }
        public string AlbumTitle { get; set; }
        public int BitRate { get; set; }
        public bool DRMProtected { get; set; }
        public bool IsArtistStyle { get; set; }
        public TimeSpan FileDuration { get; set; }
        public TimeSpan OriginalDuration { get; set; }

        string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; OnPropertyChanged("FileName"); }
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        string _artist;
        public string Artist
        {
            get { return _artist; }
            set { _artist = value; OnPropertyChanged("Artist"); }
        }

        BitmapImage _albumArt;
        public BitmapImage AlbumArt
        {
            get { return _albumArt; }
            set { _albumArt = value; OnPropertyChanged("AlbumArt"); }
        }

        bool _hasAlbumArt;
        public bool HasAlbumArt
        {
            get { return _hasAlbumArt; }
            set { _hasAlbumArt = value; OnPropertyChanged("HasAlbumArt"); }
        }

        bool _isMissing;
        public bool IsMissing
        {
            get { return _isMissing; }
            set { _isMissing = value; OnPropertyChanged("IsMissing"); }
        }

        double _startTime;
        public double StartTime
        {
            get { return _startTime; }
            set { _startTime = value; OnPropertyChanged("StartTime"); }
        }

        double _endTime;
        public double EndTime
        {
            get { return _endTime; }
            set { _endTime = value; OnPropertyChanged("EndTime"); }
        }
    }

    /// <summary>
    /// Observable list of the chosen music with the running total of its durations as trimmed
    /// (FileDuration): added tracks add theirs, removed ones take theirs off; a trim and Clear
    /// leave it to the caller.
    /// </summary>
    public class MusicSourceList : ObservableCollection<MusicSource>
    {
        TimeSpan _totalDuration;
        public TimeSpan TotalDuration
        {
            get { return _totalDuration; }
            set { _totalDuration = value; OnPropertyChanged(new PropertyChangedEventArgs("TotalDuration")); }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (e.NewItems != null)
                foreach (MusicSource ms in e.NewItems)
                    TotalDuration += ms.FileDuration;
            if (e.OldItems != null)
                foreach (MusicSource ms in e.OldItems)
                    TotalDuration -= ms.FileDuration;
        }

        /// <summary>
        /// True if any item is flagged missing or its file is no longer on disk.
        /// </summary>
        public bool HasInvalidFiles
        {
            get
            {
                foreach (MusicSource ms in this)
                {
                    if (ms.IsMissing || !File.Exists(ms.FilePath))
                        return true;
                }
                return false;
            }
        }
    }
}
