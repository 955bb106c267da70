/*
 * Holds the style entries with their display text, icon and sample paths, artist data and group
 * membership, plus four flags for data binding. StylesList is an observable collection of these
 * entries; RefreshStylesByGroup walks it and has each entry set its shown flag from the group
 * name. Only IsUsed, CanPreview, IsLocked and RunPreview raise PropertyChanged. The other
 * properties wrap public fields directly, so changing them, including the shown flag set by a
 * group refresh, sends no notification.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace telviVel
{
    public class Styles : INotifyPropertyChanged	
    {
        public string m_sInternalName;
        public string m_sLocalName;
        public string m_sLocalDescription;
        public string m_sIconPath;
        public string m_sSamplePath;
        public bool m_bIsSuper = false;
        public bool m_bIsArtist = false;
        public string m_sArtistMusic;
        public bool m_bShow;
        /// <summary>
        /// Group membership is kept as one string and tested by substring, so a group name of "Kid"
        /// also matches an entry whose string holds "Kids".
        /// </summary>
        public string m_sGroupNames;

        private bool _isUsed;
        /// <summary>
        /// Previewing starts enabled; the other flags start false.
        /// </summary>
        private bool _canPreview = true;
        private bool _isLocked;

        private bool _runPreview;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // test and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string InternalName
        {
            get { return m_sInternalName;}
            set { m_sInternalName = value;}
        }

        public string LocalName
        {
            get { return m_sLocalName;}
            set { m_sLocalName = value;}
        }

        public string LocalDescription
        {
            get { return m_sLocalDescription;}
            set { m_sLocalDescription = value;}
        }

        public string IconPath
        {
            get { return m_sIconPath; }
            set { m_sIconPath = value; }
        }

        public string SamplePath
        {
            get { return m_sSamplePath; }
            set { m_sSamplePath = value; }
        }

        public bool IsSuper
        {
            get { return m_bIsSuper; }
            set { m_bIsSuper = value; }
        }
        public bool IsArtist
        {
            get { return m_bIsArtist; }
            set { m_bIsArtist = value; }
        }
        public string ArtistMusic
        {
            get { return m_sArtistMusic; }
            set { m_sArtistMusic = value; }
        }

        public bool IsShown
        {
            get { return m_bShow; }
            set { m_bShow = value; }
        }

        public string GroupNameString
        {
            get { return m_sGroupNames; }
            set { m_sGroupNames = value; }
        }

        /// <summary>
        /// Sets m_bShow from a case-sensitive substring test of m_sGroupNames, not from an exact
        /// name match, and raises no change notification. A null m_sGroupNames throws
        /// NullReferenceException.
        /// </summary>
        public void AmIInIt(string sGroupName)
        {
            if (m_sGroupNames.Contains(sGroupName))
            {
                m_bShow = true;
            }
            else
            {
                m_bShow = false;
            }
        }

        public bool IsUsed
        {
            get { return _isUsed; }
            set 
            { 
                _isUsed = value; 
                OnPropertyChanged("IsUsed");
            }
        }

        public bool CanPreview
        {
            get { return _canPreview; }
            set 
            { 
                _canPreview = value; 
                OnPropertyChanged("CanPreview");
            }
        }

        public bool IsLocked
        {
            get { return _isLocked;}
            set 
            { 
                _isLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }

        public bool RunPreview
        {
            get { return _runPreview;}
            set
            {
                _runPreview = value;
                OnPropertyChanged("RunPreview");
            }
        }
    }

    public class StylesList : ObservableCollection<Styles>
    {
        public StylesList()
        {
        }
        /// <summary>
        /// Applies AmIInIt to every entry in index order. An empty list returns at once and leaves
        /// every flag unchanged.
        /// </summary>
        public void RefreshStylesByGroup(string sGroupName)
        {
            if (Count <= 0)
            {
                return;
            }

            for (int i = 0; i < this.Count; i++)
            {
                this[i].AmIInIt(sGroupName);
            }
        }
    }
}
