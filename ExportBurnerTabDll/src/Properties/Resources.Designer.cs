namespace ExportBurnerTabDll.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        private Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ExportBurnerTabDll.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DivX HD 1080p.
        /// </summary>
        public static string BurnFormatDivxHd1080p {
            get {
                return ResourceManager.GetString("BurnFormatDivxHd1080p", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DivX HD 720p.
        /// </summary>
        public static string BurnFormatDivxHd720p {
            get {
                return ResourceManager.GetString("BurnFormatDivxHd720p", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DivX Home Theater.
        /// </summary>
        public static string BurnFormatDivxHomeTheater {
            get {
                return ResourceManager.GetString("BurnFormatDivxHomeTheater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Background picture not found.
        /// </summary>
        public static string DVDAdvancedAuthoringWinBackgroundFileNotExistsMessageBoxTitle {
            get {
                return ResourceManager.GetString("DVDAdvancedAuthoringWinBackgroundFileNotExistsMessageBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The background picture does not exist. Please choose another picture..
        /// </summary>
        public static string DVDAdvancedAuthoringWinBrackgroundFileNotExistsMessageBoxMessage {
            get {
                return ResourceManager.GetString("DVDAdvancedAuthoringWinBrackgroundFileNotExistsMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Picture files (*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff|All files (*.*)|*.*.
        /// </summary>
        public static string DVDAdvancedAuthoringWinBrowseOpenFileDialogFilter {
            get {
                return ResourceManager.GetString("DVDAdvancedAuthoringWinBrowseOpenFileDialogFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected folder cannot be written to. Please choose another folder..
        /// </summary>
        public static string ShareAdvancedFormatFolderAccessDeniedMsg {
            get {
                return ResourceManager.GetString("ShareAdvancedFormatFolderAccessDeniedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose a folder for the temporary burning files..
        /// </summary>
        public static string ShareAdvancedFormatsTabfldBrowserDlgDescription {
            get {
                return ResourceManager.GetString("ShareAdvancedFormatsTabfldBrowserDlgDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning the disc....
        /// </summary>
        public static string ShareBurnerTabBlockingProgressBarMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabBlockingProgressBarMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning was cancelled..
        /// </summary>
        public static string ShareBurnerTabBurningCancelledMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabBurningCancelledMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning cancelled.
        /// </summary>
        public static string ShareBurnerTabBurningCancelledMessageBoxTitle {
            get {
                return ResourceManager.GetString("ShareBurnerTabBurningCancelledMessageBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disc was burned successfully..
        /// </summary>
        public static string ShareBurnerTabBurningCompletedSuccessfulMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabBurningCompletedSuccessfulMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning completed.
        /// </summary>
        public static string ShareBurnerTabBurningCompletedSuccessfulMessageBoxTitle {
            get {
                return ResourceManager.GetString("ShareBurnerTabBurningCompletedSuccessfulMessageBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to cancel burning? The disc may become unusable..
        /// </summary>
        public static string ShareBurnerTabCancelBurnWarningMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabCancelBurnWarningMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DVD: plays in DVD players, with a menu..
        /// </summary>
        public static string ShareBurnerTabComboDiscTypeToolTipDVD {
            get {
                return ResourceManager.GetString("ShareBurnerTabComboDiscTypeToolTipDVD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VCD: plays in most DVD players and computers, on a CD..
        /// </summary>
        public static string ShareBurnerTabComboDiscTypeToolTipVCD {
            get {
                return ResourceManager.GetString("ShareBurnerTabComboDiscTypeToolTipVCD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner is busy. Please wait until it is ready and try again..
        /// </summary>
        public static string ShareBurnerTabDeviceBusyMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabDeviceBusyMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disc in the burner is not empty. Do you want to overwrite it?.
        /// </summary>
        public static string ShareBurnerTabDiscNotEmptyMessageeBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabDiscNotEmptyMessageeBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disc is not blank. Please insert a blank disc..
        /// </summary>
        public static string ShareBurnerTabMediaNotBlankMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabMediaNotBlankMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disc does not fit the selected disc type. Please insert another disc..
        /// </summary>
        public static string ShareBurnerTabMediaNotCompatibleMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabMediaNotCompatibleMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disc cannot be written to. Please insert a writable disc..
        /// </summary>
        public static string ShareBurnerTabMediaNotWritableMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabMediaNotWritableMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NTSC: the TV system of North America and Japan..
        /// </summary>
        public static string ShareBurnerTabNTSCDescription {
            get {
                return ResourceManager.GetString("ShareBurnerTabNTSCDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no disc in the burner. Please insert a blank disc..
        /// </summary>
        public static string ShareBurnerTabNoMediaMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabNoMediaMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected drive cannot burn DVDs. Please choose a DVD burner..
        /// </summary>
        public static string ShareBurnerTabNotDVDBurnerMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabNotDVDBurnerMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is not enough space on the disc. Please use a larger disc or make the output shorter..
        /// </summary>
        public static string ShareBurnerTabNotEnoughDiscSpaceMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabNotEnoughDiscSpaceMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not enough disc space.
        /// </summary>
        public static string ShareBurnerTabNotEnoughDiscSpaceMessageBoxTitle {
            get {
                return ResourceManager.GetString("ShareBurnerTabNotEnoughDiscSpaceMessageBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is not enough free space for the temporary burning files; {0} more is needed. Free some space and try again, choose another folder, or cancel..
        /// </summary>
        public static string ShareBurnerTabNotEnoughSpaceText {
            get {
                return ResourceManager.GetString("ShareBurnerTabNotEnoughSpaceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Formats the string ShareBurnerTabNotEnoughSpaceText with the given argument.
        /// </summary>
        public static string ShareBurnerTabNotEnoughSpaceTextFormat(object arg0) {
            return string.Format(resourceCulture, ShareBurnerTabNotEnoughSpaceText, arg0);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PAL: the TV system of Europe, Asia and Australia..
        /// </summary>
        public static string ShareBurnerTabPALDescription {
            get {
                return ResourceManager.GetString("ShareBurnerTabPALDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total progress: {0:0}%.
        /// </summary>
        public static string ShareBurnerTabTotalBurningProgMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabTotalBurningProgMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Formats the string ShareBurnerTabTotalBurningProgMessage with the given argument.
        /// </summary>
        public static string ShareBurnerTabTotalBurningProgMessageFormat(object arg0) {
            return string.Format(resourceCulture, ShareBurnerTabTotalBurningProgMessage, arg0);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disc capacity:.
        /// </summary>
        public static string ShareBurnerTabTotalSpaceText {
            get {
                return ResourceManager.GetString("ShareBurnerTabTotalSpaceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output plus sources:.
        /// </summary>
        public static string ShareBurnerTabTotalTalmedorPlusVideoLabelContent {
            get {
                return ResourceManager.GetString("ShareBurnerTabTotalTalmedorPlusVideoLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unknown error occurred (error {0})..
        /// </summary>
        public static string ShareBurnerTabUnknownErrorMessageBoxMessage {
            get {
                return ResourceManager.GetString("ShareBurnerTabUnknownErrorMessageBoxMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Formats the string ShareBurnerTabUnknownErrorMessageBoxMessage with the given argument.
        /// </summary>
        public static string ShareBurnerTabUnknownErrorMessageBoxMessageFormat(object arg0) {
            return string.Format(resourceCulture, ShareBurnerTabUnknownErrorMessageBoxMessage, arg0);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning error.
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageBurnError {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageBurnError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A file to burn is missing..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageBurnFileMissing {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageBurnFileMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner settings are missing..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageConfigMissing {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageConfigMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner is busy..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageDeviceBusy {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageDeviceBusy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner is in use by another program..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageDeviceInUse {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageDeviceInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning failed..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageError {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The files could not be prepared for burning..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageImportFailed {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageImportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning failed because of an internal error..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageInternalError {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageInternalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No burner was found..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageNoBurningDevice {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageNoBurningDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no disc in the burner..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageNoDisc {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageNoDisc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner cannot burn DVDs..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageNotDVDBurner {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageNotDVDBurner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner cannot burn SVCDs..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageNotSVCDBurner {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageNotSVCDBurner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The burner cannot burn VCDs..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageNotVCDBurner {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageNotVCDBurner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Burning failed for an unknown reason..
        /// </summary>
        public static string ShareBurnerTabstrBurnErrorMessageUnknownError {
            get {
                return ResourceManager.GetString("ShareBurnerTabstrBurnErrorMessageUnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your videos use both NTSC and PAL..
        /// </summary>
        public static string ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextMixedSystem {
            get {
                return ResourceManager.GetString("ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextMixedSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your videos use NTSC..
        /// </summary>
        public static string ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextNTSCSystem {
            get {
                return ResourceManager.GetString("ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextNTSCSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your videos use PAL..
        /// </summary>
        public static string ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextPALSystem {
            get {
                return ResourceManager.GetString("ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextPALSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The TV system of your videos is unknown..
        /// </summary>
        public static string ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextUnknownSystem {
            get {
                return ResourceManager.GetString("ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextUnknownSystem", resourceCulture);
            }
        }
    }
}
