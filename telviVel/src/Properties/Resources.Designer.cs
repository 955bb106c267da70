namespace telviVel.Properties {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The program's strings (Resources.resx). A "...Format" string is read through a method that
    /// fills its {0}, {1} placeholders with string.Format.
    /// </summary>
    public class Resources {

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("telviVel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture used for every lookup; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string Get(string name) {
            return ResourceManager.GetString(name, resourceCulture);
        }

        public static string CogenRegisterFailedMsgFormat(string arg0) {
            return string.Format(resourceCulture, Get("CogenRegisterFailedMsgFormat"), arg0);
        }

        public static string EmailFormatInvalid {
            get { return Get("EmailFormatInvalid"); }
        }

        public static string MVAppTitle {
            get { return Get("MVAppTitle"); }
        }

        public static string MVAppTitleBasic {
            get { return Get("MVAppTitleBasic"); }
        }

        public static string MVAppTitlePro {
            get { return Get("MVAppTitlePro"); }
        }

        public static string MVAutoRecoverPromptFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVAutoRecoverPromptFormat"), arg0);
        }

        public static string MVAutoRecoverTitle {
            get { return Get("MVAutoRecoverTitle"); }
        }

        public static string MVBasicMainMusicPanelLbl {
            get { return Get("MVBasicMainMusicPanelLbl"); }
        }

        public static string MVBasicMainVisualPanelLbl {
            get { return Get("MVBasicMainVisualPanelLbl"); }
        }

        public static string MVCogenExceedMaxActivation {
            get { return Get("MVCogenExceedMaxActivation"); }
        }

        public static string MVCogenInvalidKeyActivation {
            get { return Get("MVCogenInvalidKeyActivation"); }
        }

        public static string MVCogenMissingBrowser {
            get { return Get("MVCogenMissingBrowser"); }
        }

        public static string MVCogenNoInternetConn {
            get { return Get("MVCogenNoInternetConn"); }
        }

        public static string MVEnableLoggingFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVEnableLoggingFormat"), arg0);
        }

        public static string MVGeneralArtisticIntelligence {
            get { return Get("MVGeneralArtisticIntelligence"); }
        }

        public static string MVGeneralBtnCancel {
            get { return Get("MVGeneralBtnCancel"); }
        }

        public static string MVGeneralBtnClose {
            get { return Get("MVGeneralBtnClose"); }
        }

        public static string MVGeneralBtnExit {
            get { return Get("MVGeneralBtnExit"); }
        }

        public static string MVGeneralBtnLocateFile {
            get { return Get("MVGeneralBtnLocateFile"); }
        }

        public static string MVGeneralBtnLocateMissingFile {
            get { return Get("MVGeneralBtnLocateMissingFile"); }
        }

        public static string MVGeneralBtnMute {
            get { return Get("MVGeneralBtnMute"); }
        }

        public static string MVGeneralBtnPause {
            get { return Get("MVGeneralBtnPause"); }
        }

        public static string MVGeneralBtnPlay {
            get { return Get("MVGeneralBtnPlay"); }
        }

        public static string MVGeneralBtnUnmute {
            get { return Get("MVGeneralBtnUnmute"); }
        }

        public static string MVGeneralEstTime {
            get { return Get("MVGeneralEstTime"); }
        }

        public static string MVGeneralFailedAnalyzeMsg {
            get { return Get("MVGeneralFailedAnalyzeMsg"); }
        }

        public static string MVGeneralFileSizeBytes {
            get { return Get("MVGeneralFileSizeBytes"); }
        }

        public static string MVGeneralFileUnsupportedTitle {
            get { return Get("MVGeneralFileUnsupportedTitle"); }
        }

        public static string MVGeneralFolderAccessDeniedMsg {
            get { return Get("MVGeneralFolderAccessDeniedMsg"); }
        }

        public static string MVGeneralHelpMissing {
            get { return Get("MVGeneralHelpMissing"); }
        }

        public static string MVGeneralLblDuration {
            get { return Get("MVGeneralLblDuration"); }
        }

        public static string MVGeneralLblVisSelectionPicMany {
            get { return Get("MVGeneralLblVisSelectionPicMany"); }
        }

        public static string MVGeneralLblVisSelectionPicManyVidMany {
            get { return Get("MVGeneralLblVisSelectionPicManyVidMany"); }
        }

        public static string MVGeneralLblVisSelectionPicManyVidOne {
            get { return Get("MVGeneralLblVisSelectionPicManyVidOne"); }
        }

        public static string MVGeneralLblVisSelectionPicOneVidMany {
            get { return Get("MVGeneralLblVisSelectionPicOneVidMany"); }
        }

        public static string MVGeneralLblVisSelectionPicOneVidOne {
            get { return Get("MVGeneralLblVisSelectionPicOneVidOne"); }
        }

        public static string MVGeneralLblVisSelectionVidMany {
            get { return Get("MVGeneralLblVisSelectionVidMany"); }
        }

        public static string MVGeneralMagicMoments {
            get { return Get("MVGeneralMagicMoments"); }
        }

        public static string MVGeneralNewTalmedor {
            get { return Get("MVGeneralNewTalmedor"); }
        }

        public static string MVGeneralNewmuveeStr {
            get { return Get("MVGeneralNewmuveeStr"); }
        }

        public static string MVGeneralVoiceOver {
            get { return Get("MVGeneralVoiceOver"); }
        }

        public static string MVHPTrialNotActivated {
            get { return Get("MVHPTrialNotActivated"); }
        }

        public static string MVInstallHDDialogtxtBlkInStallAC3 {
            get { return Get("MVInstallHDDialogtxtBlkInStallAC3"); }
        }

        public static string MVInstallHDDialogtxtBlkInStallHD {
            get { return Get("MVInstallHDDialogtxtBlkInStallHD"); }
        }

        public static string MVLoadNewerProj {
            get { return Get("MVLoadNewerProj"); }
        }

        public static string MVMainAddMusicTitle {
            get { return Get("MVMainAddMusicTitle"); }
        }

        public static string MVMainAddPicVidTitle {
            get { return Get("MVMainAddPicVidTitle"); }
        }

        public static string MVMainBasicShareComputerBtn {
            get { return Get("MVMainBasicShareComputerBtn"); }
        }

        public static string MVMainBasicShareFacebookBtn {
            get { return Get("MVMainBasicShareFacebookBtn"); }
        }

        public static string MVMainBasicShareShwupBtn {
            get { return Get("MVMainBasicShareShwupBtn"); }
        }

        public static string MVMainBasicShareYouTubeBtn {
            get { return Get("MVMainBasicShareYouTubeBtn"); }
        }

        public static string MVMainBasicShareiPodBtn {
            get { return Get("MVMainBasicShareiPodBtn"); }
        }

        public static string MVMainBtnMainGetMoreStyles {
            get { return Get("MVMainBtnMainGetMoreStyles"); }
        }

        public static string MVMainFailedAnalyzingMediaMsg {
            get { return Get("MVMainFailedAnalyzingMediaMsg"); }
        }

        public static string MVMainFeedbackOptionDescription {
            get { return Get("MVMainFeedbackOptionDescription"); }
        }

        public static string MVMainFeedbackOptionLearnMore {
            get { return Get("MVMainFeedbackOptionLearnMore"); }
        }

        public static string MVMainFeedbackOptionTitleFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVMainFeedbackOptionTitleFormat"), arg0);
        }

        public static string MVMainMakingErrInternalErr {
            get { return Get("MVMainMakingErrInternalErr"); }
        }

        public static string MVMainMakingErrLimitedMedia {
            get { return Get("MVMainMakingErrLimitedMedia"); }
        }

        public static string MVMainMakingErrTitle {
            get { return Get("MVMainMakingErrTitle"); }
        }

        public static string MVMainMenuItemAboutFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVMainMenuItemAboutFormat"), arg0);
        }

        public static string MVMainMenuItemCommunity {
            get { return Get("MVMainMenuItemCommunity"); }
        }

        public static string MVMainMenuItemFeedback {
            get { return Get("MVMainMenuItemFeedback"); }
        }

        public static string MVMainMenuItemFile {
            get { return Get("MVMainMenuItemFile"); }
        }

        public static string MVMainMenuItemFreeRegistration {
            get { return Get("MVMainMenuItemFreeRegistration"); }
        }

        public static string MVMainMenuItemHelp {
            get { return Get("MVMainMenuItemHelp"); }
        }

        public static string MVMainMenuItemNewProj {
            get { return Get("MVMainMenuItemNewProj"); }
        }

        public static string MVMainMenuItemOnlineSupport {
            get { return Get("MVMainMenuItemOnlineSupport"); }
        }

        public static string MVMainMenuItemOpenProj {
            get { return Get("MVMainMenuItemOpenProj"); }
        }

        public static string MVMainMenuItemProdKey {
            get { return Get("MVMainMenuItemProdKey"); }
        }

        public static string MVMainMenuItemQuickTour {
            get { return Get("MVMainMenuItemQuickTour"); }
        }

        public static string MVMainMenuItemSaveProj {
            get { return Get("MVMainMenuItemSaveProj"); }
        }

        public static string MVMainMenuItemSaveProjAs {
            get { return Get("MVMainMenuItemSaveProjAs"); }
        }

        public static string MVMainMenuItemSaveShare {
            get { return Get("MVMainMenuItemSaveShare"); }
        }

        public static string MVMainMenuItemUpdate {
            get { return Get("MVMainMenuItemUpdate"); }
        }

        public static string MVMainMenuItemUsingAPFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVMainMenuItemUsingAPFormat"), arg0);
        }

        public static string MVMainMenuShortcutNewProj {
            get { return Get("MVMainMenuShortcutNewProj"); }
        }

        public static string MVMainMenuShortcutOpenProj {
            get { return Get("MVMainMenuShortcutOpenProj"); }
        }

        public static string MVMainMenuShortcutSaveProj {
            get { return Get("MVMainMenuShortcutSaveProj"); }
        }

        public static string MVMainMsgAddingMedia {
            get { return Get("MVMainMsgAddingMedia"); }
        }

        public static string MVMainMsgAutoLocateFilePrompt {
            get { return Get("MVMainMsgAutoLocateFilePrompt"); }
        }

        public static string MVMainMsgCantAutoSplit {
            get { return Get("MVMainMsgCantAutoSplit"); }
        }

        public static string MVMainMsgClosingProjSavePrompt {
            get { return Get("MVMainMsgClosingProjSavePrompt"); }
        }

        public static string MVMainMsgClosingProjSavePromptTitle {
            get { return Get("MVMainMsgClosingProjSavePromptTitle"); }
        }

        public static string MVMainMsgEnhanceImage {
            get { return Get("MVMainMsgEnhanceImage"); }
        }

        public static string MVMainMsgFileMissing {
            get { return Get("MVMainMsgFileMissing"); }
        }

        public static string MVMainMsgFileMissingDuringMake {
            get { return Get("MVMainMsgFileMissingDuringMake"); }
        }

        public static string MVMainMsgFileNotSupported {
            get { return Get("MVMainMsgFileNotSupported"); }
        }

        public static string MVMainMsgFileUnsupported {
            get { return Get("MVMainMsgFileUnsupported"); }
        }

        public static string MVMainMsgLoadingMedia {
            get { return Get("MVMainMsgLoadingMedia"); }
        }

        public static string MVMainMsgMusicIdxInProjIsWrong {
            get { return Get("MVMainMsgMusicIdxInProjIsWrong"); }
        }

        public static string MVMainMsgNotUseWithThisStyle {
            get { return Get("MVMainMsgNotUseWithThisStyle"); }
        }

        public static string MVMainMsgQTInstallRequiredFormat(string arg0, string arg1) {
            return string.Format(resourceCulture, Get("MVMainMsgQTInstallRequiredFormat"), arg0, arg1);
        }

        public static string MVMainMsgSavingProj {
            get { return Get("MVMainMsgSavingProj"); }
        }

        public static string MVMainMsgShareIfNoBatchList {
            get { return Get("MVMainMsgShareIfNoBatchList"); }
        }

        public static string MVMainMsgSharingSavePrompt {
            get { return Get("MVMainMsgSharingSavePrompt"); }
        }

        public static string MVMainMsgStyleLocked {
            get { return Get("MVMainMsgStyleLocked"); }
        }

        public static string MVMainMsgStyleLockedTitle {
            get { return Get("MVMainMsgStyleLockedTitle"); }
        }

        public static string MVMainMsgStyleNeeded {
            get { return Get("MVMainMsgStyleNeeded"); }
        }

        public static string MVMainMsgStyleNeededTitle {
            get { return Get("MVMainMsgStyleNeededTitle"); }
        }

        public static string MVMainMsgVOMissingDuringMake {
            get { return Get("MVMainMsgVOMissingDuringMake"); }
        }

        public static string MVMainMsgVisualNeeded {
            get { return Get("MVMainMsgVisualNeeded"); }
        }

        public static string MVMainMsgVisualNeededTitle {
            get { return Get("MVMainMsgVisualNeededTitle"); }
        }

        public static string MVMainNoPhotoForCaption {
            get { return Get("MVMainNoPhotoForCaption"); }
        }

        public static string MVMainNoUpdates {
            get { return Get("MVMainNoUpdates"); }
        }

        public static string MVMainOpenDlgFilterMusics {
            get { return Get("MVMainOpenDlgFilterMusics"); }
        }

        public static string MVMainOpenDlgFilterPictures {
            get { return Get("MVMainOpenDlgFilterPictures"); }
        }

        public static string MVMainOpenDlgFilterPicturesVideos {
            get { return Get("MVMainOpenDlgFilterPicturesVideos"); }
        }

        public static string MVMainOpenDlgFilterPicturesVideosNoMpeg {
            get { return Get("MVMainOpenDlgFilterPicturesVideosNoMpeg"); }
        }

        public static string MVMainOpenFileDlgFilterOpenProjFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVMainOpenFileDlgFilterOpenProjFormat"), arg0);
        }

        public static string MVMainOpenProj {
            get { return Get("MVMainOpenProj"); }
        }

        public static string MVMainPreviewBuffering {
            get { return Get("MVMainPreviewBuffering"); }
        }

        public static string MVMainProjCantLoadMsg {
            get { return Get("MVMainProjCantLoadMsg"); }
        }

        public static string MVMainSaveFileDlgFilterSaveProjFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVMainSaveFileDlgFilterSaveProjFormat"), arg0);
        }

        public static string MVMainSaveProjAs {
            get { return Get("MVMainSaveProjAs"); }
        }

        public static string MVMainSwitchToNormalScreen {
            get { return Get("MVMainSwitchToNormalScreen"); }
        }

        public static string MVMainSwitchToWideScreen {
            get { return Get("MVMainSwitchToWideScreen"); }
        }

        public static string MVMainTooltipFirstWideVideo {
            get { return Get("MVMainTooltipFirstWideVideo"); }
        }

        public static string MVMainVisualCollapse {
            get { return Get("MVMainVisualCollapse"); }
        }

        public static string MVMainVisualExpand {
            get { return Get("MVMainVisualExpand"); }
        }

        public static string MVMainWaterMarkGuide1Description {
            get { return Get("MVMainWaterMarkGuide1Description"); }
        }

        public static string MVMainWaterMarkGuide2Description {
            get { return Get("MVMainWaterMarkGuide2Description"); }
        }

        public static string MVMainWaterMarkGuide3Description {
            get { return Get("MVMainWaterMarkGuide3Description"); }
        }

        public static string MVMainWaterMarkGuide4Description {
            get { return Get("MVMainWaterMarkGuide4Description"); }
        }

        public static string MVPersonalizeBtnStartRecord {
            get { return Get("MVPersonalizeBtnStartRecord"); }
        }

        public static string MVPersonalizeBtnStopRecord {
            get { return Get("MVPersonalizeBtnStopRecord"); }
        }

        public static string MVPersonalizeCalculatingProgressBarLabel {
            get { return Get("MVPersonalizeCalculatingProgressBarLabel"); }
        }

        public static string MVPersonalizeDurVidDetails2Format(string arg0, string arg1) {
            return string.Format(resourceCulture, Get("MVPersonalizeDurVidDetails2Format"), arg0, arg1);
        }

        public static string MVPersonalizeDurVidDetails3Format(string arg0) {
            return string.Format(resourceCulture, Get("MVPersonalizeDurVidDetails3Format"), arg0);
        }

        public static string MVPersonalizeHyplnkDurPicDurAutoCalc {
            get { return Get("MVPersonalizeHyplnkDurPicDurAutoCalc"); }
        }

        public static string MVPersonalizeInvalidDurationErrorMessage {
            get { return Get("MVPersonalizeInvalidDurationErrorMessage"); }
        }

        public static string MVPersonalizeLblDurPicVidDurationTime {
            get { return Get("MVPersonalizeLblDurPicVidDurationTime"); }
        }

        public static string MVPersonalizeOpenDlgBgImageTitle {
            get { return Get("MVPersonalizeOpenDlgBgImageTitle"); }
        }

        public static string MVPersonalizeOpenDlgWatermarkImageTitle {
            get { return Get("MVPersonalizeOpenDlgWatermarkImageTitle"); }
        }

        public static string MVPersonalizeStyleNeededForDurationCal {
            get { return Get("MVPersonalizeStyleNeededForDurationCal"); }
        }

        public static string MVPersonalizeVOMsgClipOverlapPrompt {
            get { return Get("MVPersonalizeVOMsgClipOverlapPrompt"); }
        }

        public static string MVPersonalizeVisualNeededForDurationCal {
            get { return Get("MVPersonalizeVisualNeededForDurationCal"); }
        }

        public static string MVPhotoDialogWindowTitle1 {
            get { return Get("MVPhotoDialogWindowTitle1"); }
        }

        public static string MVRTLMsgAnalysingMedia {
            get { return Get("MVRTLMsgAnalysingMedia"); }
        }

        public static string MVRTLMsgMakingMuvee {
            get { return Get("MVRTLMsgMakingMuvee"); }
        }

        public static string MVRTLMsgMakingTalmedor {
            get { return Get("MVRTLMsgMakingTalmedor"); }
        }

        public static string MVRTLStyleCataNameAllStyle {
            get { return Get("MVRTLStyleCataNameAllStyle"); }
        }

        public static string MVSaveNewerProj {
            get { return Get("MVSaveNewerProj"); }
        }

        public static string MVSavingFileAlreadyExistsMsgBoxTitle {
            get { return Get("MVSavingFileAlreadyExistsMsgBoxTitle"); }
        }

        public static string MVSavingOverwriteExistingFileMsgFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVSavingOverwriteExistingFileMsgFormat"), arg0);
        }

        public static string MVShareBtnApplyName {
            get { return Get("MVShareBtnApplyName"); }
        }

        public static string MVShareBtnBurn {
            get { return Get("MVShareBtnBurn"); }
        }

        public static string MVShareBtnBurnLatestTalmedor {
            get { return Get("MVShareBtnBurnLatestTalmedor"); }
        }

        public static string MVShareBtnBurnMultiTalmedor {
            get { return Get("MVShareBtnBurnMultiTalmedor"); }
        }

        public static string MVShareBtnRename {
            get { return Get("MVShareBtnRename"); }
        }

        public static string MVShareBtnSave {
            get { return Get("MVShareBtnSave"); }
        }

        public static string MVShareBtnShareLatestTalmedor {
            get { return Get("MVShareBtnShareLatestTalmedor"); }
        }

        public static string MVShareBtnShareMultiTalmedor {
            get { return Get("MVShareBtnShareMultiTalmedor"); }
        }

        public static string MVShareDupeNamesMsg {
            get { return Get("MVShareDupeNamesMsg"); }
        }

        public static string MVShareEmptyFileNameErrorMessage {
            get { return Get("MVShareEmptyFileNameErrorMessage"); }
        }

        public static string MVShareIllegalFileNameErrorMessageFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVShareIllegalFileNameErrorMessageFormat"), arg0);
        }

        public static string MVShareMainMarketingHookEmphasize {
            get { return Get("MVShareMainMarketingHookEmphasize"); }
        }

        public static string MVShareMainMarketingHookHyplnk {
            get { return Get("MVShareMainMarketingHookHyplnk"); }
        }

        public static string MVShareMainMarketingHookMessage2Format(string arg0) {
            return string.Format(resourceCulture, Get("MVShareMainMarketingHookMessage2Format"), arg0);
        }

        public static string MVShareMainMarketingHookMessageFormat(string arg0, string arg1) {
            return string.Format(resourceCulture, Get("MVShareMainMarketingHookMessageFormat"), arg0, arg1);
        }

        public static string MVUnsupportedDRM {
            get { return Get("MVUnsupportedDRM"); }
        }

        public static string MVVideoDialogMsgAnalysingPercent {
            get { return Get("MVVideoDialogMsgAnalysingPercent"); }
        }

        public static string MVVideoDialogMsgAnalysingPercentFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVVideoDialogMsgAnalysingPercentFormat"), arg0);
        }

        public static string MVVideoDialogMsgCaptionFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVVideoDialogMsgCaptionFormat"), arg0);
        }

        public static string MVVideoDialogMsgCrossshot {
            get { return Get("MVVideoDialogMsgCrossshot"); }
        }

        public static string MVVideoDialogMsgExcluded {
            get { return Get("MVVideoDialogMsgExcluded"); }
        }

        public static string MVVideoDialogMsgIncluded {
            get { return Get("MVVideoDialogMsgIncluded"); }
        }

        public static string MVVideoDialogMsgSplitPercent {
            get { return Get("MVVideoDialogMsgSplitPercent"); }
        }

        public static string MVVideoDialogMsgToolong {
            get { return Get("MVVideoDialogMsgToolong"); }
        }

        public static string MVVideoDialogWindowTitle1 {
            get { return Get("MVVideoDialogWindowTitle1"); }
        }

        public static string MVVideoDialogWindowTitle2 {
            get { return Get("MVVideoDialogWindowTitle2"); }
        }

        public static string MVWatermarkAddMusicDesc {
            get { return Get("MVWatermarkAddMusicDesc"); }
        }

        public static string MVWatermarkAddVisualDesc {
            get { return Get("MVWatermarkAddVisualDesc"); }
        }

        public static string MVWatermarkPreviewTalmedorDesc {
            get { return Get("MVWatermarkPreviewTalmedorDesc"); }
        }

        public static string MVWatermarkSelectStyleDesc {
            get { return Get("MVWatermarkSelectStyleDesc"); }
        }

        public static string MVWatermarkStepHeaderFormat(string arg0) {
            return string.Format(resourceCulture, Get("MVWatermarkStepHeaderFormat"), arg0);
        }

        public static string NoInternetConn {
            get { return Get("NoInternetConn"); }
        }

        public static string NoServerResponse {
            get { return Get("NoServerResponse"); }
        }

        public static string ProdKeyCompleteAllError {
            get { return Get("ProdKeyCompleteAllError"); }
        }

        public static string ProdKeyEmailNotMatched {
            get { return Get("ProdKeyEmailNotMatched"); }
        }

        public static string ProdKeysEmptyKey {
            get { return Get("ProdKeysEmptyKey"); }
        }

        public static string ProdKeysFirstTrialAfterSecondTrial {
            get { return Get("ProdKeysFirstTrialAfterSecondTrial"); }
        }

        public static string ProdKeysFirstTrialAgain {
            get { return Get("ProdKeysFirstTrialAgain"); }
        }

        public static string ProdKeysInvalidKey {
            get { return Get("ProdKeysInvalidKey"); }
        }

        public static string ProdKeysInvalidPeriod {
            get { return Get("ProdKeysInvalidPeriod"); }
        }

        public static string ProdKeysSecondTrialAgain {
            get { return Get("ProdKeysSecondTrialAgain"); }
        }

        public static string ProdKeysSecondTrialBeforeFirstTrial {
            get { return Get("ProdKeysSecondTrialBeforeFirstTrial"); }
        }

        public static string SavingOverwriteFailedMsgFormat(string arg0, string arg1) {
            return string.Format(resourceCulture, Get("SavingOverwriteFailedMsgFormat"), arg0, arg1);
        }

        public static string UpgradeEnjoyDays {
            get { return Get("UpgradeEnjoyDays"); }
        }

        public static string UpgradeThanksForBuyingFormat(string arg0) {
            return string.Format(resourceCulture, Get("UpgradeThanksForBuyingFormat"), arg0);
        }

    }
}
