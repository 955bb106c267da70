namespace telviVel
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using mvAppSDKLib;
    using WMPLib;

    /// <summary>
    /// One picture or video clip the user chose: file facts, unsupported-format flags, thumbnails
    /// at three widths, rotation, crop and enhance settings, and split times. Only some setters
    /// raise PropertyChanged.
    /// </summary>
    public class VisualSource : System.ComponentModel.INotifyPropertyChanged
    {
        // ANE. New thumbnail type. Lo-res is fast thumb. Hi-res is slow fullscreen thumbnail.
        // Epsilon. Adjust for M1 for high-end single thread performance on 22 Sep 2013.
        // Can't go further than 160 as sensor is 4:3. Memory hit is too great.
        const int _thumbDecodePixelWidth = 160;

        // Online wiki says Max ratio is 16:9. So we'll use 16:9 @1080p for hi-res. Pixel resolution is about 4.2million. Definition is 1080p.
        // This reasonably gives a sharp nice image for max resolution.
        const int _thumbDecodeHiResWidth = 400;

        // New lo-res thumbs are 160px wide which is insufficient. But we don't want too high either. We'll do a compromise.
        // We need max at most 278px, when online wiki does not contain any aspect that is larger than 16:9.
        // creating thumb preview nav list.
        const int _thumbMaxDisplayWidth = 278;

        #region INotifyPropertyChanged Members



        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first stops a listener removed after the null check from causing
            // a null call.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        // file (engine registered id)
        int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        bool _isUnsupportedAC3;
        bool _isUnsupportedHD;
        bool _isUnsupportedMP2;
        bool _isUnsupportedQT;
        bool _isUnsupportedH264;
        bool _isUnsupportedMP1;
        bool _isUnsupportedOthers;

        public bool IsUnsupported
        {
            get
            {
                // True if any of the seven flags is set.
                if (_isUnsupportedAC3 ||
                    _isUnsupportedHD ||
                    _isUnsupportedMP2 ||
                    _isUnsupportedOthers ||
                    _isUnsupportedQT ||
                    _isUnsupportedH264 ||
                    _isUnsupportedMP1
                    )
                    return true;

                return false;
            }
        }

        public bool IsUpsupportedAC3
        {
            get { return _isUnsupportedAC3; }
            set { _isUnsupportedAC3 = value; }
        }

        public bool IsUpsupportedHD
        {
            get { return _isUnsupportedHD; }
            set { _isUnsupportedHD = value; }
        }

        public bool IsUpsupportedQT
        {
            get { return _isUnsupportedQT; }
            set { _isUnsupportedQT = value; }
        }

        public bool IsUpsupportedMP2
        {
            get { return _isUnsupportedMP2; }
            set { _isUnsupportedMP2 = value; }
        }

        public bool IsUpsupportedH264
        {
            get { return _isUnsupportedH264; }
            set { _isUnsupportedH264 = value; }
        }

        public bool IsUnsupportedMP1
        {
            get { return _isUnsupportedMP1; }
            set { _isUnsupportedMP1 = value; }
        }

        public bool IsUpsupportedOthers
        {
            get { return _isUnsupportedOthers; }
            set { _isUnsupportedOthers = value; }
        }

        // IsUnsupported

        // file name
        string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        // full path name to file
        string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        // width and height
        int _width;
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        int _height;
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        // Escargot 06/02/2013. User reported slideshow may add picture of resolution > 2000. Causing odd results.
        // The best way is to add a dimension property so checkers will be aware of this custom resolution changes
        // during source creation time.
        public string Dimension
        {
            get
            {
                // Read from the fields each time, e.g. "1920 x 1080", and no change notification
                // is raised.
                return this._width.ToString() + " x " + this._height.ToString();
            }
        }

        // size in bytes
        long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        // Warning on missing files. Mark unused files as missing.
        bool _isMissing = false;
        public bool IsMissing
        {
            get { return _isMissing; }
            set { _isMissing = value; }
        }

        /// <summary>
        /// Each unit needs strictly more than its own size. 1024 bytes shows as bytes, 1536 shows
        /// "1.50 KB", and 3,145,728 shows "3.00 MB". The decimal format follows the current
        /// culture.
        /// </summary>
        public string FormatedFileSize
        {
            get
            {
                long sizeTemp = 0;
                long numTemp = _fileSize;
                double sizeInFloat = 0;
                string result = "";

                // GB
                if (numTemp > 1024L * 1024 * 1024)
                {
                    sizeTemp = numTemp / (1024L * 1024 * 1024);
                    sizeInFloat += sizeTemp;
                    sizeInFloat += (numTemp % (1024L * 1024 * 1024)) * 1.0 / (1024L * 1024 * 1024);

                    result = string.Format("{0:F2} GB", sizeInFloat);

                }

                // MB
                else if (numTemp > 1024L * 1024)
                {
                    sizeTemp = numTemp / (1024L * 1024);
                    sizeInFloat += sizeTemp;
                    sizeInFloat += (numTemp % (1024L * 1024)) * 1.0 / (1024L * 1024);

                    result = string.Format("{0:F2} MB", sizeInFloat);
                }

                // KB
                else if (numTemp > 1024)
                {
                    sizeTemp = numTemp / (1024);
                    sizeInFloat += sizeTemp;
                    sizeInFloat += (numTemp % 1024) * 1.0 / 1024;

                    result = string.Format("{0:F2} KB", sizeInFloat);
                }

                // Bytes.
                else
                {
                    result = _fileSize.ToString() + " " + Properties.Resources.MVGeneralFileSizeBytes;
                }

                return result;
            }
        }

        // file's last modified date. (used for foldering)
        DateTime _creationDate;
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        // false for picture (image)
        bool _isVideo;
        public bool IsVideo
        {
            get { return _isVideo; }
            set { _isVideo = value; }
        }

        // eg. Miami+Tsunami, the 1st two pictures are loaded from a contained vp, and the rest are
        // picture from ava/ava plus files on the disk.
        bool _isFromProj;
        public bool IsFromProj
        {
            get { return _isFromProj; }
            set { _isFromProj = value; }
        }

        uint _idxInProj;
        public uint IdxInProj
        {
            get { return _idxInProj; }
            set
            {
                // Setting an index also marks the source as coming from a project; only IsFromProj
                // can clear that.
                _isFromProj = true;
                _idxInProj = value;
            }
        }

        bool _isInfoLoaded;
        public bool IsInfoLoaded
        {
            get { return _isInfoLoaded; }
            set { _isInfoLoaded = value; OnPropertyChanged("IsInfoLoaded"); }
        }

        bool _isAddedToEngine;
        public bool IsAddedToEngine
        {
            get { return _isAddedToEngine; }
            set { _isAddedToEngine = value; }
        }

        bool _isAnalysed;
        public bool IsAnalysed
        {
            get { return _isAnalysed; }
            set { _isAnalysed = value; }
        }

        /// <summary>
        /// Writes ThumbImg as a JPEG to _sCachedLores. Every exception is swallowed, so a failed
        /// write gives the caller no sign.
        /// </summary>
        public void CacheThumbToFile()
        {
            bool bRemoveFile = false;
            FileStream fs = null;
            try
            {
                if (!File.Exists(_sCachedLores))
                {
                    App.mvEngine.CreateMVFile(_sCachedLores);
                    // Only a file created here is deleted on failure; a file that already existed
                    // is kept.
                    bRemoveFile = File.Exists(_sCachedLores);
                }

                fs = File.Open(_sCachedLores, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                BitmapFrame bmpFrame = BitmapFrame.Create(ThumbImg);
                encoder.Frames.Add(bmpFrame);
                encoder.Save(fs);
                // Cleared only after Save succeeds, so any earlier exception makes finally delete
                // the new file.
                bRemoveFile = false;
            }
            catch (IOException ex)
            {
                ex.ToString(); // remove warning. do nothing
            }
            catch (System.Exception oEx)
            {
                oEx.ToString(); // remove warning. do nothing
            }
            finally
            {
                // The stream is closed before the delete below, which cannot remove a file that is
                // still open.
                if (fs != null) fs.Dispose();

                if (bRemoveFile)
                    File.Delete(_sCachedLores);
            }
        }

        #region Hires (for preview control), lores (for thumbnail view) thumbnails and EXIF

        public bool IsJpeg(string sFilepath)
        {
            return (sFilepath.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase) ||
                sFilepath.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase)); // picture is scaled when load
        }

        string _thumbPath;

        // Attempt extract thumbnail if jpeg's Exif thumbnail exists.
        public string ThumbPath
        {
            get { return _thumbPath; }
            set
            {
                // Setting the same path returns here without a reload or notification.
                if (_thumbPath == value)
                    return;     // Pic1 == Pic1

                _thumbPath = value;

                // An empty path is stored but loads nothing and raises no notification.
                if (_thumbPath == "")
                    return;

                // Escargot. 25/07/2013. Only 160x120. Fast cache Exif thumb for JPEG only. -> Does not fly for 28k pics.
                LoadThumbImg(!this.IsVideo && this.IsJpeg(_thumbPath));

                OnPropertyChanged("ThumbPath");
            }
        }

        /// <summary>
        /// Builds ThumbImg for the current _thumbPath. Pictures go through the engine's cache
        /// lookup first. When bExtractExifThumb is set and no cached EXIF thumb exists, the file's
        /// own EXIF thumbnail is written into _sCachedLores. Any failure ends with the placeholder
        /// image, an empty _thumbPath and the others-unsupported flag.
        /// </summary>
        public void LoadThumbImg(bool bExtractExifThumb)
        {
            if (_thumbPath == "")
                return;

            try
            {
                bool isExifThumb = false;
                bool bIsLoresThumb = !IsVideo;

                if (bIsLoresThumb /* when lores flag is set */)
                {
                    // Extract EXIF thumb. We already called getThumb.
                    App.mvEngine.GetCachedImageThumbnail(_thumbPath, out _sCachedLores, out isExifThumb);
                    if (bExtractExifThumb && (!isExifThumb))
                    {
                        Exception exOutEx = null;
                        isExifThumb = GetExifThumbnail(_thumbPath, _sCachedLores, out exOutEx);
                        // Rethrown so the catch below shows the placeholder and flags the source.
                        // A JPEG without the EXIF tag returns false with no exception and falls
                        // back to decoding the original file.
                        if (exOutEx != null) throw exOutEx;
                    } // else use the file. No exif.
                }

                // Shared.
                BitmapImage imgSource = new BitmapImage();
                imgSource.BeginInit();
                if (isExifThumb)
                {
                    // A cached EXIF thumbnail is decoded at its own size and is already on disk,
                    // so nothing is left to cache.
                    NeedToCacheThumb = false;
                    imgSource.UriSource = new Uri(_sCachedLores);
                }
                else
                {
                    imgSource.UriSource = new Uri(_thumbPath);

                    if (this.IsVideo)
                    {
                        // Scaled to max 278x156.
                        imgSource.DecodePixelWidth = VisualSource._thumbMaxDisplayWidth;
                    }

                    // Lo-res for image only. Video will be using old method.
                    if (bIsLoresThumb)
                    {
                        // E.g. a 4000x3000 picture decodes to 160x120.
                        imgSource.DecodePixelWidth = VisualSource._thumbDecodePixelWidth; // ANE. Load low-res first. Seems that at this size is more aesthetic as well.
                        NeedToCacheThumb = true;                                          // ANE. Call Cache out to file first. Or write to cache folder later (except when on the fly).
                    }
                }
                // OnLoad keeps the decoded pixels in memory, so the file is not held open once
                // loading ends.
                imgSource.CacheOption = BitmapCacheOption.OnLoad;
                imgSource.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile;
                imgSource.EndInit();

                ThumbImg = imgSource;
                // ThumbImg already holds this same object, so it is frozen too. A frozen bitmap
                // can no longer change and can be read from other threads.
                imgSource.Freeze();

                // Set on the field rather than the property, so no hi-res reload is triggered.
                // Videos end up marked as not lo-res.
                _isLoresThumb = bIsLoresThumb;
            }
            catch (Exception ex)
            {
                ex.ToString(); // remove warning. do nothing
                // Thumbnail will not be just invisible. Just display an XXX image for failed items.
                // NOTE: we do this so to allow user value add removal themselves.
                ThumbImg = (BitmapImage)Application.Current.Resources["UnsupportedThumbnailBrush"];
                // With an empty path, LoadThumbImg and CreateTransformImg return early until a new
                // path is set.
                _thumbPath = ""; // path is invalid.

                _isUnsupportedOthers = true;
            }
            finally
            {
                // Dropping the rotated image first means that any read of ThumbTransImg before the
                // timer fires rebuilds it lazily from the new ThumbImg.
                ThumbTransImg = null;   // should be garbage collect soon
                
                // This flag can also be left set by an earlier failure. In that case no rotated
                // image is scheduled, even after a successful load.
                if (! _isUnsupportedOthers)
                {
                    // One-shot timer: it stops on its first tick and builds the rotated image
                    // about 100 ms later, on the dispatcher of the calling thread.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    timer.Tick += delegate(object obj, EventArgs _e)
                    {
                        timer.Stop();
                        ThumbTransImg = this.CreateTransformImg(false);
                    };
                    timer.Start();
                }
            }
        }


        /// <summary>
        /// Writes a JPEG's embedded EXIF thumbnail to sExifThumb. Returns true when the file is
        /// written, false with ex null when the tag is absent, and false with ex set on any
        /// failure. It never throws.
        /// </summary>
        public static bool GetExifThumbnail(string path, string sExifThumb, out Exception ex)
        {
            FileStream fs = null;
            MemoryStream ms = null;
            System.Drawing.Image image = null;
            System.Drawing.Bitmap bitmap = null;

            bool bRetVal = true;
            ex = null;
            try
            {
                fs = File.OpenRead(path);
                // Opened without embedded colour management and without validating the image data,
                // since only the property tags are needed here.
                image = System.Drawing.Image.FromStream(fs, false, false);

                bool bExifBound = false;
                
                int iPropertyID = 0x501B; // PropertyTagThumbnailData
                for (int i = 0; i < image.PropertyIdList.Length; i++)
                {
                    if (image.PropertyIdList[i] == iPropertyID)
                    {
                        bExifBound = true;
                        break;
                    }
                }

                // The finally block still disposes the stream and image on this early return.
                if (!bExifBound) return false;

                System.Drawing.Imaging.PropertyItem propertyItem = image.GetPropertyItem(iPropertyID);
                byte[] pData = propertyItem.Value;
                ms = new System.IO.MemoryStream(pData.Length);
                ms.Write(pData, 0, pData.Length);
                ms.Position = 0;

                // A bitmap read from a stream needs that stream open while it is in use, so ms is
                // only disposed in finally, after Save.
                bitmap = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromStream(ms);
                App.mvEngine.CreateMVFile(sExifThumb);
                bitmap.Save(sExifThumb, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch (Exception ex1)
            {
                ex1.ToString(); // remove warning. do nothing
                // Currently caller will catch this exception
                ex = ex1;
                bRetVal = false;
            }
            finally
            {   // clean up
                if (fs != null)
                    fs.Dispose();

                if (ms != null)
                {
                    ms.Dispose();
                    ms.Close();
                }

                if (image != null)
                    image.Dispose();

                if (bitmap != null)
                    bitmap.Dispose();
            }

            return bRetVal;
        }
        #endregion


        /// <summary>
        /// Wrap up thumbnail rendering if this thumbnail has been mapped to a renderable control and computed. (eg. in Preview text blocker in editor view.)
        /// </summary>
        string _thumbPathBack;
        public string ThumbPathBack
        {
            get { return _thumbPathBack; }
            set { _thumbPathBack = value; }
        }

        BitmapImage _thumbImg;
        public BitmapImage ThumbImg
        {
            get { return _thumbImg; }
            set
            {
                if (_thumbImg == value)
                    return;

                _thumbImg = value;
                OnPropertyChanged("ThumbImg");
            }
        }

        /// <summary>
        /// Starts true, so the first hi-res request decodes the larger image.
        /// </summary>
        bool _isLoresThumb = true;

        bool _isThumbLoaded;
        public bool IsThumbLoaded    // now obj is rendered in canvas/control ready for this particular vs.
        {
            get { return _isThumbLoaded; }
            set { _isThumbLoaded = value; }
        }

        // Or duration is zero.
        bool _NeedQuickLoad = true;
        public bool NeedQuickLoad
        {
            get { return _NeedQuickLoad; }
            set { _NeedQuickLoad = value; }
        }

        /// <summary>
        /// Pictures reload by copying ThumbPathBack into ThumbPath, which runs the setter's load;
        /// an unchanged path loads nothing. Videos are only marked as loaded.
        /// </summary>
        public void ThumbLoad()      // wait to be rendered on control
        {
            if (!_isVideo)
                this.ThumbPath = ThumbPathBack;

            _isThumbLoaded = true;
        }

        // Source reorder rotate pivot to centre, not top-left. Rotation and flipping thumbs.
        int _rotateOrder; // keep track of order
        /// <summary>
        /// Counts quarter turns. The angle is RotateOrder * 90, clockwise in WPF, so 3 gives 270
        /// degrees. An unchanged value returns without notifying.
        /// </summary>
        public int RotateOrder
        {
            get { return _rotateOrder; }
            set
            {
                if (value == _rotateOrder)
                    return;

                _rotateOrder = value;

                if (ThumbImg != null)
                {
                    // With no rotated image yet, one is built from ThumbImg at the new angle.
                    if (ThumbTransImg == null)
                    {
                        ThumbTransImg = CreateTransformImg(false);
                    }
                    else
                    {
                        // else just rotate the tricky bitmap;
                        RotateTransform rt = (RotateTransform)ThumbTransImg.Transform;

                        double dRotateAngle = _rotateOrder * 90;
                        if (rt.Angle != dRotateAngle)
                        {
                            TransformedBitmap tb = new TransformedBitmap(); // problem is craete a new one, take to long and tolog is required.
                            tb.BeginInit();
                            // The existing source is the unrotated thumbnail, so the new angle is
                            // absolute and is not added to the old one.
                            tb.Source = ThumbTransImg.Source.Clone();
                            tb.Transform = new RotateTransform(dRotateAngle);
                            tb.EndInit();

                            ThumbTransImg = tb;
                        }
                    }
                }

                OnPropertyChanged("RotateOrder");
            }
        }

        #region MVEditor class required properties
        #region target spot for cropping (face detect)
        TARGET_TYPE _mSpotType;
        public TARGET_TYPE MSpotType
        {
            get { return _mSpotType; }
            set { _mSpotType = value; }
        }

        Rect _rcAuto;
        public Rect AutoRect
        {
            get { return _rcAuto; }
            set { _rcAuto = value; }
        }

        Rect _rcUsrFixed;
        public Rect UsrFixedRect
        {
            get { return _rcUsrFixed; }
            set { _rcUsrFixed = value; }
        }

        Rect _rcUsrCrop;
        public Rect UsrCropRect
        {
            get { return _rcUsrCrop; }
            set { _rcUsrCrop = value; }
        }

        Rect _rcUsrStart;
        public Rect UsrStartRect
        {
            get { return _rcUsrStart; }
            set { _rcUsrStart = value; }
        }

        Rect _rcUsrEnd;
        public Rect UsrEndRect
        {
            get { return _rcUsrEnd; }
            set { _rcUsrEnd = value; }
        }

        // Red eyes.
        int _redEye;
        public int RedEye
        {
            get { return _redEye; }
            set { _redEye = value; }
        }

        // Enhance.
        int _autoEnhance;
        public int AutoEnhance
        {
            get { return _autoEnhance; }
            set { _autoEnhance = value; }
        }

        // Noise remove.
        int _noiseRemove;
        public int NoiseRemove
        {
            get { return _noiseRemove; }
            set { _noiseRemove = value; }
        }

        // Stitch NoiseRemoval + 3rdPartyCrop.
        string _enhancedFile;
        public string EnhancedFile
        {
            get { return _enhancedFile; }
            set { _enhancedFile = value; }
        }
        /// <summary>
        /// Points the thumbnail at the enhanced file. _thumbPath is set on the field, so the
        /// ThumbPath setter's EXIF extraction and notification are skipped.
        /// </summary>
        public void ApplyEnhanceFile(string sEnhanced)
        {
            // Update new enhance file
            _enhancedFile = sEnhanced;

            // Thumbs
            _thumbPath = sEnhanced;
            LoadThumbImg(false); // because thumbpath is same as file loaded in preview control. Don't cache this.

            // A picture decoded from the file at 160px is written to the cache right away.
            if (NeedToCacheThumb)
            {
                CacheThumbToFile();
                NeedToCacheThumb = false;
            }
        }
        #endregion

        #region Image min duration
        MIN_DURATION_PER_PIC _minDurPerPic;
        public MIN_DURATION_PER_PIC MinDurationPerPic
        {
            get { return _minDurPerPic; }
            set { _minDurPerPic = value; }
        }
        #endregion
        #endregion

        // Upgrade Source to have a render property: Transform 
        public bool IsLoresThumb
        {
            get { return _isLoresThumb; }
            set
            {
                if (_isLoresThumb != value)
                {
                    // Only a switch to hi-res reloads ThumbImg, at 400px; switching back to lo-res
                    // keeps the current image.
                    _isLoresThumb = value;

                    // ANE. Backwards compatible. But this entire process should really be done elsewhere. Reload if hires.
                    if (!_isLoresThumb)
                        ThumbImg = CreateHiRes();
                }
            }
        }

        // Caching fast lowres should be done rendering thumbview screen to thumbs if needed. Set this flag if not hires.
        bool _bCacheLores;
        string _sCachedLores;
        public bool NeedToCacheThumb
        {
            get { return _bCacheLores; }
            set { _bCacheLores = value; }
        }

        TransformedBitmap _thumbTransImg;
        public TransformedBitmap ThumbTransImg
        {
            get
            {
                // Lazy load transform.
                if (_thumbTransImg == null)
                {
                    // This can still be null when there is no ThumbImg or path, and each later
                    // read tries again.
                    _thumbTransImg = CreateTransformImg(false);
                }

                return _thumbTransImg;
            }

            set
            {
                if (_thumbTransImg == value)
                    return;

                _thumbTransImg = value;

                OnPropertyChanged("ThumbTransImg");
            }
        }

        /// <summary>
        /// Wraps ThumbImg in a TransformedBitmap rotated by RotateOrder * 90, and returns null when
        /// there is no image or path. With bHiRes, a lo-res thumb is first replaced by the 400px
        /// decode, and this happens only once.
        /// </summary>
        public TransformedBitmap CreateTransformImg(bool bHiRes)
        {
            if (ThumbImg == null || _thumbPath == "")
                return null;

            TransformedBitmap tb = null;

            try
            {
                tb = new TransformedBitmap();

                // Load hi-res if it's not
                if (bHiRes && _isLoresThumb)
                {
                    ThumbImg = CreateHiRes();
                    _isLoresThumb = false;
                }

                tb.BeginInit();
                tb.Source = ThumbImg;
                tb.Transform = new RotateTransform(_rotateOrder * 90);
                tb.EndInit();
            }
            catch (Exception)
            {
                // Thumbnail will not be just invisible. Just display an XXX image for failed items.
                // NOTE: we do this so to allow user value add removal themselves.
                ThumbImg = (BitmapImage)Application.Current.Resources["UnsupportedThumbnailBrush"];
                _thumbPath = ""; // path is invalid.

                _isUnsupportedOthers = true;
            }

            return tb;
        }

        /// <summary>
        /// This function creates a BitmapImage instance and scales / sizes it.
        /// </summary>
        /// <returns></returns>
        private BitmapImage CreateHiRes()
        {
            BitmapImage imgSource = new BitmapImage();

            // Width 400 with the height kept in ratio, e.g. 4000x3000 decodes to 400x300. A
            // missing file marks the source missing and returns the shared placeholder.
            if (File.Exists(_thumbPath))
            {
                imgSource.BeginInit();
                imgSource.UriSource = new Uri(_thumbPath);
                imgSource.DecodePixelWidth = VisualSource._thumbDecodeHiResWidth;		// ANE. Load low-res first. Looks more aesthetic.

                imgSource.CacheOption = BitmapCacheOption.OnLoad;
                imgSource.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile;
                imgSource.EndInit();
                imgSource.Freeze();
            }
            else
            {
                IsMissing = true;
                imgSource = (BitmapImage)Application.Current.Resources["MissingThumbnailBrush"];
            }

            return imgSource;
        }


        #region Split Functions


        //Index of the source from which it was split
        private int _nSplitParentID = -1;
        public int SplitParentID
        {
            get { return _nSplitParentID; }
            set { _nSplitParentID = value; }
        }

        private bool _canSplit = true;
        public bool CanSplit
        {
            get { return _canSplit; }
            set { _canSplit = value; }
        }

        /// <summary>
        /// Start Time of video
        /// </summary>
        double _startTime;
        public double StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }



        /// <summary>
        /// End Time of video
        /// </summary>
        double _endTime;
        public double EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// Total duration of video
        /// </summary>
        TimeSpan _fileDuration;
        public TimeSpan FileDuration
        {
            get { return _fileDuration; }
            set
            {
                _fileDuration = value;
                OnPropertyChanged("FileDuration");
                // FormatedDuration has no setter of its own, so it is notified here.
                OnPropertyChanged("FormatedDuration");
            }
        }

        public string FormatedDuration
        {
            get { return Toolbox.Utils.FormatDuration(_fileDuration); }
        }

        //The width and height will be used to determine 16:9 (-1 : Undecided, 1: True, 0 : False)
        int _is16x9 = -1;
        public int Is16x9
        {
            get { return _is16x9; }
            set
            {
                this._is16x9 = value;
                OnPropertyChanged("Is16x9");
            }
        }

        #endregion



        bool _isHXLoaded;
        public bool IsHXLoaded
        {
            get { return _isHXLoaded; }
            set
            {
                // Setting true also marks the source as analysed; setting false leaves IsAnalysed
                // as it was.
                _isHXLoaded = value;
                //If a hidden exif is loaded, then it loaded so the source is analyzed
                if (_isHXLoaded) _isAnalysed = true;
            }
        }

        public bool IsHD
        {
            get
            {
                // Height alone decides this: 1280x720 counts, 1920x719 does not.
                if (Height >= 720) return true;
                return false;
            }
        }

        DoubleCollection _shotBoundaryList;
        public DoubleCollection ShotBoundaryList
        {
            get { return this._shotBoundaryList; }
            set { this._shotBoundaryList = value; }
        }

        // This is the corresponding RenderBox currently playback/preview/seek in vsourceItem control. This value
        // could be a progress time in TimeSpan, which can be mapped to audio and video renderboxes in editor, but normally
        // current control shows an image providing only a snapshot for particular timecode. For seek in editor periodic 
        // image snapshots can be used as an approximation of media frames.
        // ALERT: Be careful that due to image/video location change, you need to update mouse
        // position with respect to it.
        double _curMVPrvLoc;
        public double CurMVPrvLoc
        {
            get { return this._curMVPrvLoc; }
            set { this._curMVPrvLoc = value; }
        }

        /// <summary>
        /// Copies the dates, size, dimensions, 16:9 state and unsupported flags. Paths, durations,
        /// thumbnails, split times, edits and IsMissing stay as they were.
        /// </summary>
        public void CopyVidValueFromLeader(VisualSource vsLeader)
        {
            this.CreationDate = vsLeader.CreationDate;
            this.FileSize = vsLeader.FileSize;
            this.Height = vsLeader.Height;
            this.Is16x9 = vsLeader.Is16x9;
            this.IsUpsupportedAC3 = vsLeader.IsUpsupportedAC3;
            this.IsUpsupportedHD = vsLeader.IsUpsupportedHD;
            this.IsUpsupportedMP2 = vsLeader.IsUpsupportedMP2;
            this.IsUnsupportedMP1 = vsLeader.IsUnsupportedMP1;
            this.IsUpsupportedOthers = vsLeader.IsUpsupportedOthers;
            this.IsUpsupportedQT = vsLeader.IsUpsupportedQT;
            this.IsUpsupportedH264 = vsLeader.IsUpsupportedH264;
            this.Width = vsLeader.Width;
        }
    } // end of class
} // end of namespace
