/*
 * Holds the data for one export format entry (a format name, its description, a size string, an
 * enabled flag and an optional settings UserControl) as properties for WPF data binding. Only
 * TalmedorSize raises PropertyChanged, so a bound view refreshes only for size changes; later
 * edits to the other properties are not pushed to the view.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ExportHDFormatsTabDll
{
    public class ExportHDTab : INotifyPropertyChanged
    {
        private string _format;            // Format
        private string _formatDescrp;      // Format Desecrition
        private string _talmedorSize;         // talmedor size 
        private bool _bEnable;             // Enable or diable
        private System.Windows.Controls.UserControl _formatSettings;  // format setting UserControl

        // Implement interface INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
            }
        }

        public string FormatDescrp
        {
            get { return _formatDescrp; }
            set { _formatDescrp = value; }
        }

        public string TalmedorSize
        {
            get { return _talmedorSize; }
            set
            {
                _talmedorSize = value;
                OnPropertyChanged("TalmedorSize"); // notify the BindingSource the value is changed
            }
        }

        public bool Enable
        {
            get { return _bEnable; }
            set { _bEnable = value; }
        }

        public UserControl FormatSettings
        {
            get { return _formatSettings; }
            set { _formatSettings = value; }
        }

        // Constructor without UserControl
        public ExportHDTab(string format, string descrp, string size, bool bEnable)
        {
             Format = format;
             FormatDescrp = descrp;
             // No handler can be attached while the constructor runs, so the PropertyChanged call
             // made by this setter finds a null handler and does nothing.
             TalmedorSize = size;
             Enable = bEnable;
             
        }

        // Constructor with UserControl
        public ExportHDTab(string format, string descrp, string size, bool bEnable, UserControl usrCtrl)
        {
            Format = format;
            FormatDescrp = descrp;
            TalmedorSize = size;
            Enable = bEnable;
            // The other constructor never sets this, so FormatSettings stays null there.
            FormatSettings = usrCtrl;
            
        }


        // This function implements an "Update" event, where it gets notified 
        // everytime a property is changed
        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local before the null check means a subscriber detaching
            // between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
