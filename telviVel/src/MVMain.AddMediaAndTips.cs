/*
 * Fills the main window's visual and music lists, either from items the engine already holds in a
 * project or from files the user picks, and shows, animates and hides the floating tips panel.
 * Picked files pass through AppendMediaInQueue, which sorts them by extension, checks media limits
 * and queues them in m_sFileArray. A blocking progress bar is then shown, the timer state becomes
 * ADD_MEDIA and m_timer starts. The per-item adders share m_lCounter, m_lFileCount and
 * m_blkProgBar: each one advances the counter and sets the bar to m_lCounter / m_lFileCount.
 * AddMediaProgressEnded and AddProjMediaProgressEnded stop the timer, close the bar and reset
 * these counters. The Netbook and Basic themes show tips through a popup and a small button, while
 * other themes grow and shrink the tips border in place.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Toolbox;
using mvAppSDKLib;
using System.IO;
using System.Windows.Forms;
using SWF = System.Windows.Forms;
using WinInterop = System.Windows.Interop;
using Microsoft.Win32;
using telviVel.Properties;

namespace telviVel
{
    /// <summary>
    /// Implements the main workspace where the user collects visuals, edits clips and audio etc.
    /// </summary>
    public partial class MVMain : PowerAwareWindow
    {
        /// <summary>
        /// Add all visuals from project.
        /// </summary>
        private void AddProjVisual()
        {
            // m_lCounter is used as the project index here and is incremented at the end, so each
            // call reads the next visual item the engine holds.
            int nIsVideo = 0;
            string path;
            int id;
            double dblStart;
            double dblEnd;
            string sStill = "";
            int nIsLoadedVideo = 0;
            int nSplitParentId = -1;
            App.mvEngine.GetVisSrcInProj(m_lCounter, out nIsVideo, out path, out id, out dblStart, out dblEnd,
                out nIsLoadedVideo, out sStill, out nSplitParentId);

            // The engine reports the video flag as 1, and the loaded-video flag the same way.
            bool bIsVideo = (nIsVideo == 1);
            VisualSource vSource = new VisualSource();
            vSource.ID = id;
            vSource.FilePath = path;
            vSource.IsFromProj = true;
            // FileName is the text after the last backslash, so "C:\a\b.jpg" gives "b.jpg"; with
            // no backslash LastIndexOf returns -1 and the whole path is kept.
            vSource.FileName = path.Substring(path.LastIndexOf("\\") + 1);
            vSource.IsVideo = bIsVideo;
            if (bIsVideo)
            {
                // CachedClipFullPath collects paths of loaded videos; a later item with a path
                // already in it gets NeedQuickLoad cleared, so each path is marked for quick
                // loading at most once.
                if (nIsLoadedVideo == 1)
                {
                    if (_visualSourceList.CachedClipFullPath != null && 
                        _visualSourceList.CachedClipFullPath.Count > 0)
                    {
                        foreach (string fullPath in _visualSourceList.CachedClipFullPath)
                        {
                            if (fullPath == path)
                            {
                                vSource.NeedQuickLoad = false;
                                break;
                            }
                        }
                    }

                    if (vSource.NeedQuickLoad)
                    {
                        // The collection is created lazily, on the first path that needs it.
                        if (_visualSourceList.CachedClipFullPath == null)
                        {
                            _visualSourceList.CachedClipFullPath = new StringCollection();
                        }
                        _visualSourceList.CachedClipFullPath.Add(path);
                    } 
                }
                // Only videos carry a trimmed range; for example start 2.5 and end 10 give a
                // FileDuration of 7.5 seconds, which is added to the list's TotalDuration.
                vSource.StartTime = dblStart;
                vSource.EndTime = dblEnd;
                vSource.FileDuration = TimeSpan.FromSeconds(dblEnd - dblStart);
                _visualSourceList.TotalDuration += vSource.FileDuration;
                // GetActualTotalVideo counts items that share a split parent as one video.
                vSource.SplitParentID = nSplitParentId; 
            }

            // ThumbPathBack stays empty unless a video has an existing still image or a picture
            // file exists, in which case the picture itself is used.
            vSource.ThumbPathBack = "";
            if (File.Exists(path))
            {
                vSource.ThumbImg = _defaultPicThumb;
            }
            else
            {
                // A missing file also marks the whole list through HasMissingItem, and its
                // thumbnail becomes _missingThumb.
                vSource.IsMissing = true;
                _visualSourceList.HasMissingItem = true;
                vSource.ThumbImg = _missingThumb;
            }
            if (bIsVideo)
            {
                if (File.Exists(sStill))
                {
                    vSource.ThumbPathBack = sStill;
                }
            }
            else if (!vSource.IsMissing)
            {
                vSource.ThumbPathBack = path;
            }
            
            vSource.ThumbPath = "";
            // The project index is stored before the counter advances, so it matches the index
            // passed to GetVisSrcInProj.
            vSource.IdxInProj = m_lCounter;
            ++m_lCounter;
            // The bar is only touched while no file dialog is open; with 3 of 12 items done the
            // bar gets 0.25.
            if (!m_bFileDialogOpened)
            {
                double fProgress = (double)m_lCounter / m_lFileCount;
                m_blkProgBar.SetProgressBarValue(fProgress);
            }
            _visualSourceList.Add(vSource);

            // With background loading on, thumbnails are not requested per item; the
            // progress-ended methods start thumbnail generation for the whole batch instead.
            if (!_bBGMediaLoad)
            {
                App.mvThumbManager.LoadVisual(vSource);
            }
        }

        /// <summary>
        /// Thumbnail generation and playback are paused before the dialog, and each exit path
        /// resumes generation, except a queued batch, which stops it until the add finishes.
        /// </summary>
        private void AddFileOpenVisual()
        {
            App.mvThumbManager.PauseThumbGenerating();
            PauseMV();
            string sLastFolder = null;
            App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.PROJECT, out sLastFolder);

            // Any earlier dialog reference is dropped and a new dialog is built on each call.
            if (null != m_openFileDlg)
            {
                m_openFileDlg = null;
            }
            m_openFileDlg = new SWF.OpenFileDialog();
            m_openFileDlg.InitialDirectory = sLastFolder;
            m_openFileDlg.Multiselect = true;
            m_openFileDlg.Title = Properties.Resources.MVMainAddPicVidTitle;

            // The Basic theme uses a filter resource whose name excludes MPEG; SortMediaByExt
            // makes the matching split between Basic and the other themes.
            if (App.mvEngine.IsBasicTheme)
            {
                m_openFileDlg.Filter = Properties.Resources.MVMainOpenDlgFilterPicturesVideosNoMpeg;
            }
            else
            {
                m_openFileDlg.Filter = Properties.Resources.MVMainOpenDlgFilterPicturesVideos;
            }
            // While this flag is set, the per-item adders leave the progress bar alone.
            m_bFileDialogOpened = true;
            DialogResult drRet = m_openFileDlg.ShowDialog();
            // Focus returns to the main window once the modal dialog closes.
            Focus();
            if (SWF.DialogResult.OK == drRet)
            {
                CloseVisualWatermarkGuide();
                string[] sFileArray = m_openFileDlg.FileNames;
                // FileName is the first selected file, and its folder becomes the stored last
                // folder.
                string folderPath = m_openFileDlg.FileName;
                // For a disc path the method returns after m_bFileDialogOpened is reset and
                // thumbnail generation is resumed.
                if (IsPathFromCDRom(folderPath))
                {
                    m_bFileDialogOpened = false;
                    App.mvThumbManager.ResumeThumbGenerating();
                    return;
                }
                // The folder keeps its trailing backslash, so "D:\Pics\a.jpg" gives "D:\Pics\".
                folderPath = folderPath.Substring(0, folderPath.LastIndexOf("\\") + 1);

                if (folderPath != sLastFolder)
                {
                    App.mvEngine.SetLastStoreFolder(STORAGE_TYPE.PROJECT, folderPath);
                }
                m_bFileDialogOpened = false;
                // When the batch is accepted, the method returns with thumbnail generation
                // stopped; AddMediaProgressEnded restarts it when background loading is on.
                if (AppendMediaInQueue(sFileArray))
                {
                    SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);
                    m_timerState = TIMERSTATE.ADD_MEDIA;
                    App.mvThumbManager.StopThumbGenerating();
                    m_timer.Start();
                    return;
                }
            }
            // This path is reached on cancel or on a rejected batch. If an add is still running,
            // its bar is rebuilt; SetupBlockingProgressBar closes the old window first.
            m_bFileDialogOpened = false;
            if (m_timerState == TIMERSTATE.ADD_MEDIA)
            {
                SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);
            }
            App.mvThumbManager.ResumeThumbGenerating();
        }

        /// <summary>
        /// Append a video or image file to the media list.
        /// </summary>
        /// <param name="file">The file to be added.</param>
        /// <param name="bIsVideo">Indicates whether the file being added is a video or an image file.</param>
        private void AddVisualFile(string file, bool bIsVideo)
        {
            CloseVisualWatermarkGuide();
            // The counter is advanced before the item is built, so the progress fraction already
            // includes this file.
            ++m_lCounter;
            if (!m_bFileDialogOpened)
            {
                double fProgress = (double)m_lCounter / m_lFileCount;
                m_blkProgBar.SetProgressBarValue(fProgress);
            }

            // The item starts with the default thumbnail; the thumbnail manager replaces it later,
            // either here or when the batch ends.
            VisualSource newSource = CreateVisualSourceItem(file, bIsVideo);
            AddVisualPlaceholderToList(newSource);

            if (!_bBGMediaLoad)
            {
                App.mvThumbManager.LoadVisual(newSource);
            }
        }

        /// <summary>
        /// Builds a bare item from the path. ID, times and duration are not set here.
        /// </summary>
        private VisualSource CreateVisualSourceItem(string file, bool bVideo)
        {
            VisualSource vSource = new VisualSource();
            vSource.FilePath = file;
            vSource.FileName = file.Substring(file.LastIndexOf("\\") + 1);
            if (!bVideo) // picture
            {
                vSource.ThumbPathBack = file; // This would save image opening operation in thumbmanager
            }
            vSource.ThumbImg = _defaultPicThumb; // Set a default thumb image first
            vSource.ThumbPath = "";
            vSource.IsVideo = bVideo;
            return vSource;
        }

        private void AddVisualPlaceholderToList(VisualSource vSource)
        {
            // The new item goes after the current selection, or at the end when nothing is
            // selected.
            if (-1 == listboxMainVisual.SelectedIndex) // No item is selected
            {
                _visualSourceList.Add(vSource);
            }
            else
            {
                // When several items are selected, the highest selected index becomes the single
                // SelectedIndex, so the new item is placed after the last selected one.
                if (listboxMainVisual.SelectedItems.Count > 1)
                {
                    // Multiple Selection. Get the item with max index and set to be current selected item.

                    Int32 nMaxIndexInSelected = 0;
                    foreach (Object obj in listboxMainVisual.SelectedItems)
                    {
                        Int32 index = listboxMainVisual.Items.IndexOf(obj);
                        if (index > nMaxIndexInSelected)
                        {
                            nMaxIndexInSelected = index;
                        }
                    }
                    listboxMainVisual.SelectedIndex = nMaxIndexInSelected;
                }
                // With 5 items and selection at 2, the item is inserted at 3; with selection at 4,
                // the last item, it is appended.
                if (listboxMainVisual.SelectedIndex < (listboxMainVisual.Items.Count - 1)) // insert at the current item's next index
                {
                    _visualSourceList.Insert(listboxMainVisual.SelectedIndex + 1, vSource);
                }
                else
                {
                    _visualSourceList.Add(vSource);
                }
                // Selecting the new item makes the next added file land right after it, so a batch
                // keeps its order.
                listboxMainVisual.SelectedItem = vSource;
            }
        }

        /// <summary>
        /// Add all music from project.
        /// </summary>
        private void AddProjMusic()
        {
            // Project music follows the project visuals in the same counter, so with 5 visuals and
            // a counter of 7 the music index is 2.
            uint nMusicIdx = m_lCounter - m_lProjVisCount;
            if (nMusicIdx < 0)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MVMainMsgMusicIdxInProjIsWrong);
                return;
            }

            int id;
            string path;
            double dblStart;
            double dblEnd;
            int bIsLoadLrc = 0;
            // The engine fills the path, id and trimmed range of that music item.
            App.mvEngine.GetMusSrcInProj(nMusicIdx, out path, out id, out dblStart, out dblEnd, out bIsLoadLrc);

            MusicSource mSource = new MusicSource();
            mSource.ID = id;
            mSource.IsFromProj = true;
            mSource.IdxInProj = nMusicIdx;
            mSource.StartTime = dblStart;
            mSource.EndTime = dblEnd;

            // A missing file only gets its art and names set, and the name keeps its extension. A
            // present file is loaded through LoadMusic, which uses LoadSrcInProj because
            // IsFromProj is set.
            if (!File.Exists(path))
            {
                mSource.IsMissing = true;
                mSource.AlbumArt = _missingThumb;
                mSource.FilePath = path;
                mSource.FileName = path.Substring(path.LastIndexOf("\\") + 1);
            }
            else
            {
                LoadMusic(path, false, mSource);
            }

            // The counter and the list both advance whatever LoadMusic returned.
            ++m_lCounter;
            if (!m_bFileDialogOpened)
            {
                double fProgress = (double)m_lCounter / m_lFileCount;
                m_blkProgBar.SetProgressBarValue(fProgress);
            }
            _musicList.Add(mSource);
            return;
        }
        /// <summary>
        /// Follows the same dialog and queue flow as AddFileOpenVisual, but with the music folder
        /// and filter, and without pausing thumbnail generation.
        /// </summary>
        private void AddMusics()
        {
            string sLastFolder = null;
            App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.MUSIC, out sLastFolder);

            PauseMV();

            if (null != m_openFileDlg)
            {
                m_openFileDlg = null;
            }
            m_openFileDlg = new SWF.OpenFileDialog();
            m_openFileDlg.InitialDirectory = sLastFolder;
            m_openFileDlg.Multiselect = true;
            m_openFileDlg.Title = Properties.Resources.MVMainAddMusicTitle;

            m_openFileDlg.Filter = Properties.Resources.MVMainOpenDlgFilterMusics;

            m_bFileDialogOpened = true;

            DialogResult drRet = m_openFileDlg.ShowDialog();
            Focus();
            if (SWF.DialogResult.OK == drRet)
            {
                string[] sFileArray = m_openFileDlg.FileNames;
                string folderPath = m_openFileDlg.FileName;
                if (IsPathFromCDRom(folderPath))
                {
                    return;
                }
                folderPath = folderPath.Substring(0, folderPath.LastIndexOf("\\") + 1);
                if (folderPath != sLastFolder)
                {
                    App.mvEngine.SetLastStoreFolder(STORAGE_TYPE.MUSIC, folderPath);
                    sLastFolder = null;
                }

                m_bFileDialogOpened = false;

                // An accepted batch switches the timer to ADD_MEDIA and shows the blocking bar.
                if (AppendMediaInQueue(sFileArray))
                {
                    SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);
                    m_timerState = TIMERSTATE.ADD_MEDIA;
                    m_timer.Start();
                }
            }
            else
            {
                // On cancel the flag is cleared, and a running add gets its bar rebuilt.
                m_bFileDialogOpened = false;
                if (m_timerState == TIMERSTATE.ADD_MEDIA)
                {
                    SetupBlockingProgressBar(Properties.Resources.MVMainMsgAddingMedia);
                }
            }
        }

        /// <summary>
        /// Single file music addition method. Adds a music file to the music collection list
        /// </summary>
        /// <param name="file">Music file to be added</param>
        private void AddMusic(string file)
        {            
            // Only a successfully loaded file joins the list, but the counter always advances, so
            // the bar still reaches its end when some files fail.
            CloseMusicWatermarkGuide();

            MusicSource mSource = new MusicSource();
            if (LoadMusic(file, false, mSource))
            {
                _musicList.Add(mSource);
            }

            ++m_lCounter;
            if (!m_bFileDialogOpened)
            {
                double fProgress = (double)m_lCounter / m_lFileCount;
                m_blkProgBar.SetProgressBarValue(fProgress);
            }
        }

        /// <summary>
        /// Adds an artist style music.
        /// </summary>
        /// <param name="file">Filename of the artist style music</param>
        private void AddArtistStyleMusic(string file)
        {
            // Style music goes to the top of the list and is scrolled into view; it does not touch
            // the counter or the progress bar.
            MusicSource mSource = new MusicSource();
            if (LoadMusic(file, true, mSource))
            {
                _musicList.Insert(0, mSource);
                listboxMainMusic.ScrollIntoView(mSource);
            }
        }

        /// <summary>
        /// Sets up the music source information
        /// </summary>
        private void ApplyInfoToMusicSource(ref Int32 nId, 
                                            ref double dblDur,
                                            ref double dblStart, 
                                            ref double dblStop, 
                                            ref Int32 nBitRate,
                                            ref string sAlbumTitle, 
                                            ref string sSongTitle, 
                                            ref Int32 nProtected, 
                                            ref string sArtist, 
                                            ref uint unMem, 
                                            ref uint unSize,
                                            string file,
                                            bool bStyMusic,
                                            MusicSource mSource)
        {
            // The ref parameters are only read here; they carry the values LoadMusic received from
            // the engine.
            mSource.ID = nId;
            mSource.FilePath = file;
            mSource.FileName = file.Substring(file.LastIndexOf("\\") + 1);

            mSource.IsArtistStyle = bStyMusic;
            // OriginalDuration is the full file length, while FileDuration is the trimmed range;
            // for example start 10 and stop 70 give 60 seconds.
            mSource.OriginalDuration = TimeSpan.FromSeconds(dblDur);
            mSource.StartTime = dblStart;
            mSource.EndTime = dblStop;
            mSource.FileDuration = TimeSpan.FromSeconds(dblStop - dblStart);

            mSource.AlbumTitle = sAlbumTitle;
            mSource.BitRate = nBitRate;
            mSource.Title = sSongTitle;
            mSource.Artist = sArtist;

            if (!bStyMusic)
            {
                // For ordinary music, an existing file is shown without its extension, or as
                // "Artist - Title" when both tags exist, or as Title alone. For example
                // "C:\m\song.mp3" with artist A and title T shows "A - T", and with no title shows
                // "song".
                mSource.IsMissing = !File.Exists(file);

                if (!mSource.IsMissing)
                {
                    mSource.FileName = mSource.FileName.Remove(mSource.FileName.LastIndexOf("."));
                    if (mSource.Title != string.Empty)
                    {
                        if (mSource.Artist != string.Empty)
                        {
                            mSource.FileName = mSource.Artist + " - " + mSource.Title;
                        }
                        else
                        {
                            mSource.FileName = mSource.Title;
                        }
                    }
                }
            }
            // The engine reports protection as 1.
            mSource.DRMProtected = (nProtected == 1);
            mSource.AlbumArt = null;
            // Embedded art is read from the engine buffer only when its size is nonzero.
            if (unSize != 0)
            {
                mSource.AlbumArt = BmpFromBuffer(unMem, unSize);
            }

            if (bStyMusic)
            {
                // For style music, the current style's icon replaces any embedded art.
                System.Windows.Media.Imaging.BitmapImage styImg = new System.Windows.Media.Imaging.BitmapImage(new Uri(_curStyle.IconPath));
                if (styImg != null)
                {
                    mSource.AlbumArt = styImg;
                }
            }

            // HasAlbumArt is computed before the default art is filled in, so it reflects only
            // real or style art.
            mSource.HasAlbumArt = (mSource.AlbumArt != null);

            if (!mSource.HasAlbumArt)
            {
                mSource.AlbumArt = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.Resources["MusicDefaultAlbumArtBrush"];
            }
        }

        // This function also loads the artist style.
        private bool LoadMusic(string file, bool bStyMusic, MusicSource mSource)
        {
            Int32 nId = 0;
            double dblDur = 0.0;
            double dblStart = 0.0;
            double dblStop = 0.0;
            Int32 nBitRate = 0;
            string sAlbumTitle = "";
            string sSongTitle = "";
            string sArtist = "";
            Int32 nProtected = 0;
            UInt32 unMem = 0, unSize = 0;
            bool bRet = false;

            // Project items are reloaded from their stored project index and then queried by the
            // id that comes back. New files are loaded and described in a single LoadMusSource
            // call.
            if (mSource.IsFromProj)
            {
                nId = mSource.ID;
                bRet = App.mvEngine.LoadSrcInProj(mSource.IdxInProj, 0, file, ref nId);

                if (bRet)
                {
                    App.mvEngine.GetMusicInfo(nId, out dblStart, out dblStop, out dblDur, 
                            out nBitRate, out sAlbumTitle, out sSongTitle, out nProtected, 
                            out sArtist, out unMem, out unSize);
                }
            }
            else
            {
                bRet = App.mvEngine.LoadMusSource(file, out nId, out dblStart, out dblStop, 
                    out dblDur, out nBitRate, out sAlbumTitle, out sSongTitle, 
                    out nProtected, out sArtist, out unMem, out unSize);
            }

            // When the engine's UnsupportedFmt has the 4 bit set, .m4a and .aac files, matched
            // case-insensitively, are refused with an install-required message, and false is
            // returned even if the load itself succeeded.
            if ((App.mvEngine.UnsupportedFmt & 4u) != 0)
            {
                string sParam = file.ToLower();
                int useIndex = sParam.LastIndexOf(".");
                sParam = sParam.Substring(useIndex);
                if (sParam == ".m4a" || sParam == ".aac")
                {
                    string sInfo = telviVel.Properties.Resources.MVMainMsgQTInstallRequiredFormat("", App.mvEngine.MvAppTitle());
                    System.Windows.Forms.MessageBox.Show(this, sInfo, telviVel.Properties.Resources.MVGeneralFileUnsupportedTitle);
                    return false;
                }
            }

            if (!bRet)
            {
                // On failure the engine's last error picks the message: a DRM error has its own
                // text, .m4a gets the install-required text, and everything else gets the generic
                // not-supported text.
                MV_COORD_ERR nErr = App.mvEngine.GetLastError();
                if (nErr == MV_COORD_ERR.ME_DRM_NOT_SUPPORTED)
                {
                    System.Windows.Forms.MessageBox.Show(this, Properties.Resources.MVUnsupportedDRM, 
                        telviVel.Properties.Resources.MVGeneralFileUnsupportedTitle);
                }
                else
                {
                    string strTempMessage = string.Format(Properties.Resources.MVMainMsgFileNotSupported, file);
                    if ((file != null) && (file != ""))
                    {
                        string sParam = file.ToLower();
                        Int32 useIndex = sParam.LastIndexOf(".");
                        sParam = sParam.Substring(useIndex);
                        if (sParam == ".m4a")
                        {
                            strTempMessage = telviVel.Properties.Resources.MVMainMsgQTInstallRequiredFormat("", App.mvEngine.MvAppTitle());
                        }
                    }

                    System.Windows.Forms.MessageBox.Show(this, strTempMessage, 
                        telviVel.Properties.Resources.MVGeneralFileUnsupportedTitle);
                }
            }
            else
            {
                // The MusicSource is filled only after a successful load; on failure it is left as
                // the caller passed it.
                ApplyInfoToMusicSource(ref nId, ref dblDur, ref dblStart, ref dblStop, 
                    ref nBitRate, ref sAlbumTitle, ref sSongTitle, ref nProtected, 
                    ref sArtist, ref unMem, ref unSize, 
                    file, bStyMusic, mSource);
            }
            return bRet;
        }

        private bool AppendMediaInQueue(string[] sArray)
        {
            // An empty selection is not queued.
            if (sArray.GetLength(0) <= 0)
            {
                return false;
            }

            // The unsupported-file record is reset for each batch.
            _bHasUnsupportedMedia = false;
            _unsupportMedias.Clear();

            UInt32 unNewlyAddedImages = 0;
            UInt32 unNewlyAddedVideos = 0;
            UInt32 unNewlyAddedMusic = 0;
            UInt32 unNewlyAddedHDVideo = 0;
            SortMediaByExt(sArray, ref unNewlyAddedImages, ref unNewlyAddedVideos, ref unNewlyAddedMusic, ref unNewlyAddedHDVideo);

            // Only types with new files are checked. If a limit is exceeded, nothing from the
            // batch is queued.
            bool bRet = ExceedMediaLimit((unNewlyAddedImages != 0),
                                         (unNewlyAddedVideos != 0),
                                         (unNewlyAddedMusic != 0),
                                         unNewlyAddedImages,
                                         unNewlyAddedVideos,
                                         unNewlyAddedMusic);
            if (bRet)
            {
                return false;
            }

            Int32 cTempArray = sArray.GetLength(0);

            // With no pending files, the batch becomes the queue and the counter restarts.
            if ((null == m_sFileArray) || (m_sFileArray.GetLength(0) <= 0))
            {
                m_sFileArray = sArray;
                m_lFileCount = (uint)cTempArray;
                m_lCounter = 0;
            }
            else
            {
                // A batch picked while another is still running is appended to the queue; 3
                // pending plus 2 new give length 5 and a count of 5, and the counter carries on.
                // After AddMediaProgressEnded the array keeps its length but m_lFileCount is 0, so
                // the array is resized to exactly the new batch and filled from index 0.
                Array.Resize<string>(ref m_sFileArray, (Int32)(m_lFileCount + cTempArray));
                sArray.CopyTo(m_sFileArray, (int)m_lFileCount);
                m_lFileCount += (uint)cTempArray;
            }
            return true;
        }
  
        private bool SortMediaByExt(string[] sArray, 
                            ref UInt32 nNewlyAddedImages, 
                            ref UInt32 nNewlyAddedVideos,
                            ref UInt32 nNewlyAddedMusic,
                            ref UInt32 nNewlyAddedHDVideos)
        {
            // The counts are zeroed here, so the caller's starting values do not matter.
            nNewlyAddedImages = 0;
            nNewlyAddedVideos = 0;
            nNewlyAddedMusic = 0;
            nNewlyAddedHDVideos = 0;
            string sExtension;
            bool bMatched;
            string allVideoFileExtensions;
            foreach (string file in sArray)
            {
                // Files without an extension are skipped, and they are not recorded as
                // unsupported.
                sExtension = GetFileExtension(file);
                if (sExtension == "")
                {
                    continue;
                }

                bMatched = false;
                allVideoFileExtensions = _stdVideoFileExtensions;

                // Basic adds the HD extensions to the video set, and other themes add the listed
                // MPEG and transport-stream patterns.
                if (App.mvEngine.IsBasicTheme)
                {
                    allVideoFileExtensions += _hdVideoFileExtensions;
                }
                else
                {
                    allVideoFileExtensions += "*.mpg;*.mpeg;*.mpe;*.mpv;*.m1v;*.mv1;*.mp1;*.mpv1;*.mp1v;*.m2t;*.m2ts;*.mts;*.ts";
                }
                
                // Contains looks for the lowercased extension, dot included, anywhere in the
                // pattern string; for example ".mpg" is found in "*.mpg;*.mpeg".
                if (allVideoFileExtensions.Contains(sExtension))
                {
                    ++nNewlyAddedVideos;
                    bMatched = true;
                }
                else if (_pictureFileExtensions.Contains(sExtension))
                {
                    ++nNewlyAddedImages;
                    bMatched = true;
                }
                else if (_musicFileExtensions.Contains(sExtension))
                {
                    ++nNewlyAddedMusic;
                    bMatched = true;
                }
                // The HD test sits outside the else chain, so an HD file counts both as a video
                // and as HD video. The HD count is not passed on to the limit check.
                if (_hdVideoFileExtensions.Contains(sExtension))
                {
                    ++nNewlyAddedHDVideos;
                    bMatched = true;
                }
                if (!bMatched)
                {
                    _bHasUnsupportedMedia = true;
                    _unsupportMedias.Add(file);
                }
            }
            // The method returns true in every case.
            return true;
        }
        
        private string GetFileExtension(string fileName)
        {
            // The extension is taken from the last dot and lowercased, so "C:\v\Clip.MP4" gives
            // ".mp4". A dot at position 0, or no dot at all, gives an empty string.
            Int32 nPosSplitter = fileName.LastIndexOf(".");
            if (nPosSplitter > 0)
            {
                string tmp = fileName.Substring(nPosSplitter);
                return tmp.ToLower();
            }
            return "";
        }

        private void AddMediaProgressEnded()
        {
            m_timer.Stop();
            m_timerState = TIMERSTATE.NORMAL;
            if (null != m_blkProgBar)
            {
                CloseProgressBar();
            }

            // The limit is checked again over the final lists once the batch is in, which may show
            // the limit message or the upgrade form.
            ExceedMediaLimit(true, true, true);
            // This re-enables dropping, which SetupBlockingProgressBar turned off.
            AllowDrop = true;

            if ((m_sFileArray != null) && (m_sFileArray.Length > 0))
            {
                if (_bBGMediaLoad)
                {
                    App.mvThumbManager.StartThumbGenerating();
                }

                // The entries are cleared, but the array keeps its length; AppendMediaInQueue
                // relies on m_lFileCount being 0 to reuse it.
                Array.Clear(m_sFileArray, 0, m_sFileArray.Length);
            }
            m_lFileCount = 0;
            m_lCounter = 0;
        }

        private void AddProjMediaProgressEnded()
        {
            m_timer.Stop();
            m_timerState = TIMERSTATE.NORMAL;
            if (null != m_blkProgBar)
            {
                CloseProgressBar();
            }
            AllowDrop = true;
            // Thumbnails are started only if the project had visuals and background loading
            // deferred them in AddProjVisual.
            if (m_lProjVisCount > 0 && _bBGMediaLoad)
            {
                App.mvThumbManager.StartThumbGenerating();
            }

            m_lFileCount = 0;
            m_lCounter = 0;
            // The visual count is reset so a later project load computes music indexes from zero.
            m_lProjVisCount = 0;
        }
        
        private void SetupBlockingProgressBar(string sLabel)
        {
            // An earlier bar's window is closed if still shown, and its reference is dropped.
            if (null != m_blkProgBar)
            {
                if (_bProgressBarWinOn)
                {
                    m_blkProgBarWin.Close();
                }
                m_blkProgBar = null;
            }
            // Dropping stays off until a progress-ended method turns it back on.
            AllowDrop = false;
            m_blkProgBar = new BlockingProgressBar();
            m_blkProgBar.DialogMargin = new Thickness(0, 140, 0, 0);
            // The bar is sized to the main grid, and its dialog is placed 140 units down.
            m_blkProgBar.Width = gridMain.ActualWidth;
            m_blkProgBar.Height = gridMain.ActualHeight;
            m_blkProgBar.SetProgressLabel(sLabel);
            // The bar starts from _dProgressValue, which CloseProgressBar resets to 0.
            m_blkProgBar.SetProgressBarValue(_dProgressValue);
            // The bar lives in a borderless, transparent window owned by this one, placed at the
            // main window's top-left screen point and sized to its content.
            m_blkProgBarWin = new Window();
            m_blkProgBarWin.Name = "winBlockProgressBar";
            m_blkProgBarWin.ShowInTaskbar = false;
            m_blkProgBarWin.Owner = this;
            m_blkProgBarWin.WindowStyle = WindowStyle.None;
            m_blkProgBarWin.WindowStartupLocation = WindowStartupLocation.Manual;
            System.Windows.Point pMainWinPos = PointToScreen(new System.Windows.Point(0, 0));
            m_blkProgBarWin.Left = pMainWinPos.X;
            m_blkProgBarWin.Top = pMainWinPos.Y;
            m_blkProgBarWin.Content = m_blkProgBar;
            m_blkProgBarWin.SizeToContent = SizeToContent.WidthAndHeight;
            m_blkProgBarWin.AllowsTransparency = true;
            m_blkProgBarWin.Background = System.Windows.Media.Brushes.Transparent;
            _bProgressBarWinOn = true;
            m_blkProgBarWin.Show();
        }

        private void CloseProgressBar()
        {
            // The flag and stored value are reset before the window closes; the bar reference
            // itself is kept.
            _bProgressBarWinOn = false;
            _dProgressValue = 0.0;
            if (null != m_blkProgBar)
            {
                m_blkProgBarWin.Close();
            }
        }

        /// <summary>
        /// Check if music and video source are still valid (have not been removed or moved).
        /// </summary>
        private void CheckSourcesForMissing()
        {
            // Video sources
            int i = 0;
            // Only items not yet missing are checked, and the missing flag is never cleared here.
            for (i = 0; i < _visualSourceList.Count; ++i)
            {
                VisualSource vSource = _visualSourceList[i];
                if (!vSource.IsMissing && !File.Exists(vSource.FilePath))
                {
                    vSource.IsMissing = true;
                    _visualSourceList.HasMissingItem = true;
                    vSource.ThumbImg = _missingThumb;
                }
            }

            // Music sources.
            for (i = 0; i < _musicList.Count; ++i)
            {
                // Music does not set a list-wide missing flag, unlike the visual list.
                MusicSource mSource = _musicList[i];
                if (!mSource.IsMissing && !File.Exists(mSource.FilePath))
                {
                    mSource.IsMissing = true;
                    mSource.AlbumArt = _missingThumb;
                }
            }
        }

        private int GetActualTotalVideo()
        {
            Int32Collection idColl = new Int32Collection();
            int nTotal_InCollectPhoto = _visualSourceList.Count;
            // If every item is a picture, there are no videos to count.
            if (nTotal_InCollectPhoto == _visualSourceList.TotalPicture)
            {
                return 0;
            }
            // Distinct videos are counted, with split pieces counted under their parent. For
            // example, ids 5, 6 with parent 5, and 7 collect {5, 7}, giving 2.
            for (int i = 0; i < nTotal_InCollectPhoto; i++)
            {
                if (_visualSourceList[i].IsVideo)
                {
                    int nId = _visualSourceList[i].ID;
                    if (-1 != _visualSourceList[i].SplitParentID)
                    {
                        nId = _visualSourceList[i].SplitParentID;
                    }
                    bool bSame = false;
                    foreach (int id in idColl)
                    {
                        if (nId == id)
                        {
                            bSame = true;
                            break;
                        }
                    }
                    if (!bSame)
                    {
                        idColl.Add(nId);
                    }
                }
            }
            return idColl.Count;
        }

        /// <summary>
        /// Checks if the media list exceeds media limit set for this application instance.
        /// </summary>
        /// <param name="bCheckImage">Indicates whether to check media limit of images.</param>
        /// <param name="bCheckVideo">Indicates whether to check media limit of videos.</param>
        /// <param name="bCheckMusic">Indicates whether to check media limit of music.</param>
        /// <returns>Indicates whether the total item count exceeds current media limit.</returns>
        public bool ExceedMediaLimit(bool bCheckImage, bool bCheckVideo, bool bCheckMusic)
        {
            // The public form adds no newly added items to the current totals.
            return ExceedMediaLimit(bCheckImage, bCheckVideo, bCheckMusic, 0, 0, 0);
        }

        private bool ExceedMediaLimit(bool bCheckImage, bool bCheckVideo, bool bCheckMusic, UInt32 nNewlyAddedImages, UInt32 nNewlyAddedVideos, UInt32 nNewlyAddedMusic)
        {
            Int32 nPurchased = 0;
            App.mvEngine.IsPurchased(out nPurchased);
            // Totals are the current counts plus the pending new ones; videos use the split-aware
            // distinct count.
            UInt32 nTotalImages = (UInt32)_visualSourceList.TotalPicture + nNewlyAddedImages;
            UInt32 nTotalVideos = (UInt32)GetActualTotalVideo() + nNewlyAddedVideos;
            UInt32 nTotalMusic = (UInt32)_musicList.Count + nNewlyAddedMusic;

            UInt32 nTempMaxImages = 0;
            UInt32 nTempMaxVideos = 0;
            UInt32 nTempMaxMusic = 0;
            // When purchased, only the Netbook theme enforces limits, showing a plain message box
            // when a limit is exceeded.
            if (nPurchased == 1)
            {
                if (App.mvEngine.IsNetbookTheme)
                {
                    App.mvEngine.GetMaxMediaLimit(out nTempMaxImages, out nTempMaxVideos, out nTempMaxMusic);
                    if ((bCheckImage && (nTotalImages > nTempMaxImages)) || 
                                (bCheckVideo && (nTotalVideos > nTempMaxVideos)) || 
                                (bCheckMusic && (nTotalMusic > nTempMaxMusic)))
                    {
                        System.Windows.Forms.MessageBox.Show("Exceed media limit");
                        return true;
                    }
                }
                return false;
            }

            Int32 nIsLimited = 0;
            // When unpurchased and limited, exceeding a limit shows the upgrade form; for example,
            // a limit of 10 images with 8 present and 3 added gives 11, which opens the form.
            App.mvEngine.IsLimited(0, out nIsLimited);

            if (nIsLimited == 1)
            {
                App.mvEngine.GetMaxMediaLimit(out nTempMaxImages, out nTempMaxVideos, out nTempMaxMusic);
                
                if ((bCheckImage && (nTotalImages > nTempMaxImages)) || 
                    (bCheckVideo && (nTotalVideos > nTempMaxVideos)) || 
                    (bCheckMusic && (nTotalMusic > nTempMaxMusic)))
                {
                    UpgradeWinForm upForm = new UpgradeWinForm(TYPE_OF_HTML.INPUT_LIMITATION);
                    upForm.SetOwnerForEnterKeyDialog(this);
                    Toolbox.Utils.ShowWinForm(upForm, this);
                }
                else
                {
                    return false;
                }
            }

            // The limited state is queried again after the form, so the result is false if the
            // form left the instance unlimited, and true otherwise.
            App.mvEngine.IsLimited(0, out nIsLimited);
            if (nIsLimited == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Close/Hide floating tips window.
        /// </summary>
        private void bdrCloseTips_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseTips();
        }

        /// <summary>
        /// Event handler for mouse click on the More... link. Shows the feedback options dialog.
        /// </summary>
        private void hyplnkTipsMore_Click(object sender, RoutedEventArgs e)
        {
            // The feedback dialog is modal, so the tips close only after it returns.
            OpenFeedbackOptions();
            CloseTips();
        }

        private void ShowPostMakeTips()
        {
            bool bSkipPostMakeTip = false;

            // The skip request is consumed once. If IsForFamily(1) is true, the tip still fills in
            // but without a popup; otherwise nothing is shown.
            if (_bSkipPostMakeStatus)
            {
                _bSkipPostMakeStatus = false;
                if (App.mvEngine.IsForFamily(1))
                {
                    bSkipPostMakeTip = true;
                }
                else
                {
                    return;
                }
            }

            UInt32 nBinaryStatus = 0;
            Int32 nIsAlert = 0;
            String sStatus = null;
            App.mvEngine.GetPostMakeStatus(out nBinaryStatus, out nIsAlert, out sStatus);
            Utils.MVLOG(sStatus);
            if (sStatus != null && sStatus != "")
            {
                // The status splits at its first period: "Done. Your movie is ready." gives the
                // title "Done." and the body "Your movie is ready.". With no period, the title is
                // empty and the body holds the whole text.
                tbkTipsTitle.Text = sStatus.Substring(0, sStatus.IndexOf(".") + 1);
                tbkTips.Text = sStatus.Substring(sStatus.IndexOf(".") + 1).Trim();
                // The More link text is cleared for post-make tips.
                txtblkhyplnkTipsMore.Text = "";

                ShowTips(nIsAlert == 1, bSkipPostMakeTip);
            }
        }

        private void ShowTips()
        {
            // Plain tips use the normal background and may pop up.
            ShowTips(false, false);
        }

        /// <summary>
        /// Display the floating tips window
        /// </summary>
        private void ShowTips(bool bAlert, bool bNoPopup)
        {
            Utils.MVLOG("inside showtips()");
            // Netbook mode has different floating tips scheme
            if (App.mvEngine.IsNetbookTheme || App.mvEngine.IsBasicTheme)
            {
                // Do not show popup tips in fullscreen mode or the very first make
                if (_isFullScreen || _bMakeForLoadAddon || bNoPopup)
                {
                    this.btnMVTipsNet.Visibility = Visibility.Visible;
                    return;
                }
                // Alerts use a separate background brush resource; the popup then hides itself
                // after _tipsDisplayDuration.
                if (bAlert)
                {
                    bodrTips.Background = (SolidColorBrush)base.FindResource("TipsAlertBackgroundBrush");
                }
                else
                {
                    bodrTips.Background = (SolidColorBrush)base.FindResource("TipsBackgroundBrush");
                }
                DisplayPopupTips(true);
                return;
            }

            // In other themes an alert shows the tip background at full opacity, and a normal tip
            // leaves it transparent.
            if (bAlert)
            {
                brshTipBackground.Opacity = 1.0;
            }
            else
            {
                brshTipBackground.Opacity = 0.0;
            }
            this.bodrTips.Visibility = Visibility.Visible;
            // UpdateLayout measures the border so ActualHeight is known before the animation
            // starts from 0.
            this.bodrTips.UpdateLayout();
            DoubleAnimation tipsVisbleFromShrinkAni 
                = new DoubleAnimation(0.0, bodrTips.ActualHeight, new Duration(TimeSpan.FromMilliseconds(500)));
            // FillBehavior.Stop releases the animated height at the end; Completed then sets
            // Height to NaN so the border sizes to its content, and turns the scroll bar on.
            tipsVisbleFromShrinkAni.FillBehavior = FillBehavior.Stop;
            tipsVisbleFromShrinkAni.Completed += new EventHandler(
                (object sender, EventArgs e) =>
                {
                    bodrTips.Height = Double.NaN;
                    scrollviewerTips.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
            );
            bodrTips.BeginAnimation(Border.HeightProperty, tipsVisbleFromShrinkAni);
        }

        private void CloseTips()
        {
            // In Netbook and Basic themes closing hides the small button and the popup.
            if (App.mvEngine.IsNetbookTheme || App.mvEngine.IsBasicTheme)
            {
                this.btnMVTipsNet.Visibility = Visibility.Hidden;
                HidePopupTips(false);
                return;
            }

            if (null == bodrTips)
            {
                return;
            }
            if (bodrTips.Visibility == Visibility.Hidden)
            {
                return;
            }
            // The height is pinned to its measured value because the To-only animation needs a
            // numeric starting height, not the automatic NaN.
            scrollviewerTips.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            bodrTips.Height = bodrTips.ActualHeight;
            DoubleAnimation tipsShrinkAni 
                = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(500)));
            tipsShrinkAni.FillBehavior = FillBehavior.Stop;
            tipsShrinkAni.Completed += new EventHandler(
                (object sender, EventArgs e) =>
                {
                    // Once shrunk, the texts are cleared, the height returns to automatic and the
                    // border is hidden, so the next ShowTips starts clean.
                    tbkTipsTitle.Text = "";
                    tbkTips.Text = "";
                    txtblkhyplnkTipsMore.Text = "";
                    bodrTips.Height = Double.NaN;
                    bodrTips.Visibility = Visibility.Hidden;
                }
            );
            bodrTips.BeginAnimation(Border.HeightProperty, tipsShrinkAni);
        }

        /// <summary>
        /// Show the feedback options dialog
        /// </summary>
        private void OpenFeedbackOptions()
        {
            // Thumbnail generation stays paused while the modal feedback dialog is open.
            App.mvThumbManager.PauseThumbGenerating();
            MVFeedback feedbackDialog = new MVFeedback();
            feedbackDialog.Owner = this;
            feedbackDialog.ShowDialog();

            App.mvThumbManager.ResumeThumbGenerating();
        }
        
        /// <summary>
        /// Event handler for mouse click on the hide border of Make tips.
        /// </summary>
        private void bdrHideTips_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HidePopupTips(true);
        }

        /// <summary>
        /// Event handler for mouse click on the small button used to display 
        /// the floating tips window in Netbook and Basic theme.
        /// </summary>
        private void btnMVTipsNet_Click(object sender, RoutedEventArgs e)
        {
            DisplayPopupTips(false);
        }

        /// <summary>
        /// Displays the floating tips window in Netbook and Basic theme.
        /// </summary>
        /// <param name="bAutoHide">Indicates whether the floating tips window should 
        /// be automatically closed after it is displayed for time specified in _tipsDisplayDuration</param>
        private void DisplayPopupTips(bool bAutoHide)
        {
            // A tip that is already visible is not animated again.
            if (true == bodrTips.IsVisible)
            {
                return;
            }

            // Do not show popup tips in fullscreen mode or during first music make.
            if (_isFullScreen || _bMakeForLoadAddon)
            {
                this.btnMVTipsNet.Visibility = Visibility.Visible;
                return;
            }

            this.btnMVTipsNet.Visibility = Visibility.Hidden;
            this.bodrTips.Visibility = Visibility.Visible;

            // The border grows from 0 to the popup's measured height over 500 ms.
            DoubleAnimation popupVisbleFromShrinkAni 
                = new DoubleAnimation(0.0, popupTips.ActualHeight, new Duration(TimeSpan.FromMilliseconds(500)));
            popupVisbleFromShrinkAni.FillBehavior = FillBehavior.Stop;
            popupVisbleFromShrinkAni.Completed += new EventHandler(
                (object sender, EventArgs e) =>
                {
                    // After the animation, the height is pinned to the popup's height rather than
                    // left automatic.
                    bodrTips.Height = popupTips.ActualHeight;
                    scrollviewerTips.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                    if (bAutoHide)
                    {
                        if (null == _tipsPopupTimer)
                        {
                            _tipsPopupTimer = new System.Windows.Threading.DispatcherTimer();
                        }
                        // The interval is in milliseconds, so a _tipsDisplayDuration of 5000 hides
                        // the popup after 5 seconds; the timer object is created once and reused.
                        _tipsPopupTimer.Interval = new TimeSpan(0, 0, 0, 0, _tipsDisplayDuration);
                        _tipsPopupTimer.Tick += new EventHandler(
                            (object p, EventArgs x) =>
                            {
                                HidePopupTips(true);
                            }
                        );
                        _tipsPopupTimer.Start();
                    }
                }
            );
            bodrTips.BeginAnimation(Border.HeightProperty, popupVisbleFromShrinkAni);
        }
    }
}
