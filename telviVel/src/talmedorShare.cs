namespace telviVel
{
    using System.ComponentModel;
    using System.IO;
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// One made movie in the share dialog's list (from the engine's batch list). Title and
    /// IsSelected are bound in MVShare.xaml and raise PropertyChanged.
    /// </summary>
    public class talmedorShare : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public string ProjectPath { get; set; }
        public string OutputPath { get; set; }
        /// <summary>Output folder + title + saving extension, set before saving.</summary>
        public string FullPath { get; set; }
        public string Thumbnail { get; set; }
        public string DateCreated { get; set; }
        public string StyleUsed { get; set; }
        public Duration TalmedorDuration { get; set; }
        /// <summary>1 for 16:9, 0 for 4:3.</summary>
        public uint AspectRatio { get; set; }
        public bool IsBurnt { get; set; }
        public bool IsMultiTalmedor { get; set; }

        /// <summary>The movie has been saved: its output file exists.</summary>
        public bool CurSavingDone
        {
            get { return File.Exists(FullPath); }
        }
    }

    public class talmedorShareList : ObservableCollection<talmedorShare>
    {
        /// <summary>True if a movie of this project is already in the list.</summary>
        public bool CheckDupe(string sPrjPath)
        {
            foreach (talmedorShare t in this)
            {
                if (t.ProjectPath == sPrjPath)
                    return true;
            }
            return false;
        }
    }
}
