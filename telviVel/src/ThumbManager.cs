/*
 * Loads thumbnails and then media information for every entry of the shared VisualSourceList. It
 * works in two passes, one item per 10 ms DispatcherTimer tick, so the work runs on the UI thread
 * in small steps. A run counts twice the list's size: the first half is the thumbnail pass, the
 * second half is the info pass, and then the state returns to idle and the engine's background
 * analysis, paused when the run started, is resumed. Init must run first because it creates the
 * timer and fetches the list. The per-item loaders write their results into each VisualSource
 * through App.mvEngine calls and skip items whose loaded, missing or unsupported flags are already
 * set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using System.IO;

using Toolbox;
using mvAppSDKLib;

namespace telviVel
{
    public class ThumbManager
    {
        private DispatcherTimer m_timer;
        public event TMEventHandler evTimerUpdate;
        /// <summary>
        /// Moves IDLE to THUMB_RUNNING to INFO_RUNNING to IDLE; pausing parks it in THUMB_PAUSING.
        /// </summary>
        private ThumbManagerState m_curState = ThumbManagerState.IDLE;

        private BitmapImage _unSupportedThumb;
        
        /// <summary>
        /// During a run m_uTotalCount is twice the list count. Indices below half select the
        /// thumbnail pass; indices from half upward select the info pass, offset by half. With 5
        /// items the total is 10, and index 7 loads the info of item 2.
        /// </summary>
        private int m_uTotalCount = 0, m_uCurIndex = 0;
        internal VisualSourceList _visualSourceList;

        #region Properties
        public ThumbManagerState CurState
        {
            get { return m_curState; }
        }
        /// <summary>
        /// Fraction of the run done, from 0 up to 1. When no run is counted (after a stop, a pause
        /// or completion) the total is zero, and it returns 2.0, which lies outside a run's range.
        /// </summary>
        public double Progress
        {
            get
            {
                if (m_uTotalCount > 0)
                {
                    return (((double)(m_uCurIndex)) / m_uTotalCount);
                }
                else
                {
                    return 2.0;
                }
                
            }
        }
        #endregion

        #region Initializing
        //call this function just use once at the beginning of the telvivel app
        public void Init(BitmapImage unsupthumb)
        {
            _unSupportedThumb = unsupthumb;
            // Uses the list instance held in application resources, so items added or removed
            // elsewhere are seen by the passes on their next tick.
            _visualSourceList = (VisualSourceList)Application.Current.Resources["VisualSourceList"];

            // Create a DispatcherTimer.
            m_timer = new DispatcherTimer();
            // Attack method for the timer.
            m_timer.Tick += new EventHandler(m_timer_Tick);
            // Set time interval of the timer.
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
        }
        /// <summary>
        /// Each tick does at most one item of the current pass and then raises evTimerUpdate, so
        /// subscribers are told on every step and on the tick that finishes the run.
        /// </summary>
        private void m_timer_Tick(object sender, EventArgs e)
		{
            switch (m_curState)
            {
                case ThumbManagerState.THUMB_RUNNING:
                    // The list-count test ends the pass early if the list has shrunk since the
                    // start. Items added after the start lie beyond the counted total and are not
                    // reached in this run.
                    if (m_uCurIndex < m_uTotalCount / 2 && m_uCurIndex < _visualSourceList.Count)
                    {
                        VisualSource source = _visualSourceList[m_uCurIndex];
                        LoadVisualThumbnail(source);
                        m_uCurIndex++;
                    }
                    else
                    {
                        Utils.MVLOG("Completed media thumb loading");
                        // The index is set to exactly half, so the info pass begins at item 0 even
                        // if the thumbnail pass ended early.
                        m_uCurIndex = m_uTotalCount / 2;

                        m_timer.Stop();
                        m_curState = ThumbManagerState.INFO_RUNNING;

                        // Stopping and restarting the timer restarts its interval before the first
                        // info step.
                        m_timer.Start();
                    }
                    break;
                case ThumbManagerState.INFO_RUNNING:
                    // The info-pass index minus half gives the list position. The run ends when
                    // the total is reached or that position passes the current list size.
                    if (m_uCurIndex < m_uTotalCount && m_uCurIndex >= m_uTotalCount / 2 && (m_uCurIndex - m_uTotalCount / 2) < _visualSourceList.Count)
                    {
                        VisualSource source = _visualSourceList[m_uCurIndex - m_uTotalCount / 2];
                        LoadVisualSource(source);
                        m_uCurIndex++;
                    }
                    else
                    {
                        Utils.MVLOG("Completed all media info loading");
                        // Both counters are cleared, so Progress reads 2.0 from now on.
                        m_uCurIndex = 0;
                        m_uTotalCount = 0;
                        m_timer.Stop();
                        m_curState = ThumbManagerState.IDLE;
                        // Pairs with the PauseBGAnalysis call made by StartThumbGenerating or
                        // ResumeThumbGenerating.
                        App.mvEngine.ResumeBGAnalysis();
                    }
                    break;
                default:
                    break;
            }

            if (null != evTimerUpdate)
                evTimerUpdate();
		}
        /// <summary>
        /// Loads one item at once, outside the timer. A running pass is paused first. Afterwards
        /// ResumeThumbGenerating restarts the passes from index zero and reaches the already loaded
        /// items again, which the loaders skip by their flags. When the manager is idle, neither
        /// call changes state.
        /// </summary>
        public void LoadVisual(VisualSource vSource)
        {
            PauseThumbGenerating();
            
            LoadVisualThumbnail(vSource);
            LoadVisualSource(vSource);

            ResumeThumbGenerating();
        }
        internal void LoadVisualSource(VisualSource vSource)
        {
            // An item whose info is loaded, or which is missing or unsupported, is left as is.
            if (null == vSource ||vSource.IsInfoLoaded || vSource.IsMissing || vSource.IsUnsupported)
            {
                return;
            }

            if (vSource.IsVideo)
            {
                LoadVideo(vSource);
            }
            else
            {
                LoadPicture(vSource);
            }
        }
        /// <summary>
        /// Registers the picture with the engine and fills size, enhancement flags, dates, target
        /// rectangles, minimum duration and orientation. A standalone file gets a fresh engine ID.
        /// A project item is loaded by its project index and keeps its existing ID unless that ID
        /// is 0. Any early false return leaves IsInfoLoaded false, so a later run tries again.
        /// </summary>
        internal bool LoadPicture(VisualSource vSource)
        {
            bool bIsFromProj = vSource.IsFromProj;

            if (!bIsFromProj)
            {
                int ID;
                if (!App.mvEngine.LoadImageSrc(vSource.FilePath, out ID))
                {
                    return false;
                }

                vSource.ID = ID;
            }
            else
            {
                int ID = vSource.ID;
                if (!App.mvEngine.LoadSrcInProj(vSource.IdxInProj, 1, vSource.FilePath, ref ID))
                {
                    return false;
                }
                if (0 == vSource.ID)
                {
                    vSource.ID = ID;
                }
            }

            int uOrientation = 0;
            int width = 0, height = 0;
            string strEnhancePath = "";
            string strTakenDate;

            int RedEyeFlag = 0, AutoEnhanceFlag = 0, NoiseRemoveFlag = 0;
            
            // A standalone file gets the flags of its last enhancement. A project item gets the
            // flags and also its orientation from the project.
            if (!bIsFromProj)
                App.mvEngine.GetLastEnhanceFlags(vSource.ID, out RedEyeFlag, out AutoEnhanceFlag, out NoiseRemoveFlag);
            else
                App.mvEngine.GetSrcImageInfoInProj(vSource.IdxInProj, out RedEyeFlag, out AutoEnhanceFlag, out NoiseRemoveFlag, out uOrientation);

            vSource.AutoEnhance = AutoEnhanceFlag;
            vSource.RedEye = RedEyeFlag;
            vSource.NoiseRemove = NoiseRemoveFlag;

            uint lDevWidth, lDevHeight;

            // On failure the item gets the "UnsupportedThumbnailBrush" resource as its thumbnail
            // and is marked loaded and unsupported. The method then returns false without setting
            // IsInfoLoaded.
            if (!App.mvEngine.GetImageInfo(vSource.ID, RedEyeFlag, AutoEnhanceFlag, NoiseRemoveFlag, out strEnhancePath,
                                           out width, out height, out strTakenDate, 
                                640, 480, 
                                out lDevWidth, out lDevHeight))
            {
                vSource.ThumbImg = (BitmapImage)Application.Current.Resources["UnsupportedThumbnailBrush"];
                vSource.IsThumbLoaded = true;
                vSource.IsUpsupportedOthers = true;

                return false;
            }

            vSource.Width = width;
            vSource.Height = height;
            // EnhancedFile is cleared first. If the engine returned an enhanced file that exists,
            // it is applied; otherwise ThumbPath is reset to ThumbPathBack.
            vSource.EnhancedFile = "";

            if (strEnhancePath != null && File.Exists(strEnhancePath))
            {
                vSource.ApplyEnhanceFile(strEnhancePath);
            }
            else
            {
                if (vSource.ThumbPath != vSource.ThumbPathBack)
                {
                    vSource.ThumbPath = vSource.ThumbPathBack;
                }
            }

            // The file's last-write time is the default creation date. FileInfo.Length throws
            // FileNotFoundException if the file is gone.
            FileInfo fileinfo = new FileInfo(vSource.FilePath);
            vSource.FileSize = fileinfo.Length;
            vSource.CreationDate = fileinfo.LastWriteTime;

            // The taken date is used only when it has exactly two space-separated parts, each with
            // three colon-separated numbers (year, month, day, then hour, minute, second). Any
            // other shape keeps the last-write time. Non-numeric or out-of-range parts throw; the
            // error is logged and the last-write time is kept.
            try
            {
                if (strTakenDate != null && strTakenDate != "")
                {
                    string[] strDateTime = strTakenDate.Split(new char[] { ' ' });
                    if (2 == strDateTime.Length)
                    {
                        string[] strDate = strDateTime[0].Split(new char[] { ':' });
                        string[] strTime = strDateTime[1].Split(new char[] { ':' });
                        if (3 == strDate.Length && 3 == strTime.Length)
                        {
                            vSource.CreationDate = new DateTime(Int32.Parse(strDate[0]), Int32.Parse(strDate[1]), Int32.Parse(strDate[2]),
                                                  Int32.Parse(strTime[0]), Int32.Parse(strTime[1]), Int32.Parse(strTime[2]));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.MVLOG(e.Message);
            }

            Rect vAutoRect, vUsrCropRect, vUsrFixedRect, vUsrStartRect, vUsrEndRect;
            TARGET_TYPE msType;
            // A standalone file reads target rectangles only when the media has been analysed. A
            // project item always reads them and is marked analysed only when the engine reports
            // it.
            if (!bIsFromProj)
            {
                //check whether media has been analyzed
                if (App.mvEngine.IsMediaAnalyzed(vSource.ID))
                {
                    App.mvEngine.LoadDscrpTargetRects(vSource.ID, 1, 1);
                    App.mvEngine.GetImageTargetRects(vSource.ID, out vAutoRect, out vUsrCropRect, out vUsrFixedRect, out vUsrStartRect, out vUsrEndRect, out msType);

                    vSource.AutoRect = vAutoRect;
                    vSource.UsrCropRect = vUsrCropRect;
                    vSource.UsrFixedRect = vUsrFixedRect;
                    vSource.UsrStartRect = vUsrStartRect;
                    vSource.UsrEndRect = vUsrEndRect;
                    vSource.MSpotType = msType;
                    vSource.IsAnalysed = true;
                }
            }
            else
            {
                if (App.mvEngine.IsMediaAnalyzed(vSource.ID))
                {
                    App.mvEngine.LoadDscrpTargetRects(vSource.ID, 1, 0);
                    vSource.IsAnalysed = true;
                }

                App.mvEngine.GetImageTargetRects(vSource.ID, out vAutoRect, out vUsrCropRect, out vUsrFixedRect, out vUsrStartRect, out vUsrEndRect, out msType);
                vSource.AutoRect = vAutoRect;
                vSource.UsrCropRect = vUsrCropRect;
                vSource.UsrFixedRect = vUsrFixedRect;
                vSource.UsrStartRect = vUsrStartRect;
                vSource.UsrEndRect = vUsrEndRect;
                vSource.MSpotType = msType;
            }

            
            double minDuration;
            App.mvEngine.GetImageMinSegDur(vSource.ID, out minDuration);
            // The engine's double is cast directly to the MIN_DURATION_PER_PIC enum.
            vSource.MinDurationPerPic = (MIN_DURATION_PER_PIC)minDuration;

            // A standalone file takes its orientation from the engine's cache. A project item
            // keeps the orientation read from the project above.
            if (!bIsFromProj)
            {
		        //load cached image exif orientation info, if then apply the orientation
                App.mvEngine.LoadImageOrientation(vSource.ID, out uOrientation);

                //leverage the caption in the dscp
                App.mvEngine.LoadImageCaption(vSource.ID);
            }

            
		    // A nonzero orientation is stored as RotateOrder, and a rotate adorner is added to the
		    // main window and then removed for this item.
		    if (0 != uOrientation)
		    {
			    vSource.RotateOrder = uOrientation;

                ((MVMain)(Application.Current.MainWindow)).AddRotateAdorner(vSource);
                ((MVMain)(Application.Current.MainWindow)).RemoveRotateAdorner(vSource);
		    }

            // The thumbnail is written to file once, and the flag is cleared so later loads skip
            // the write.
            if (vSource.NeedToCacheThumb)
            {
                vSource.CacheThumbToFile();
                vSource.NeedToCacheThumb = false;
            }
            
            vSource.IsInfoLoaded = true;
            return true;
        }
        /// <summary>
        /// Registers the video with the engine and fills its size, duration, thumbnail and file
        /// data. A video with no thumbnail that needs a quick load is quick-loaded first, and the
        /// method stops there if that marks it unsupported.
        /// </summary>
        internal bool LoadVideo(VisualSource vSource)
        {
            if (!vSource.IsThumbLoaded && vSource.NeedQuickLoad)
            {
                QuickloadVideoThumb(vSource);

                if (vSource.IsUnsupported)
                {
                    return false;
                }
            }

            if (!vSource.IsFromProj)
            {
                int ID;
                if (!App.mvEngine.LoadVideoSrc(vSource.FilePath, out ID))
                {
                    return false;
                }

                vSource.ID = ID;
                // HXCaptionFromDscr is loaded only for standalone videos.
                App.mvEngine.LoadHXCaptionFromDscr(vSource.ID); 
            }
            else
            {
                int ID = vSource.ID;
                if (!App.mvEngine.LoadSrcInProj(vSource.IdxInProj, 1, vSource.FilePath, ref ID))
                {
                    return false;
                }
                if (0 == vSource.ID)
                {
                    vSource.ID = ID;
                }

                // A project video without a stored thumbnail path gets full info from the engine,
                // including its trim start and end times.
                if ("" == vSource.ThumbPathBack)
                {
                    string strThumbPath;
                    double startTime, endTime, videoLen, frameRate;
                    bool is16x9;
                    int width, height;
                    if (!App.mvEngine.GetVideoInfo(vSource.ID, out strThumbPath, 
                                                   out startTime, out endTime, out videoLen, out frameRate, out is16x9,
                                                   out width, out height))
                    {
                        return false;
                    }

                    if (is16x9)
                    {
                        vSource.Is16x9 = 1;
                        _visualSourceList.HasWideVideo = true;
                    }
                    else
                    {
                        vSource.Is16x9 = 0;
                    }

                    vSource.Width = width;
                    vSource.Height = height;

                    //time line
                    if (vSource.FileDuration == TimeSpan.FromSeconds(0))
                    {
                        vSource.FileDuration = TimeSpan.FromSeconds(videoLen);
                        _visualSourceList.TotalDuration += vSource.FileDuration;


                        vSource.StartTime = startTime;
                        vSource.EndTime = endTime;
                    }

                    vSource.ThumbPathBack = strThumbPath;
                    vSource.ThumbPath = vSource.ThumbPathBack;
                    vSource.IsThumbLoaded = true;
                }
                else
                {
                    // A project video that already has a thumbnail path and needs no quick load
                    // copies its data from the first list entry with the same file path. When that
                    // copy succeeds, the file size and date below are skipped.
                    if (!vSource.NeedQuickLoad)
                    {
                        if (LoadSplittedVidInfo(vSource))
                        {
                            vSource.IsInfoLoaded = true;

                            return true;
                        }
                    }
                }
            }
            
            // Reached for standalone videos, for project videos loaded through GetVideoInfo, and
            // when the copy above was not done.
            FileInfo fileinfo = new FileInfo(vSource.FilePath);
            vSource.FileSize = fileinfo.Length;
            vSource.CreationDate = fileinfo.LastWriteTime;
            vSource.IsInfoLoaded = true;

            return true;
        }
        /// <summary>
        /// Does the thumbnail pass for one item. An item whose info is already loaded is skipped as
        /// well, since info loading also sets the thumbnail. Pictures load their own thumbnail;
        /// videos use a cached thumbnail path, or quick-load when none is found.
        /// </summary>
        internal void LoadVisualThumbnail(VisualSource vSource)
        {
            if (null == vSource ||vSource.IsThumbLoaded || vSource.IsInfoLoaded || vSource.IsMissing || vSource.IsUnsupported)
            {
                return;
            }

            if (vSource.IsVideo)
            {
                if (!LoadCachedVideoThumb(vSource))
                {
                    QuickloadVideoThumb(vSource);
                }
            }
            else
            {
                vSource.ThumbLoad();
            }
        }
        /// <summary>
        /// A stored ThumbPathBack is reused and counts as success. Without one, only an item
        /// needing a quick load asks the engine's cache at the item's start time; the result is
        /// stored even when empty, and success means a non-empty path.
        /// </summary>
        internal bool LoadCachedVideoThumb(VisualSource vSource)
        {
            if (vSource.ThumbPathBack == "" || vSource.ThumbPathBack == null)
            {
                if (vSource.NeedQuickLoad == false)
                {
                    return false;
                }

                string thumbPath = "";
                App.mvEngine.GetCachedVideoThumbnail(vSource.FilePath, vSource.StartTime, out thumbPath);

                vSource.ThumbPathBack = thumbPath;
                vSource.ThumbPath = vSource.ThumbPathBack;

                return (thumbPath != "");
            }
            else
            {
                vSource.ThumbPath = vSource.ThumbPathBack;

                return true;
            }

        }

        /// <summary>
        /// Quick-loads a video to get its thumbnail, size and duration. An item that needs no quick
        /// load first tries to copy from an entry with the same file path. An engine failure maps
        /// the last error to one unsupported flag, with any code not matched below marked as other;
        /// the shared unsupported thumbnail is then set and the item is marked loaded.
        /// </summary>
        internal bool QuickloadVideoThumb(VisualSource vSource)
        {
            //read media info marked in mvp
            if (vSource.NeedQuickLoad == false && LoadSplittedVidInfo(vSource))
            {
                return true;
            }

            //thumb
            bool bFlag = false;

            App.mvEngine.QuickloadVideo(vSource.FilePath, App.mvEngine.UnsupportedFmt, out bFlag);

            MV_COORD_ERR merr;
            if (!bFlag)
            {
                merr = App.mvEngine.GetLastError();
                if (merr == MV_COORD_ERR.ERR_TBX_MEDIA_UNSUPP_AC3)
                {
                    vSource.IsUpsupportedAC3 = true;
                }
                else if (merr == MV_COORD_ERR.ERR_TBX_MEDIA_UNSUPP_HD)
                {
                    vSource.IsUpsupportedHD = true;
                }
                else if (merr == MV_COORD_ERR.ERR_TBX_MEDIA_UNSUPP_MP2)
                {
                    vSource.IsUpsupportedMP2 = true;
                }
                else if (merr == MV_COORD_ERR.ERR_TBX_MEDIA_UNSUPP_QT)
                {
                    vSource.IsUpsupportedQT = true;
                }
                else if (merr == MV_COORD_ERR.ERR_TBX_MEDIA_UNSUPP_H264)
                {
                    vSource.IsUpsupportedH264 = true;
                }
                else if (merr == MV_COORD_ERR.ERR_TBX_MEDIA_UNSUPP_MP1)
                {
                    vSource.IsUnsupportedMP1 = true;
                }
                else
                {
                    vSource.IsUpsupportedOthers = true;
                }

                vSource.ThumbImg = _unSupportedThumb;
                vSource.IsThumbLoaded = true;
                return false;
            }

            // When the engine reports QuickTime-family input as unsupported, files ending in .mp4,
            // .mov, .3gp or .3gpp (any case) are marked unsupported even after a successful quick
            // load.
            if ((App.mvEngine.UnsupportedFmt & (uint)UNSUPPORTED_FMT.VIDEO_QT) > 0)
            {
                string fn = vSource.FilePath;
                string afn = fn.ToLower();
                int ipos = afn.LastIndexOf(".");
                afn = afn.Substring(ipos);
                if (afn == ".mp4" || afn == ".mov" || afn == ".3gp" || afn == ".3gpp")
                {
                    vSource.IsUpsupportedQT = true;
                    vSource.ThumbImg = _unSupportedThumb;
                    vSource.IsThumbLoaded = true;
                    return false;
                }
            }

            string strThumbPath;
            double videoLen;
            bool bIs16x9;
            int width, height;
            if (!App.mvEngine.GetQuickloadVideoInfo(vSource.FilePath, out strThumbPath, out videoLen, 
                                                    out bIs16x9, out width, out height))
            {
                // If the info call fails, false is returned with no flags set, so a later
                // thumbnail pass tries again.
                return false;
            }

            if (bIs16x9)
            {
                vSource.Is16x9 = 1;
                _visualSourceList.HasWideVideo = true;
            }
            else
            {
                vSource.Is16x9 = 0;
            }

            vSource.Width = width;
            vSource.Height = height;

            // A newly seen video spans its whole length: start 0 and end equal to the length. The
            // duration is counted into TotalDuration only once.
            if (vSource.FileDuration == TimeSpan.FromSeconds(0))
            {
                vSource.FileDuration = TimeSpan.FromSeconds(videoLen);
                vSource.StartTime = 0;
                vSource.EndTime = videoLen;
                _visualSourceList.TotalDuration += vSource.FileDuration;
            }

            if (vSource.ThumbPathBack != strThumbPath)
            {
                vSource.ThumbPathBack = strThumbPath;
            }
            vSource.ThumbPath = vSource.ThumbPathBack;
            vSource.IsThumbLoaded = true;
            
            return true;
        }
        /// <summary>
        /// Copies timeline and thumbnail values from the first list entry whose FilePath equals
        /// this item's path, by exact, case-sensitive comparison. IsThumbLoaded follows whether a
        /// non-empty thumbnail path was copied. Returns false when no entry matches.
        /// </summary>
        internal bool LoadSplittedVidInfo(VisualSource vSource)
        {
            foreach (VisualSource vs in _visualSourceList)
            {
                if (vs.FilePath == vSource.FilePath)
                {
                    //time line, thumb
                    vSource.CopyVidValueFromLeader(vs);

                    if (vSource.ThumbPathBack != "")
                    {
                        vSource.IsThumbLoaded = true;
                    }
                    else
                    {
                        vSource.IsThumbLoaded = false;
                    }

                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Thumb Generate Controller
        /// <summary>
        /// Pauses background analysis, stops any run in progress, and starts a fresh two-pass run
        /// over the list's current size. A list with no items still starts the timer; the first
        /// tick then finds nothing to do and finishes the run.
        /// </summary>
        public void StartThumbGenerating()
        {
            App.mvEngine.PauseBGAnalysis();

            if (m_curState != ThumbManagerState.IDLE)
            {
                StopThumbGenerating();
            }

            m_uCurIndex = 0;
            m_uTotalCount = _visualSourceList.Count * 2;
            m_curState = ThumbManagerState.THUMB_RUNNING;
            
            m_timer.Start();
        }
        /// <summary>
        /// Acts only after a pause. It restarts both passes from index zero rather than from where
        /// the pause happened.
        /// </summary>
        public void ResumeThumbGenerating()
        {
            if (m_curState == ThumbManagerState.THUMB_PAUSING)
            {
                App.mvEngine.PauseBGAnalysis();

                m_uCurIndex = 0;
                m_uTotalCount = _visualSourceList.Count * 2;
                m_curState = ThumbManagerState.THUMB_RUNNING;

                m_timer.Start();
            }
        }
        /// <summary>
        /// Does nothing when idle or already paused. The counters are cleared, so Progress reads
        /// 2.0 while paused. Background analysis stays paused until a later run completes.
        /// </summary>
        public void PauseThumbGenerating()
        {
            if (m_curState == ThumbManagerState.IDLE ||
                m_curState == ThumbManagerState.THUMB_PAUSING)
            {
                return;
            }

            m_uTotalCount = 0;
            m_uCurIndex = 0;
            m_timer.Stop();
            m_curState = ThumbManagerState.THUMB_PAUSING;
        }
        /// <summary>
        /// Returns to idle from any state without calling ResumeBGAnalysis.
        /// </summary>
        public void StopThumbGenerating()
        {
            m_uTotalCount = 0;
            m_uCurIndex = 0;
            m_timer.Stop();
            m_curState = ThumbManagerState.IDLE;
        }
        #endregion
    }
}
