/*
 * A list of VisualSource items that finds bad entries (files missing on disk or flagged with an
 * unsupported format), can remove one kind of bad entry at a time, and keeps running totals of
 * pictures and video duration. The totals are kept up to date in OnCollectionChanged. An Add only
 * counts pictures, so TotalDuration changes here only when a video is removed or when its setter
 * is called. Any removal, whether through AutoRemoveBadFiles or direct, goes through the same
 * hook, and CleanAllUp resets the totals by hand.
 */
namespace telviVel
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;

    #region Class VisualSourceList : ObservableCollection<VisualSource>

    public class VisualSourceList : ObservableCollection<VisualSource>
    {
        /// <summary>
        /// This is only stored and read back; nothing in this class derives it from the items.
        /// </summary>
        private bool _hasMissingItem = false;                                                                       // check for missing items if found, disable next page button.
        /// <summary>
        /// Stops at the first bad item, so an empty list gives false. File.Exists runs for each
        /// item it reaches, so a long, clean list means one disk check per item. A null or empty
        /// FilePath makes File.Exists false, so that item counts as invalid.
        /// </summary>
        public bool HasInvalidFiles
        {
            get
            {
                foreach(VisualSource vs in this) {
                    // Try to find at least 1 invalid file. Check both flags.
                    if (vs.IsMissing || (!File.Exists(vs.FilePath) /* just in case flag is not updated */))
                        return true;

                    // Or an unsupported file.
                    if (vs.IsUpsupportedAC3 ||
                        vs.IsUpsupportedHD ||
                        vs.IsUpsupportedMP2 ||
                        vs.IsUpsupportedQT ||
                        vs.IsUpsupportedH264 ||
                        vs.IsUnsupportedMP1 ||
                        vs.IsUpsupportedOthers)
                        return true;
                }

                return false;
            }
        }

        public bool HasMissingItem
        {
            get { return this._hasMissingItem; }
            set { this._hasMissingItem = value; }
        }

        private bool _hasWideVideo = false;
        public bool HasWideVideo
        {
            get { return this._hasWideVideo; }
            set { this._hasWideVideo = value; }
        }

        /// <summary>
        /// Each out flag is set at most once. One item can set at most one flag per pass, because
        /// of the else-if chain and the continue after the missing check. For example, a single
        /// item flagged both AC3 and HD gives bGotUnsupAC3 true but leaves bGotUnsupHD false.
        /// </summary>
        public void GetItemStatus(out bool bGotMissing, out bool bGotUnsupQT, out bool bGotUnsupMP2, out bool bGotUnsupHD, out bool bGotUnsupOther, out bool bGotUnsupAC3, out bool bGotUnsupH264, out bool bGotUnsupMP1)
        {
            bGotMissing = false;
            bGotUnsupAC3 = false;
            bGotUnsupHD = false;
            bGotUnsupMP2 = false;
            bGotUnsupQT = false;
            bGotUnsupOther = false;
            bGotUnsupH264 = false;
            bGotUnsupMP1 = false;

            int iSmartChecker = 0;

            // Optimized. Item may be large. But we just try our best to achieve maximum of 5 check only.
            foreach(VisualSource vs in this)
            {
                // After five distinct kinds have been found, scanning stops. Any kinds not yet
                // seen stay false even if later items have them.
                if (iSmartChecker >= 5)
                    return;

                // The missing check runs first and skips to the next item, so the unsupported
                // flags of a missing item are never looked at.
                if ((!bGotMissing) && 
                    (vs.IsMissing || (!File.Exists(vs.FilePath) /* just in case flag is not updated */))) 
                {
                    bGotMissing = true;
                    iSmartChecker++;
                    continue;
                }

                if ((!bGotUnsupAC3) && vs.IsUpsupportedAC3)
                {
                    bGotUnsupAC3 = true;
                    iSmartChecker++;
                }
                else if ((!bGotUnsupHD) && vs.IsUpsupportedHD)
                {
                    bGotUnsupHD = true;
                    iSmartChecker++;
                }
                else if ((!bGotUnsupMP2) && vs.IsUpsupportedMP2)
                {
                    bGotUnsupMP2 = true;
                    iSmartChecker++;
                }
                else if ((!bGotUnsupQT) && vs.IsUpsupportedQT)
                {
                    bGotUnsupQT = true;
                    iSmartChecker++;
                }
                else if ((!bGotUnsupH264) && vs.IsUpsupportedH264)
                {
                    bGotUnsupH264 = true;
                    iSmartChecker++;
                }
                else if ((!bGotUnsupMP1) && vs.IsUnsupportedMP1)
                {
                    bGotUnsupMP1 = true;
                    iSmartChecker++;
                }
                else if ((!bGotUnsupOther) && vs.IsUpsupportedOthers)
                {
                    bGotUnsupOther = true;
                    iSmartChecker++;
                }
            }

            return;
        }

        /// <summary>
        /// Matches go into a separate list and are removed afterwards, because removing from the
        /// collection while a foreach is running over it throws. Each Remove raises a Remove event,
        /// so the totals are adjusted per item. Any mode not listed in the switch removes nothing.
        /// </summary>
        public void AutoRemoveBadFiles(BADFILE_MODE badFileMod)
        {
            VisualSourceList bads = new VisualSourceList();

            switch(badFileMod)
            {
                case BADFILE_MODE.FILE_MISSING:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsMissing || (!File.Exists(vs.FilePath) /* just in case flag is not updated */))
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_AC3:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUpsupportedAC3)
                            bads.Add(vs);

                        // In family 1, removing AC3 also removes HD items, and the HD case does
                        // the reverse. An item with both flags is added to bads twice; its second
                        // Remove finds nothing and returns false.
                        if (App.mvEngine.IsForFamily(1) && vs.IsUpsupportedHD)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_HD:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUpsupportedHD)
                            bads.Add(vs);

                        // This mirrors the family 1 rule in the AC3 case, so both modes remove the
                        // same set there.
                        if (App.mvEngine.IsForFamily(1) && vs.IsUpsupportedAC3)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_MP2:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUpsupportedMP2)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_H264:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUpsupportedH264)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_OTHERS:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUpsupportedOthers)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_QT:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUpsupportedQT)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;

                case BADFILE_MODE.FILE_UNSUP_MP1:
                {
                    foreach (VisualSource vs in this)
                    {
                        if (vs.IsUnsupportedMP1)
                            bads.Add(vs);
                    }

                    foreach (VisualSource badsrc in bads)
                    {
                        this.Remove(badsrc);
                    }
                }
                break;


            } // switch
        }

        /// <summary>
        /// Nothing in this class adds to this value; it goes down only on video removal or changes
        /// through the setter.
        /// </summary>
        TimeSpan m_totalDuration = new TimeSpan();

        public TimeSpan TotalDuration
        {
            get { return m_totalDuration; }
            set 
            { 
                m_totalDuration = value;
                // This uses ObservableCollection's protected PropertyChanged raiser, so bindings
                // on the list itself get the new total.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("TotalDuration"));
            }
        }

        int m_totalPicture = 0;
        public int TotalPicture
        {
            get { return m_totalPicture; }
            set
            {
                m_totalPicture = value;

                // Notification fires on every change, including each ++ and -- from
                // OnCollectionChanged.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("TotalPicture"));
            }
        }

        /// <summary>
        /// This empties the items, zeroes both totals and clears the cached clip paths.
        /// </summary>
        public void CleanAllUp()
        {
            // Clear raises Reset, which OnCollectionChanged skips, so TotalPicture and
            // TotalDuration are reset here.
            this.Clear();
            TotalPicture = 0;
            TotalDuration = TimeSpan.Zero;

            if(this.CachedClipFullPath != null)
                this.CachedClipFullPath.Clear();
        }

        /// <summary>
        /// This is a public field, not a property. CleanAllUp clears it; nothing else here reads
        /// it.
        /// </summary>
        public StringCollection CachedClipFullPath = new StringCollection(); // serializable list

        /// <summary>
        /// The base call runs first, so collection listeners see the change before the totals are
        /// updated. Only Add and Remove are handled. Replace and Move leave the totals as they
        /// were, and Reset is covered by CleanAllUp.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
	        base.OnCollectionChanged(e);

	        switch (e.Action) {
		        case System.Collections.Specialized.NotifyCollectionChangedAction.Add: {
			        // NewItems can hold more than one item; each non-video item in it adds one to
			        // TotalPicture.
			        foreach (VisualSource vsItem in e.NewItems) {
				        //Picture only
				        if (vsItem.IsVideo == false) {
					        //Increase the total number of pitures
					        TotalPicture++;
				        }
			        }
		        }
		        break;

		        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: {
					// Called 6/7 more times.
					foreach (VisualSource vsItem in e.OldItems) 
					{
						// A video's duration is subtracted from the total, while a picture lowers
						// the count by one. For example, a total of 5:00 minus a 1:30 clip leaves
						// 3:30.
						if (vsItem.IsVideo) {
							TotalDuration -= vsItem.FileDuration;
						}
						else {
							//Decrease the total number of pitures
							TotalPicture--;
						}
					}
		        }
		        break;
	        }
        }
    }


    #endregion
}
