using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections;
using System.IO;
using Toolbox;

namespace ExportBurnerTabDll
{
    /// <summary>
    /// Interaction logic for DVDAdvancedAuthoringWin.xaml
    /// </summary>
    public partial class DVDAdvancedAuthoringWin : Toolbox.Dialog
    {
        #region member variable

        private int m_numTalmedor = 0;

        private ArrayList m_strTalmedorNames = new ArrayList();

        private double defaultThemeFrameHeight = 35;
        private double defaultThemeFrameMargin = 3;

        //Parent burner tab
        private ShareBurnerTab parent = new ShareBurnerTab();

        //Disc tile font, default color, size, style, weight and alignment
        private String _strDiscTitleFont = "";
        private uint _uintTitleColor;
        private int _intTitleFontSize = -1;  //not customized
        private bool _bTitleFontStyle;
        private int _intTitleFontWeight = -1; //not customized
        private int _intTitleFontAlign = -1; // not customized

        //Label text font, default color, size, style, weight and alignment
        private String _strLabelTextFont = "";
        private uint _uintLabelTextColor;
        private int _intLabelFontSize = -1;  //not customized
        private bool _bLabelFontStyle;
        private int _intLabelFontWeight = -1; //not customized
        private int _intLabelFontAlign = -1;// not customized

        //string of ThemeBackground
        private string strThemeBackground = "";

        //used to retrieve the selected theme frame from the burner tab panel
        private int intSelectedFrameStyle;

        //replacement of resource size
        private System.Windows.Size defaultTextBoxLabelSize = new System.Windows.Size(65, 12.6);

        //used to save the defaulted background path
        private String sPreviewDefaultPath;

        //default text box
        private TextBox txtBox = new TextBox();

        //flags to check title font and label font changes.
        private bool m_bTitleFontChanged;
        private bool m_bLableFontChanged;


        #endregion

        #region properties

        private bool m_bThemeCustomized;

        /// <summary>
        /// indicate whether user customers the theme for advanced authoring
        /// </summary>
        public bool ThemeCustomized
        {
            get { return m_bThemeCustomized; }
            set { m_bThemeCustomized = value; }
        }
        #endregion

        #region constructor

        /// <summary>
        /// initializes a new instance of the DVDAdvancedAuthoringWin
        /// </summary>
        public DVDAdvancedAuthoringWin()
        {
            InitializeComponent();

            //initialize the textbox
            this.txtBox.Text = "";
        }

        /// <summary>
        /// called when DVDAdvancedAuthoringWin_ContentRendered is done,
        /// in this case, clpping the label text
        /// </summary>
        /// <param name="sender">the DVDAdvancedAuthoringWin_ContentRendered object that inkvoked this method</param>
        /// <param name="e">the event arg</param>
        private void DVDAdvancedAuthoringWin_ContentRendered(object sender, EventArgs e)
        {
            //the window isn't ready in the early rendering
            ClipDVDLabel1();
            ClipDVDLabel2();
            ClipDVDLabel3();
            ClipDVDLabel4();
        }

        /// <summary>
        /// load the XAML file with DVD theme frame
        /// read out from the control of PivotFile component
        /// </summary>
        private void FillComboFrameStyle()
        {
            // get the number of the themes in DVD
            int numOfFrames = 0;
            BurnerEngine.m_ExportBurnerTab.GetThemesFrameCount(ref numOfFrames);

            for (int i = 0; i < numOfFrames; i++)
            {
                String themeFramename = "";
                BurnerEngine.m_ExportBurnerTab.GetThemeFrameNameAt(i, ref themeFramename);
                this.ComboFrameStyle.Items.Add(themeFramename);
            }
        }

        /// <summary>
        /// called to retrieves the previous disc title parameter back
        /// in this case, Disc Title, size, style, weight and align
        /// </summary>
        /// <param name="strDiscTitle">the discTitle </param>
        public void RetrieveDiscTitle(String strDiscTitle)
        {
            //For HintedTextBox
            HTxtBoxDiscTitle.Text = strDiscTitle;

            //For standard textbox
            System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(_strDiscTitleFont);
            double fontSize = _intTitleFontSize;
            // Zero, or -1 meaning "not customized", falls back to 10 for the title.
            if (fontSize <= 0)
            {
                fontSize = 10;
            }
            FontStyle fontStyle = (_bTitleFontStyle) ? FontStyles.Italic : FontStyles.Normal;
            // Only a weight of exactly 700 counts as bold; every other value is shown as normal.
            FontWeight fontWeight = (_intTitleFontWeight == 700) ? FontWeights.Bold : FontWeights.Normal;
            System.Windows.Media.Brush fontColor = ConvertColorValueToBrush(_uintTitleColor);

            this.txtBoxDiscTitle.FontFamily = fontFamily;
            this.txtBoxDiscTitle.FontStyle = fontStyle;
            this.txtBoxDiscTitle.FontSize = fontSize;
            this.txtBoxDiscTitle.FontWeight = fontWeight;
            this.txtBoxDiscTitle.Foreground = fontColor;
        }

        /// <summary>
        /// called to retrieve the default theme background information back
        /// in this case background path
        /// </summary>
        /// <param name="intDefaultThemeIndex">index of the default theme</param>
        public void RetrieveDefaultTheme(int intDefaultThemeIndex)
        {
            VisualSource Visualsrc = new VisualSource();

            // The default preview path is stored so that later steps can tell a custom background
            // from the default one and return to it with Delete.
            this.sPreviewDefaultPath = BurnerEngine.m_ExportBurnerTab.GetThemePreviewFilePath(intDefaultThemeIndex);
            this.TxtBoxBackgroundPath.Text = this.sPreviewDefaultPath;
            Visualsrc.ThumbPath = this.sPreviewDefaultPath;
            ImgThemePreview.DataContext = Visualsrc;
        }

        /// <summary>
        /// called when to retrieve parent window
        /// </summary>
        /// <param name="myParent">your own parent window</param>
        public void RetrieveParent(ShareBurnerTab myParent)
        {
            parent = myParent;
        }

        /// <summary>
        /// called to retrieve label parameter back
        /// in this case, lableFont, color by int, font size, whether the style is italic, textweight, web-supported font type
        /// </summary>
        /// <param name="strLabelFont">lable font</param>
        /// <param name="uintLabColor">color retrieved from FontDialog</param>
        /// <param name="intLabSize">inner size of label text</param>
        /// <param name="bLabStyle">style of the text italic or non italic</param>
        /// <param name="intLabWeight">weight of the label text bold or regular</param>
        /// <param name="intLabAlign">alignment of text</param>
        public void RetrieveLabelFont(String strLabelFont, uint uintLabColor, int intLabSize,
                                    bool bLabStyle, int intLabWeight, int intLabAlign)
        {
            // These values are kept so that Cancel can push them back to the parent if the label
            // font is changed in this dialog.
            _strLabelTextFont = strLabelFont;
            _uintLabelTextColor = uintLabColor;
            _intLabelFontSize = intLabSize;
            _bLabelFontStyle = bLabStyle;
            _intLabelFontWeight = intLabWeight;
            _intLabelFontAlign = intLabAlign;

            System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(_strLabelTextFont);
            double fontSize = _intLabelFontSize;
            // Zero, or -1 meaning "not customized", falls back to 8 for labels.
            if (fontSize <= 0)
            {
                fontSize = 8;
            }
            FontStyle fontStyle = (_bLabelFontStyle) ? FontStyles.Italic : FontStyles.Normal;
            FontWeight fontWeight = (_intLabelFontWeight == 700) ? FontWeights.Bold : FontWeights.Normal;
            System.Windows.Media.Brush fontColor = ConvertColorValueToBrush(_uintLabelTextColor);

            txtBox.FontFamily = fontFamily;
            txtBox.FontStyle = fontStyle;
            txtBox.FontSize = fontSize;
            txtBox.FontWeight = fontWeight;
            txtBox.Foreground = fontColor;
        }

        /// <summary>
        /// called to retrieve selected tile frame
        /// in this case, selected frame
        /// </summary>
        /// <param name="intSelectedTF">The selected theme frame index</param>
        public void RetrieveSelectedThemeFrame(uint intSelectedTF)
        {
            // Setting SelectedIndex raises SelectionChanged, which redraws the preview with the
            // current item list.
            intSelectedFrameStyle = (int)intSelectedTF;
            this.ComboFrameStyle.SelectedIndex = this.intSelectedFrameStyle;
        }

        /// <summary>
        /// called to retrieve title font back
        /// in this case, TitleFont, color by int, font size, whether the style is italic, textweight, web-supported font type
        /// </summary>
        /// <param name="strLabelFont">title font</param>
        /// <param name="uintLabColor">color retrieved from FontDialog</param>
        /// <param name="intLabSize">inner size of title text</param>
        /// <param name="bLabStyle">style of the text italic or non italic</param>
        /// <param name="intLabWeight">weight of the title text bold or regular</param>
        /// <param name="intLabAlign">alignment of text</param>
        public void RetrieveTitleFont(String strLabelFont, uint uintLabColor, int intLabSize,
                                    bool bLabStyle, int intLabWeight, int intLabAlign)
        {
            // This only stores the values. The hidden title text box takes them on when
            // RetrieveDiscTitle runs, so this must be called before it.
            _strDiscTitleFont = strLabelFont;
            _uintTitleColor = uintLabColor;
            _intTitleFontSize = intLabSize;
            _bTitleFontStyle = bLabStyle;
            _intTitleFontWeight = intLabWeight;
            _intTitleFontAlign = intLabAlign;
        }

        /// <summary>
        /// called to update theme background
        /// in this case, theme background may be custermized or not
        /// </summary>
        /// <param name="strThemeB">theme background</param>
        public void RetrieveThemeBackground(string strThemeB)
        {
            this.strThemeBackground = strThemeB;
        }

        /// <summary>
        /// update Theme DVD Background with image path
        /// </summary>
        /// <param name="backgroundThemePath">the background path</param>
        private void UpdateThemeBackground(string backgroundThemePath)
        {
            VisualSource Visualsrc = new VisualSource();
            Visualsrc.ThumbPath = backgroundThemePath;

            //use the DataBinding to update the Theme background
            this.ImgThemeBackground.DataContext = Visualsrc;
            this.TxtBoxBackgroundPath.Text = backgroundThemePath;
        }

        /// <summary>
        /// update Theme DVD frame Preview with number and images (of movee)
        /// </summary>
        /// <param name="nTalmedorCount">number of talmedor</param>
        /// <param name="strTalmedorNames">array of talmedor names</param>
        private void UpdateThemeFramePreview(int nTalmedorCount, ArrayList strTalmedorNames)
        {
            //first initialise all the themeframes
            DVDFrame1.LabelText = "";
            // Every frame is first reset to empty, so frames beyond the current count show
            // nothing; the unreal path is what the frames receive when there is no picture.
            DVDFrame1.ThumbPath = "C:\\nopath.nopath";
            DVDFrame1.FramePreviewPath = "C:\\nopath.nopath";

            DVDFrame2.LabelText = "";
            DVDFrame2.ThumbPath = "C:\\nopath.nopath";
            DVDFrame2.FramePreviewPath = "C:\\nopath.nopath";

            DVDFrame3.LabelText = "";
            DVDFrame3.ThumbPath = "C:\\nopath.nopath";
            DVDFrame3.FramePreviewPath = "C:\\nopath.nopath";

            DVDFrame4.LabelText = "";
            DVDFrame4.ThumbPath = "C:\\nopath.nopath";
            DVDFrame4.FramePreviewPath = "C:\\nopath.nopath";

            DVDFrame1.FrameHeight = defaultThemeFrameHeight;
            // Width keeps an 80:66 aspect ratio against the height. Example: 35 * 80 / 66 is about
            // 42.4.
            DVDFrame1.FrameWidth = defaultThemeFrameHeight * 80 / 66;
            DVDFrame2.FrameHeight = defaultThemeFrameHeight;
            DVDFrame2.FrameWidth = defaultThemeFrameHeight * 80 / 66;
            DVDFrame3.FrameHeight = defaultThemeFrameHeight;
            DVDFrame3.FrameWidth = defaultThemeFrameHeight * 80 / 66;
            DVDFrame4.FrameHeight = defaultThemeFrameHeight;
            DVDFrame4.FrameWidth = defaultThemeFrameHeight * 80 / 66;

            // check for more than four movees
            if ((nTalmedorCount) > 4)
            {
                this.ButtonNextDummy.Visibility = Visibility.Visible;
            }
            else
            {
                this.ButtonNextDummy.Visibility = Visibility.Hidden;
            }

            // With no items the frames stay reset and the layout alignment is left unchanged.
            if (nTalmedorCount <= 0)
            {
                return;
            }

            int intThemeLayout = BurnerEngine.m_ExportBurnerTab.GetThemeLayout();
            switch (intThemeLayout)
            {
                case (int)ExportBurnerTabLib._MVBURNER_THEME_LAYOUT.MVBURNER_THEME_LAYOUT_LEFT_ANCHOR:
                    this.GridDVDFrames.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    break;
                case (int)ExportBurnerTabLib._MVBURNER_THEME_LAYOUT.MVBURNER_THEME_LAYOUT_CENTER:
                    this.GridDVDFrames.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    break;
                case (int)ExportBurnerTabLib._MVBURNER_THEME_LAYOUT.MVBURNER_THEME_LAYOUT_RIGHT_ANCHOR:
                    this.GridDVDFrames.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    break;
                default:
                    this.GridDVDFrames.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    break;
            }

            String themeFrameThumbFolder = "";
            BurnerEngine.m_ExportBurnerTab.GetThemeFrameThumbFolder(ref themeFrameThumbFolder);
            DirectoryInfo themefrmThumbFolder = new DirectoryInfo(themeFrameThumbFolder);
            if (!themefrmThumbFolder.Exists)
            {
                //themeFrame thumb folder doesn't exist
                return;
            }

            // Thumbnails are matched to items purely by their position in the folder listing, so
            // item n uses the nth file. An item past the last file keeps the empty thumbnail.
            FileInfo[] themeFrameThumbs = themefrmThumbFolder.GetFiles();

            //get the theme frame information
            String themeFrameImage = "";
            BurnerEngine.m_ExportBurnerTab.GetThemeFrameDisplayFileAt(intSelectedFrameStyle, ref themeFrameImage);

            //theme frame image doesn't exists
            if ((themeFrameImage == null) || (themeFrameImage.Trim() == ""))
            {
                return;
            }

            //FontFamily
            System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(_strLabelTextFont);
            // The preview label is drawn at 0.6 of the stored size. The -1 "not customized" value
            // gives a negative size and falls back to 6. Example: a size of 12 is drawn at 7.2.
            double fontSize = _intLabelFontSize * 0.6;
            if (fontSize <= 0)
            {
                fontSize = 6;
            }
            FontStyle fontStyle = (_bLabelFontStyle) ? FontStyles.Italic : FontStyles.Normal;
            FontWeight fontWeight = (_intLabelFontWeight == 700) ? FontWeights.Bold : FontWeights.Normal;
            System.Windows.Media.Brush fontColor = ConvertColorValueToBrush(_uintLabelTextColor);


            int movee;
            // Only the first four items reach a frame; the default branch ignores the rest.
            // strTalmedorNames must hold at least nTalmedorCount entries.
            for (movee = 1; movee <= nTalmedorCount; movee++)
            {
                string newTalmedorName = "";
                string thumbPath = (movee <= themeFrameThumbs.Length) ? themeFrameThumbs[movee - 1].FullName : "C:\\nopath.nopath";
                // Slot n is the (n-1)th item: frames 1 and 2 fill the top row, frames 3 and 4 the
                // bottom row.
                switch (movee - 1)
                {
                    case 0:
                        newTalmedorName = GetTalmedorName((string)strTalmedorNames[movee - 1]);
                        DVDFrame1.LabelText = newTalmedorName;
                        DVDFrame1.ThumbPath = thumbPath;
                        DVDFrame1.FramePreviewPath = themeFrameImage;

                        DVDFrame1.FrameHeight = defaultThemeFrameHeight;
                        DVDFrame1.FrameWidth = defaultThemeFrameHeight * 80 / 66;
                        DVDFrame1.FrameBorder = new Thickness(defaultThemeFrameMargin);
                        DVDFrame1.Margin = new Thickness(defaultThemeFrameMargin);

                        DVDFrame1.LabelTextFont = fontFamily;
                        DVDFrame1.LabelTextSize = fontSize;
                        DVDFrame1.LabelTextStyle = fontStyle;
                        DVDFrame1.LabelTextFontWeight = fontWeight;
                        DVDFrame1.LabelTextColor = fontColor;

                        break;

                    case 1:
                        newTalmedorName = GetTalmedorName((string)strTalmedorNames[movee - 1]);
                        DVDFrame2.LabelText = newTalmedorName;
                        DVDFrame2.ThumbPath = thumbPath;
                        DVDFrame2.FramePreviewPath = themeFrameImage;

                        DVDFrame2.FrameHeight = defaultThemeFrameHeight;
                        DVDFrame2.FrameWidth = defaultThemeFrameHeight * 80 / 66;
                        DVDFrame2.FrameBorder = new Thickness(defaultThemeFrameMargin);
                        DVDFrame2.Margin = new Thickness(defaultThemeFrameMargin);

                        DVDFrame2.LabelTextFont = fontFamily;
                        DVDFrame2.LabelTextSize = fontSize;
                        DVDFrame2.LabelTextStyle = fontStyle;
                        DVDFrame2.LabelTextFontWeight = fontWeight;
                        DVDFrame2.LabelTextColor = fontColor;

                        break;

                    case 2:
                        newTalmedorName = GetTalmedorName((string)strTalmedorNames[movee - 1]);
                        DVDFrame3.LabelText = newTalmedorName;
                        DVDFrame3.ThumbPath = thumbPath;
                        DVDFrame3.FramePreviewPath = themeFrameImage;

                        DVDFrame3.FrameHeight = defaultThemeFrameHeight;
                        DVDFrame3.FrameWidth = defaultThemeFrameHeight * 80 / 66;
                        DVDFrame3.FrameBorder = new Thickness(defaultThemeFrameMargin);
                        DVDFrame3.Margin = new Thickness(defaultThemeFrameMargin);

                        DVDFrame3.LabelTextFont = fontFamily;
                        DVDFrame3.LabelTextSize = fontSize;
                        DVDFrame3.LabelTextStyle = fontStyle;
                        DVDFrame3.LabelTextFontWeight = fontWeight;
                        DVDFrame3.LabelTextColor = fontColor;

                        break;

                    case 3:
                        newTalmedorName = GetTalmedorName((string)strTalmedorNames[movee - 1]);
                        DVDFrame4.LabelText = newTalmedorName;
                        DVDFrame4.ThumbPath = thumbPath;
                        DVDFrame4.FramePreviewPath = themeFrameImage;

                        DVDFrame4.FrameHeight = defaultThemeFrameHeight;
                        DVDFrame4.FrameWidth = defaultThemeFrameHeight * 80 / 66;
                        DVDFrame4.FrameBorder = new Thickness(defaultThemeFrameMargin);
                        DVDFrame4.Margin = new Thickness(defaultThemeFrameMargin);

                        DVDFrame4.LabelTextFont = fontFamily;
                        DVDFrame4.LabelTextSize = fontSize;
                        DVDFrame4.LabelTextStyle = fontStyle;
                        DVDFrame4.LabelTextFontWeight = fontWeight;
                        DVDFrame4.LabelTextColor = fontColor;

                        break;

                    default:
                        break;
                }
            }
            themeFrameThumbs = null;
            themefrmThumbFolder = null;
        }

        /// <summary>
        ///  update Theme DVD frame Preview with number and imagess
        /// </summary>
        /// <param name="newNumTalmedor">number of talmedor in the preview pivot file</param>
        /// <param name="strTalmedorNames">name of the talmedor files in the preview pivot file</param>
        public void UpdateNumberOfTalmedor(int newNumTalmedor, ArrayList strTalmedorNames)
        {
            // The count and the names are kept because a change of frame style redraws the preview
            // from these stored values.
            this.m_numTalmedor = newNumTalmedor;
            this.m_strTalmedorNames = strTalmedorNames;
            UpdateThemeFramePreview(this.m_numTalmedor, strTalmedorNames);
        }

        #endregion

        #region events handler

        /// <summary>
        /// called when DVDAdvancedAuthoringWin_Loaded is done
        /// </summary>
        /// <param name="sender">DVDAdvancedAuthoringWin object that invoked this method</param>
        /// <param name="e">the event arg</param>
        private void DVDAdvancedAuthoringWin_Loaded(object sender, RoutedEventArgs e)
        {
            // The combo is filled on load; the frame index kept by RetrieveSelectedThemeFrame is applied now.
            FillComboFrameStyle();
            this.ComboFrameStyle.SelectedIndex = this.intSelectedFrameStyle;
            // Update Theme Background if not null
            if ((strThemeBackground == null) || (strThemeBackground.Trim() == "") ||
                (sPreviewDefaultPath == strThemeBackground))
            {
                this.ImgThemeBackground.Visibility = Visibility.Collapsed;
                this.ButtonDelete.IsEnabled = false;
                this.ImgThemePreview.Visibility = Visibility.Visible;
            }
            else
            {
                this.ImgThemeBackground.Visibility = Visibility.Visible;
                this.ButtonDelete.IsEnabled = true;
                this.ImgThemePreview.Visibility = Visibility.Collapsed;
                UpdateThemeBackground(strThemeBackground);
            }
        }

        /// <summary>
        /// called when the frame style in combo box is changed
        /// use this function to update themeframe accordingly
        /// </summary>
        /// <param name="sender">ComboBox which call this method</param>
        /// <param name="e">the event arg</param>
        private void ComboFrameStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            // The index is -1 when nothing is selected.
            this.intSelectedFrameStyle = combo.SelectedIndex;
            UpdateThemeFramePreview(this.m_numTalmedor, this.m_strTalmedorNames);
        }

        /// <summary>
        /// called when the Background Browser button is clicked
        /// then opens the file dialog to select the file
        /// </summary>
        /// <param name="sender">the object where the event handler is attached</param>
        /// <param name="e">the event arg</param>
        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog browseDialog = new System.Windows.Forms.OpenFileDialog();
            browseDialog.Filter = Properties.Resources.DVDAdvancedAuthoringWinBrowseOpenFileDialogFilter;
            browseDialog.Multiselect = false;

            if (System.Windows.Forms.DialogResult.OK == browseDialog.ShowDialog())
            {
                String filePath = browseDialog.FileName;

                // invalid path -> do nothing
                if (false == File.Exists(filePath))
                {
                    return;
                }

                // unsupported background file -> do nothing
                bool bSupportedFile = false;
                BurnerEngine.m_ExportBurnerTab.IsImageFile(filePath, out bSupportedFile);

                if (false == bSupportedFile)
                {
                    return;
                }

                TxtBoxBackgroundPath.Text = filePath;
                this.ImgThemeBackground.Visibility = Visibility.Visible;
                this.ButtonDelete.IsEnabled = true;
                this.ImgThemePreview.Visibility = Visibility.Collapsed;
                UpdateThemeBackground(filePath);
            }
        }

        /// <summary>
        /// called when the delete button is clicked
        /// restore the theme back
        /// </summary>
        /// <param name="sender">the object where the event handler is attached</param>
        /// <param name="e">the event arg</param>
        private void ButtonDelete_click(object sender, RoutedEventArgs e)
        {
            // use defined background
            this.TxtBoxBackgroundPath.Text = sPreviewDefaultPath;
            this.ImgThemeBackground.Visibility = Visibility.Collapsed;
            this.ButtonDelete.IsEnabled = false;
            this.ImgThemePreview.Visibility = Visibility.Visible;
            this.ImgThemeBackground.DataContext = null;
        }

        /// <summary>
        /// called when the okay button is clicked
        /// set theme lable, disc title, background and frame according to user inputs
        /// </summary>
        /// <param name="sender">the object where the event handler is attached</param>
        /// <param name="e">the event arg</param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            parent.SetDiscTitle(this.HTxtBoxDiscTitle.Text);
            // A box that is not empty but points to a missing file stops OK: nothing after the
            // disc title is applied and the dialog stays open. The disc title has already been set
            // by then.
            if (true == File.Exists(TxtBoxBackgroundPath.Text))
            {
                parent.SetThemeBackground(TxtBoxBackgroundPath.Text);
            }
            else if (this.TxtBoxBackgroundPath.Text.Trim() != "")
            {
                System.Windows.MessageBox.Show(Properties.Resources.DVDAdvancedAuthoringWinBrackgroundFileNotExistsMessageBoxMessage,
                                Properties.Resources.DVDAdvancedAuthoringWinBackgroundFileNotExistsMessageBoxTitle);
                return;
            }
            else
            {
                // This branch is reached only with an empty or blank path, which is passed to the
                // parent as it is.
                parent.SetThemeBackground(this.TxtBoxBackgroundPath.Text);
            }

            // A SelectedIndex of -1 cast to uint becomes uint.MaxValue.
            parent.SetThemeFrame((uint)this.ComboFrameStyle.SelectedIndex);

            this.m_bThemeCustomized = true;
            this.Close();
        }

        /// <summary>
        /// called when the cancel button is clicked
        /// restore the changed fonts and close the dialog
        /// </summary>
        /// <param name="sender">the object where the event handler is attached</param>
        /// <param name="e">the event arg</param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Font choices reach the parent as soon as the font dialog closes, so Cancel sends
            // back the values passed in through RetrieveTitleFont and RetrieveLabelFont. Other
            // settings are only sent on OK and need no undo here.
            if (m_bTitleFontChanged)
            {
                m_bTitleFontChanged = false;
                parent.SetTitleFont(_strDiscTitleFont, _strDiscTitleFont, _uintTitleColor,
                                        _intTitleFontSize, _bTitleFontStyle, _intTitleFontWeight,
                                        _intTitleFontAlign);
            }
            if (m_bLableFontChanged)
            {
                m_bLableFontChanged = false;
                parent.SetLabelFont(_strLabelTextFont, _strLabelTextFont, _uintLabelTextColor,
                                        _intLabelFontSize, _bLabelFontStyle, _intLabelFontWeight,
                                        _intLabelFontAlign);
            }
            this.Close();
        }

        /// <summary>
        /// Called when Disc title font button is pressed.        
        /// </summary>
        /// <param name="sender">the object where the event handler is attached</param>
        /// <param name="e">the event arg</param>
        private void ButtonDiscTitleFont_Click(object sender, RoutedEventArgs e)
        {
            // pop the Font dialog option and apply to the disc title font option
            BasicFontDialog fontDialog = new BasicFontDialog(this.txtBoxDiscTitle);
            fontDialog.IsEffectsEnabled = false;
            fontDialog.Owner = this;
            fontDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fontDialog.ShowDialog();

            // The size is truncated to a whole number and then scaled by 0.79 for the preview.
            // Example: 13.5 becomes 13, shown as 10.27.
            int intDisplaySize = (int)this.txtBoxDiscTitle.FontSize;
            this.TxtBlkDIscTitle1.FontSize = intDisplaySize * 0.79;

            //font style
            bool bStyle = false;
            if (this.txtBoxDiscTitle.FontStyle == FontStyles.Italic)
                bStyle = true;
            else
                bStyle = false;


            //Font weight
            int intWeight = 0;
            if (this.txtBoxDiscTitle.FontWeight == FontWeights.Bold)
                intWeight = 700;
            else
                intWeight = 400;

            m_bTitleFontChanged = true;

            string strFontName;
            bool bFound = false;
            // The Win32 family name is preferred. When none is found, the WPF family string is
            // used for both names.
            bFound = Toolbox.WPFFont.GetWin32FamilyName(this.txtBoxDiscTitle.FontFamily,
                                                        false,
                                                        out strFontName);
            if (false == bFound)
            {
                strFontName = this.txtBoxDiscTitle.FontFamily.ToString();
            }

            // The alignment is always sent as 1, replacing any alignment that was passed in.
            parent.SetTitleFont(strFontName, this.txtBoxDiscTitle.FontFamily.ToString(),
                                    ConvertColorValueToInt(this.txtBoxDiscTitle.Foreground),
                                    (int)this.txtBoxDiscTitle.FontSize,
                                    bStyle, intWeight, 1);
        }

        /// <summary>
        /// Called when Label text font button is pressed.        
        /// </summary>
        /// <param name="sender">the object where the event handler is attached</param>
        /// <param name="e">the event arg</param>
        private void ButtonLabelTextFont_Click(object sender, RoutedEventArgs e)
        {
            // pop the Font dialog option and apply to the talmedor label font option
            BasicFontDialog fontDialog = new BasicFontDialog(this.txtBox);
            fontDialog.IsEffectsEnabled = false;
            fontDialog.Owner = this;
            fontDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fontDialog.ShowDialog();

            //Target display size
            int intDisplaySize = (int)this.txtBox.FontSize;
            this.DVDLabel1.FontSize = intDisplaySize * 0.79;
            this.DVDLabel1.Foreground = this.txtBox.Foreground;
            this.DVDLabel1.FontFamily = this.txtBox.FontFamily;
            this.DVDLabel1.FontStyle = this.txtBox.FontStyle;
            this.DVDLabel1.FontWeight = this.txtBox.FontWeight;

            this.DVDLabel2.FontSize = intDisplaySize * 0.79;
            this.DVDLabel2.Foreground = this.txtBox.Foreground;
            this.DVDLabel2.FontFamily = this.txtBox.FontFamily;
            this.DVDLabel2.FontStyle = this.txtBox.FontStyle;
            this.DVDLabel2.FontWeight = this.txtBox.FontWeight;

            this.DVDLabel3.FontSize = intDisplaySize * 0.79;
            this.DVDLabel3.Foreground = this.txtBox.Foreground;
            this.DVDLabel3.FontFamily = this.txtBox.FontFamily;
            this.DVDLabel3.FontStyle = this.txtBox.FontStyle;
            this.DVDLabel3.FontWeight = this.txtBox.FontWeight;

            this.DVDLabel4.FontSize = intDisplaySize * 0.79;
            this.DVDLabel4.Foreground = this.txtBox.Foreground;
            this.DVDLabel4.FontFamily = this.txtBox.FontFamily;
            this.DVDLabel4.FontStyle = this.txtBox.FontStyle;
            this.DVDLabel4.FontWeight = this.txtBox.FontWeight;

            //font style
            bool bStyle = false;
            if (this.txtBox.FontStyle == FontStyles.Italic)
                bStyle = true;
            else
                bStyle = false;

            //Font weight
            int intWeight = 0;
            if (this.txtBox.FontWeight == FontWeights.Bold)
                intWeight = 700;
            else
                intWeight = 400;

            m_bLableFontChanged = true;

            string strFontName;
            bool bFound = false;
            bFound = Toolbox.WPFFont.GetWin32FamilyName(this.txtBox.FontFamily,
                                                        false,
                                                        out strFontName);
            if (false == bFound)
            {
                strFontName = this.txtBox.FontFamily.ToString();
            }

            parent.SetLabelFont(strFontName, this.txtBox.FontFamily.ToString(),
                                    ConvertColorValueToInt(this.txtBox.Foreground),
                                    (int)this.txtBox.FontSize,
                                    bStyle, intWeight, 1);
        }

        private void DVDLable2_SizeChanged(object sender, RoutedEventArgs e)
        {
            double leftMargin;
            double rightMargin;
            // When the column is wider than the label, both side margins are zero. Otherwise the
            // margins are half of a difference that is zero or less, so they come out negative or
            // zero, which shifts the label evenly to both sides.
            if (this.GridDVDFrames.ColumnDefinitions[1].ActualWidth > this.DVDLabel2.ActualWidth)
            {
                leftMargin = 0;
                rightMargin = 0;
            }
            else
            {
                leftMargin = (this.GridDVDFrames.ColumnDefinitions[1].ActualWidth - this.DVDLabel2.ActualWidth) / 2;
                rightMargin = (this.GridDVDFrames.ColumnDefinitions[1].ActualWidth - this.DVDLabel2.ActualWidth) / 2;
            }

            // The label sits one frame height below the top of the cell, just under the thumbnail.
            double topMargin = this.defaultThemeFrameHeight;
            double bottomMargin;
            // The bottom margin is zero when the row is taller than the frame plus the label.
            // Otherwise it is zero or negative, letting the label run past the row.
            if (this.GridDVDFrames.RowDefinitions[0].ActualHeight > this.DVDLabel2.ActualHeight + this.defaultThemeFrameHeight)
                bottomMargin = 0;
            else
                bottomMargin = this.GridDVDFrames.RowDefinitions[0].ActualHeight - this.DVDLabel2.ActualHeight - this.defaultThemeFrameHeight;

            this.DVDLabel2.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
            ClipDVDLabel2();
        }

        private void DVDLable1_SizeChanged(object sender, RoutedEventArgs e)
        {
            double leftMargin;
            double rightMargin;

            if (this.GridDVDFrames.ColumnDefinitions[0].ActualWidth > this.DVDLabel1.ActualWidth)
            {
                leftMargin = 0;
                rightMargin = 0;
            }
            else
            {
                leftMargin = (this.GridDVDFrames.ColumnDefinitions[0].ActualWidth - this.DVDLabel1.ActualWidth) / 2;
                rightMargin = (this.GridDVDFrames.ColumnDefinitions[0].ActualWidth - this.DVDLabel1.ActualWidth) / 2;
            }

            double topMargin = this.defaultThemeFrameHeight;
            double bottomMargin;
            if (this.GridDVDFrames.RowDefinitions[0].ActualHeight > this.DVDLabel1.ActualHeight + this.defaultThemeFrameHeight)
                bottomMargin = 0;
            else
                bottomMargin = this.GridDVDFrames.RowDefinitions[0].ActualHeight - this.DVDLabel1.ActualHeight - this.defaultThemeFrameHeight;

            this.DVDLabel1.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
            ClipDVDLabel1();
        }

        private void DVDLable3_SizeChanged(object sender, RoutedEventArgs e)
        {
            double leftMargin;
            double rightMargin;

            if (this.GridDVDFrames.ColumnDefinitions[0].ActualWidth > this.DVDLabel3.ActualWidth)
            {
                leftMargin = 0;
                rightMargin = 0;
            }
            else
            {
                leftMargin = (this.GridDVDFrames.ColumnDefinitions[0].ActualWidth - this.DVDLabel3.ActualWidth) / 2;
                rightMargin = (this.GridDVDFrames.ColumnDefinitions[0].ActualWidth - this.DVDLabel3.ActualWidth) / 2;
            }

            // The bottom-row labels are also pushed down by 57.2, the fixed height of the first
            // frame row in GridFrames.
            double topMargin = this.defaultThemeFrameHeight + 57.2;
            double bottomMargin;

            if (this.GridDVDFrames.RowDefinitions[0].ActualHeight > this.DVDLabel3.ActualHeight + this.defaultThemeFrameHeight + 57.2)
                bottomMargin = 0;
            else
                bottomMargin = this.GridDVDFrames.RowDefinitions[0].ActualHeight - this.DVDLabel3.ActualHeight - this.defaultThemeFrameHeight - 57.2;

            this.DVDLabel3.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
            ClipDVDLabel3();
        }

        private void DVDLable4_SizeChanged(object sender, RoutedEventArgs e)
        {
            double leftMargin;
            double rightMargin;

            if (this.GridDVDFrames.ColumnDefinitions[1].ActualWidth > this.DVDLabel4.ActualWidth)
            {
                leftMargin = 0;
                rightMargin = 0;
            }
            else
            {
                leftMargin = (this.GridDVDFrames.ColumnDefinitions[1].ActualWidth - this.DVDLabel4.ActualWidth) / 2;
                rightMargin = (this.GridDVDFrames.ColumnDefinitions[1].ActualWidth - this.DVDLabel4.ActualWidth) / 2;
            }

            double topMargin = this.defaultThemeFrameHeight + 57.2;
            double bottomMargin;

            if (this.GridDVDFrames.RowDefinitions[0].ActualHeight > this.DVDLabel4.ActualHeight + this.defaultThemeFrameHeight + 57.2)
                bottomMargin = 0;
            else
                bottomMargin = this.GridDVDFrames.RowDefinitions[0].ActualHeight - this.DVDLabel4.ActualHeight - this.defaultThemeFrameHeight - 57.2;

            this.DVDLabel4.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
            ClipDVDLabel4();
        }

        /// <summary>
        /// convert the color value in Brush format to int
        /// @claim Assumes the Foreground OF the font dialog is solid color
        /// </summary>
        /// <param name="FontColor">TextColor of the font in SolidColorBrush format</param>
        /// <returns>int format of the color</returns>
        private uint ConvertColorValueToInt(Brush FontColor)
        {
            // Any brush other than a SolidColorBrush makes solidFont null, and reading Color on
            // the next line then throws.
            SolidColorBrush solidFont = FontColor as System.Windows.Media.SolidColorBrush;
            System.Windows.Media.Color fontSolid = solidFont.Color;
            byte R = fontSolid.R;
            byte G = fontSolid.G;
            byte B = fontSolid.B;

            // Packs as 0x00BBGGRR with red in the low byte, the order ConvertColorValueToBrush
            // unpacks; alpha is dropped. Example: R=0x12, G=0x34, B=0x56 gives 0x563412.
            uint intFontColor = (uint)(B << 16) + (uint)(G << 8) + (uint)(R);
            return intFontColor;
        }

        /// <summary>
        /// convert the color in unit into the brush color
        /// </summary>
        /// <param name="nColor">the color translated from unit</param>
        /// <returns>the brush color</returns>
        private Brush ConvertColorValueToBrush(uint nColor)
        {
            // Reverses ConvertColorValueToInt: the low byte is red, the next is green, the third
            // is blue, and alpha is always fully opaque. Example: 0x563412 gives R=0x12, G=0x34,
            // B=0x56.
            System.Windows.Media.Brush resultBrush = new SolidColorBrush(
                    new System.Windows.Media.Color{ A = 255,
                                                    B = (byte)((nColor & 0xFF0000) >> 16),
                                                    G = (byte)((nColor & 0x00FF00) >> 8),
                                                    R = (byte)(nColor & 0x0000FF)});

            return resultBrush;
        }

        /// <summary>
        /// clip the Label Text
        /// </summary>
        private void ClipDVDLabel1()
        {
            // The transform goes from the preview grid into the label, so the point is the preview
            // grid's origin in label coordinates. The clip therefore stops the label from drawing
            // outside the preview screen.
            GeneralTransform parentToChildTransform = this.GridPreviewScreen.TransformToDescendant(this.DVDLabel1);
            Point topLeftInChild = parentToChildTransform.Transform(new Point(0, 0));

            double rightMargin = this.GridPreviewScreen.Margin.Right;
            // The clip size is taken from the actual size, so before layout it is zero; the
            // ContentRendered handler clips again once the window has rendered.
            Size newSize = new Size(this.GridPreviewScreen.ActualWidth - rightMargin, this.GridPreviewScreen.ActualHeight);

            RectangleGeometry rectGeo = new RectangleGeometry(new Rect(topLeftInChild, newSize));
            DVDLabel1.Clip = rectGeo;// this clips the label
        }

        /// <summary>
        /// clip the Label Text
        /// </summary>
        private void ClipDVDLabel2()
        {
            GeneralTransform parentToChildTransform = this.GridPreviewScreen.TransformToDescendant(this.DVDLabel2);
            Point topLeftInChild = parentToChildTransform.Transform(new Point(0, 0));

            double rightMargin = this.GridPreviewScreen.Margin.Right;
            Size newSize = new Size(this.GridPreviewScreen.ActualWidth - rightMargin, this.GridPreviewScreen.ActualHeight);

            RectangleGeometry rectGeo = new RectangleGeometry(new Rect(topLeftInChild, newSize));
            DVDLabel2.Clip = rectGeo;// this clips the label
        }

        /// <summary>
        /// clip the Label Text
        /// </summary>
        private void ClipDVDLabel3()
        {
            GeneralTransform parentToChildTransform = this.GridPreviewScreen.TransformToDescendant(this.DVDLabel3);
            Point topLeftInChild = parentToChildTransform.Transform(new Point(0, 0));

            double rightMargin = this.GridPreviewScreen.Margin.Right;
            Size newSize = new Size(this.GridPreviewScreen.ActualWidth - rightMargin, this.GridPreviewScreen.ActualHeight);

            RectangleGeometry rectGeo = new RectangleGeometry(new Rect(topLeftInChild, newSize));
            DVDLabel3.Clip = rectGeo;// this clips the label
        }

        /// <summary>
        /// clip the Label Text
        /// </summary>
        private void ClipDVDLabel4()
        {
            GeneralTransform parentToChildTransform = this.GridPreviewScreen.TransformToDescendant(this.DVDLabel4);
            Point topLeftInChild = parentToChildTransform.Transform(new Point(0, 0));

            double rightMargin = this.GridPreviewScreen.Margin.Right;
            Size newSize = new Size(this.GridPreviewScreen.ActualWidth - rightMargin, this.GridPreviewScreen.ActualHeight);

            RectangleGeometry rectGeo = new RectangleGeometry(new Rect(topLeftInChild, newSize));
            DVDLabel4.Clip = rectGeo;// this clips the label
        }

        /// <summary>
        /// get the talmedor name from the path
        /// </summary>
        /// <param name="talmedorPath">path of talmedor</param>
        /// <returns>file name of the talmedor without extension</returns>
        private string GetTalmedorName(string talmedorPath)
        {
            string result = talmedorPath;
            if (talmedorPath == null)
            {
                return "";
            }
            // Only a backslash counts as a separator. A path without one is returned whole,
            // extension included. Example: "C:\a\clip.mp4" gives "clip".
            int index = talmedorPath.LastIndexOf("\\");
            if (index >= 0)
            {
                result = talmedorPath.Substring(index + 1, talmedorPath.Length - index - 1);
                int indexSuffix = result.LastIndexOf(".");
                if (indexSuffix >= 0)
                {
                    result = result.Substring(0, indexSuffix);
                }
            }
            return result;
        }

        #endregion
    }
}
