/*
 * Keeps the current UI theme for data binding, starting as ANCHORVALE. Setting ThemeType raises a
 * change for ThemeType only. IsNetbook and IsBasic are computed from it on each read and raise no
 * notifications of their own, so bindings to them are not told when the theme changes.
 */
using System.Windows;
using System.ComponentModel;


namespace telviVel
{
    public class UITheme : INotifyPropertyChanged	
    {
        public UITHEME_TYPE m_theme = UITHEME_TYPE.ANCHORVALE;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public UITHEME_TYPE ThemeType
        {
            get { return m_theme; }
            set
            {
                m_theme = value;
                OnPropertyChanged("ThemeType");
            }
        }
        public bool IsNetbook
        {
            get 
            {
                return (UITHEME_TYPE.NETBOOK == m_theme) ? true : false;
            }
        }
        public bool IsBasic
        {
            get 
            {
                return (UITHEME_TYPE.ANDERSON_BASIC == m_theme) ? true : false;
            }
        }
    }
}
