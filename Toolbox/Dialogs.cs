/*
 * Three modal windows built entirely in code: a yes/no prompt, a font picker that edits a target
 * element's text properties, and an RGB colour picker that the font picker opens for its
 * foreground. The font dialog copies the target's current font into its controls when constructed,
 * rebuilds a FontItem from those controls on every change to redraw the sample, and on OK writes
 * that same FontItem back into the target, raises DialogApplied and closes. The colour picker
 * keeps its sliders, hex box and preview in step through the SelectedColor setter, with a flag
 * that stops its own updates from feeding back into it. ShowDialog returns true only after Yes or
 * OK.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Toolbox
{
    /// <summary>A message with Yes and No buttons (named btnYes and btnNo); closedState tells which closed it.</summary>
    public class YesNoMessageWindow : Dialog
    {
        public static class btnClicked
        {
            public const int NoneClicked = 0;
            public const int YesBtnClicked = 1;
        }

        public enum enClosedState
        {
            /// <summary>
            /// Has the same value as btnClicked.YesBtnClicked (1), so (int)enClosedState.adsOK
            /// equals closedState after Yes.
            /// </summary>
            adsOK = btnClicked.YesBtnClicked
        }

        /// <summary>btnClicked.YesBtnClicked after Yes; btnClicked.NoneClicked after No or closing.</summary>
        public int closedState = btnClicked.NoneClicked;

        /// <summary>
        /// Kept as fields so SetYesText and SetNoText can relabel the buttons after construction.
        /// </summary>
        private readonly Button btnYes;
        private readonly Button btnNo;

        public YesNoMessageWindow(string sMessage)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // IsDefault makes Enter click Yes; IsCancel makes Escape click No, so both keys leave
            // closedState consistent with the button they stand for.
            btnYes = new Button { Content = "Yes", MinWidth = 80, Margin = new Thickness(5), IsDefault = true };
            btnNo = new Button { Content = "No", MinWidth = 80, Margin = new Thickness(5), IsCancel = true };
            // closedState is set before DialogResult because setting DialogResult closes the modal
            // window; the value is then readable after ShowDialog returns. Setting DialogResult
            // requires the window to have been shown with ShowDialog.
            btnYes.Click += (s, e) => { closedState = btnClicked.YesBtnClicked; DialogResult = true; };
            btnNo.Click += (s, e) => { closedState = btnClicked.NoneClicked; DialogResult = false; };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            buttons.Children.Add(btnYes);
            buttons.Children.Add(btnNo);

            StackPanel root = new StackPanel { Margin = new Thickness(15) };
            root.Children.Add(new TextBlock { Text = sMessage, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(5, 5, 5, 15) });
            root.Children.Add(buttons);
            Content = root;

            // RegisterName needs a name scope on the window. A window built in code has none, so
            // one is attached first; FindName("btnYes") and FindName("btnNo") then resolve to the
            // buttons.
            NameScope.SetNameScope(this, new NameScope());
            RegisterName("btnYes", btnYes);
            RegisterName("btnNo", btnNo);
        }

        public void SetYesText(string sText)
        {
            btnYes.Content = sText;
        }

        public void SetNoText(string sText)
        {
            btnNo.Content = sText;
        }
    }

    /// <summary>
    /// Picks family, size, weight, style, effects and colour for the target element's font.
    /// On OK it writes the font into the target and raises DialogApplied. The sample is drawn
    /// scaled by scaleFactor (the size the target is shown at).
    /// </summary>
    public class BasicFontDialog : Dialog
    {
        /// <summary>
        /// Raised by Apply with the chosen FontItem, while the window is still open.
        /// </summary>
        public event DialogAppliedEventHandler DialogApplied;

        private readonly FrameworkElement _target;
        private readonly double _scaleFactor;
        private readonly ComboBox cmbFamily = new ComboBox { Width = 200, IsEditable = false };
        private readonly ComboBox cmbSize = new ComboBox { Width = 70, IsEditable = true };
        private readonly CheckBox chkBold = new CheckBox { Content = "Bold", Margin = new Thickness(0, 0, 10, 0) };
        private readonly CheckBox chkItalic = new CheckBox { Content = "Italic", Margin = new Thickness(0, 0, 10, 0) };
        private readonly CheckBox chkUnderline = new CheckBox { Content = "Underline", Margin = new Thickness(0, 0, 10, 0) };
        private readonly CheckBox chkStrikeout = new CheckBox { Content = "Strikeout", Margin = new Thickness(0, 0, 10, 0) };
        private readonly StackPanel panelEffects = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 5) };
        private readonly Border bdrSample = new Border { Height = 80, Margin = new Thickness(0, 5, 0, 5), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), ClipToBounds = true };
        private readonly TextBlock tbkSample = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        private SolidColorBrush _foreground;

        public BasicFontDialog(FrameworkElement target) : this(target, 1.0)
        {
        }

        public BasicFontDialog(FrameworkElement target, double scaleFactor)
        {
            _target = target;
            // A zero or negative scale falls back to 1.0, so the sample size is never zero or
            // negative. For example, 12 with a scale of 1.5 draws the sample at 18.
            _scaleFactor = (scaleFactor > 0) ? scaleFactor : 1.0;
            Title = "Font";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            foreach (FontFamily f in Fonts.SystemFontFamilies.OrderBy(f => f.Source))
                cmbFamily.Items.Add(f);
            cmbFamily.DisplayMemberPath = "Source";
            // Sizes are stored as invariant-culture strings so the combo's Text matches an item
            // and parses back the same way in CurrentFont.
            foreach (int n in new int[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 32, 36, 40, 48, 56, 64, 72 })
                cmbSize.Items.Add(n.ToString(CultureInfo.InvariantCulture));

            // start from the target's font
            FontFamily family = (FontFamily)target.GetValue(TextElement.FontFamilyProperty);
            // Matching is by Source. If the target's family is not among the system families, it
            // is inserted at the top and selected, so OK without changes keeps it.
            cmbFamily.SelectedItem = cmbFamily.Items.Cast<FontFamily>().FirstOrDefault(f => f.Source == family.Source);
            if (cmbFamily.SelectedItem == null)
            {
                cmbFamily.Items.Insert(0, family);
                cmbFamily.SelectedIndex = 0;
            }
            // Rounded for display, e.g. 13.33 shows as "13". Because CurrentFont parses this text,
            // pressing OK without edits writes 13 back to the target.
            cmbSize.Text = Math.Round((double)target.GetValue(TextElement.FontSizeProperty)).ToString(CultureInfo.InvariantCulture);
            // Checked when the weight is 700 (Bold) or heavier, so SemiBold (600) shows unchecked.
            // Apply only ever writes Normal or Bold.
            chkBold.IsChecked = ((FontWeight)target.GetValue(TextElement.FontWeightProperty)).ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight();
            // Oblique also counts as italic here; Apply writes Italic in its place.
            chkItalic.IsChecked = (FontStyle)target.GetValue(TextElement.FontStyleProperty) != FontStyles.Normal;
            // GetDecorations returns null for elements other than TextBlock and TextBox, leaving
            // both effect boxes unchecked.
            TextDecorationCollection deco = GetDecorations(target);
            if (deco != null)
            {
                chkUnderline.IsChecked = deco.Any(d => d.Location == TextDecorationLocation.Underline);
                chkStrikeout.IsChecked = deco.Any(d => d.Location == TextDecorationLocation.Strikethrough);
            }
            SolidColorBrush fg = target.GetValue(TextElement.ForegroundProperty) as SolidColorBrush;
            // A non-solid or missing brush falls back to black. A new brush is made so the dialog
            // never touches the target's own brush before Apply.
            _foreground = new SolidColorBrush(fg != null ? fg.Color : Colors.Black);

            bdrSample.Child = tbkSample;
            // the caller may fill the target's text after creating the dialog, so it is read when shown
            Loaded += (s, e) =>
            {
                // Uses the text of a TextBlock or TextBox target; other targets, or empty text,
                // show the placeholder sample.
                string sample = (target is TextBlock) ? ((TextBlock)target).Text : (target is TextBox) ? ((TextBox)target).Text : null;
                tbkSample.Text = string.IsNullOrEmpty(sample) ? "AaBbYyZz" : sample;
            };

            Button btnColor = new Button { Content = "Color...", MinWidth = 80 };
            btnColor.Click += (s, e) =>
            {
                // The picker opens on the current foreground. Cancelling it leaves _foreground and
                // the sample unchanged.
                ColorPickerDialog picker = new ColorPickerDialog { StartingColor = _foreground.Color, Owner = this };
                if (picker.ShowDialog() == true)
                {
                    _foreground = new SolidColorBrush(picker.SelectedColor);
                    UpdateSample();
                }
            };
            Button btnOK = new Button { Content = "OK", MinWidth = 80, Margin = new Thickness(5), IsDefault = true };
            Button btnCancel = new Button { Content = "Cancel", MinWidth = 80, Margin = new Thickness(5), IsCancel = true };
            // Cancel has no handler: IsCancel closes the window with DialogResult false and leaves
            // the target untouched.
            btnOK.Click += (s, e) => Apply();

            StackPanel row1 = new StackPanel { Orientation = Orientation.Horizontal };
            row1.Children.Add(cmbFamily);
            row1.Children.Add(new Border { Width = 5 });
            row1.Children.Add(cmbSize);
            StackPanel row2 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            row2.Children.Add(chkBold);
            row2.Children.Add(chkItalic);
            row2.Children.Add(btnColor);
            panelEffects.Children.Add(chkUnderline);
            panelEffects.Children.Add(chkStrikeout);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOK);
            buttons.Children.Add(btnCancel);

            StackPanel root = new StackPanel { Margin = new Thickness(10), Width = 300 };
            root.Children.Add(row1);
            root.Children.Add(row2);
            root.Children.Add(panelEffects);
            root.Children.Add(bdrSample);
            root.Children.Add(buttons);
            Content = root;

            cmbFamily.SelectionChanged += (s, e) => UpdateSample();
            // In an editable ComboBox, SelectionChanged fires before Text takes the picked value.
            // UpdateSample is therefore deferred through the dispatcher so CurrentFont reads the
            // new size.
            cmbSize.SelectionChanged += (s, e) => Dispatcher.BeginInvoke(new Action(UpdateSample));
            // Typed sizes raise TextChanged from the combo's inner TextBox. The routed event
            // bubbles to the combo, where this handler catches it.
            cmbSize.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => UpdateSample()));
            foreach (CheckBox chk in new CheckBox[] { chkBold, chkItalic, chkUnderline, chkStrikeout })
                chk.Click += (s, e) => UpdateSample();
            // Draws the first sample from the values loaded from the target.
            UpdateSample();
        }

        /// <summary>Shows or hides the underline and strikeout choices.</summary>
        public bool IsEffectsEnabled
        {
            get { return panelEffects.Visibility == Visibility.Visible; }
            set
            {
                panelEffects.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // Hiding the effects also clears them. Otherwise Apply would still write an
                // underline or strikeout the user can no longer see.
                if (!value)
                {
                    chkUnderline.IsChecked = false;
                    chkStrikeout.IsChecked = false;
                    UpdateSample();
                }
            }
        }

        /// <summary>
        /// Affects only the sample box, not the target.
        /// </summary>
        public void SetSampleBoxBackgroundColor(Color color)
        {
            bdrSample.Background = new SolidColorBrush(color);
        }

        private FontItem CurrentFont()
        {
            double size;
            // Text that fails to parse, or a value below 1, falls back to the target's current
            // size. For example, "abc" keeps the target's size, and "1000" is then capped to 400
            // below.
            if (!double.TryParse(cmbSize.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out size) || size < 1)
                size = (double)_target.GetValue(TextElement.FontSizeProperty);
            return new FontItem
            {
                FontFamily = (cmbFamily.SelectedItem as FontFamily) ?? (FontFamily)_target.GetValue(TextElement.FontFamilyProperty),
                FontSize = Math.Min(size, 400),
                FontWeight = (chkBold.IsChecked == true) ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = (chkItalic.IsChecked == true) ? FontStyles.Italic : FontStyles.Normal,
                IsUnderline = chkUnderline.IsChecked == true,
                IsStrikeout = chkStrikeout.IsChecked == true,
                Foreground = _foreground
            };
        }

        /// <summary>
        /// Returns an empty collection when neither effect is chosen, so Apply removes any
        /// decorations the target had.
        /// </summary>
        private static TextDecorationCollection MakeDecorations(FontItem font)
        {
            TextDecorationCollection deco = new TextDecorationCollection();
            if (font.IsUnderline)
                deco.Add(TextDecorations.Underline);
            if (font.IsStrikeout)
                deco.Add(TextDecorations.Strikethrough);
            return deco;
        }

        private static TextDecorationCollection GetDecorations(FrameworkElement target)
        {
            if (target is TextBlock)
                return ((TextBlock)target).TextDecorations;
            if (target is TextBox)
                return ((TextBox)target).TextDecorations;
            return null;
        }

        private void UpdateSample()
        {
            if (cmbSize == null || tbkSample == null)
                return;
            FontItem font = CurrentFont();
            tbkSample.FontFamily = font.FontFamily;
            // The scale applies only to the preview; Apply writes the unscaled size.
            tbkSample.FontSize = font.FontSize * _scaleFactor;
            tbkSample.FontWeight = font.FontWeight;
            tbkSample.FontStyle = font.FontStyle;
            tbkSample.TextDecorations = MakeDecorations(font);
            tbkSample.Foreground = font.Foreground;
        }

        private void Apply()
        {
            FontItem font = CurrentFont();
            // The TextElement properties are shared by TextBlock and Control, so these calls set
            // the font on either kind of target.
            _target.SetValue(TextElement.FontFamilyProperty, font.FontFamily);
            _target.SetValue(TextElement.FontSizeProperty, font.FontSize);
            _target.SetValue(TextElement.FontWeightProperty, font.FontWeight);
            _target.SetValue(TextElement.FontStyleProperty, font.FontStyle);
            _target.SetValue(TextElement.ForegroundProperty, font.Foreground);
            // Decorations are written only for TextBlock and TextBox targets; other elements keep
            // their font settings without effects.
            if (_target is TextBlock)
                ((TextBlock)_target).TextDecorations = MakeDecorations(font);
            else if (_target is TextBox)
                ((TextBox)_target).TextDecorations = MakeDecorations(font);
            // Raised before DialogResult closes the window, so handlers see the dialog still open.
            DialogApplied?.Invoke(this, new DialogAppliedEventsArgs(font));
            DialogResult = true;
        }
    }

    /// <summary>Picks a colour with red, green and blue sliders; SelectedColor holds it after OK.</summary>
    public class ColorPickerDialog : Dialog
    {
        /// <summary>
        /// Index 0 is red, 1 is green and 2 is blue, matching the order used in SelectedColor and
        /// OnSlidersChanged.
        /// </summary>
        private readonly Slider[] _sliders = new Slider[3];
        private readonly Border bdrPreview = new Border { Height = 40, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Margin = new Thickness(0, 5, 0, 5) };
        private readonly TextBox txtHex = new TextBox { Width = 80, HorizontalAlignment = HorizontalAlignment.Left };
        /// <summary>
        /// Set while SelectedColor pushes a value into the controls. Without it, setting the red
        /// slider would rebuild the colour from the old green and blue and overwrite the new value.
        /// </summary>
        private bool _bUpdating = false;

        public ColorPickerDialog()
        {
            Title = "Color";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel root = new StackPanel { Margin = new Thickness(10), Width = 260 };
            string[] names = { "Red", "Green", "Blue" };
            for (int i = 0; i < 3; i++)
            {
                // Snapping to whole steps between 0 and 255 keeps the byte casts in
                // OnSlidersChanged exact.
                _sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 200 };
                _sliders[i].ValueChanged += (s, e) => OnSlidersChanged();
                DockPanel row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                row.Children.Add(new TextBlock { Text = names[i], Width = 50 });
                row.Children.Add(_sliders[i]);
                root.Children.Add(row);
            }
            txtHex.TextChanged += (s, e) => OnHexChanged();
            root.Children.Add(txtHex);
            root.Children.Add(bdrPreview);

            Button btnOK = new Button { Content = "OK", MinWidth = 80, Margin = new Thickness(5), IsDefault = true };
            Button btnCancel = new Button { Content = "Cancel", MinWidth = 80, Margin = new Thickness(5), IsCancel = true };
            btnOK.Click += (s, e) => DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOK);
            buttons.Children.Add(btnCancel);
            root.Children.Add(buttons);
            Content = root;

            // Runs the SelectedColor setter, so the controls already show black before the caller
            // assigns another colour.
            StartingColor = Colors.Black;
        }

        /// <summary>The colour the dialog opens with.</summary>
        public Color StartingColor
        {
            get { return _startingColor; }
            set
            {
                _startingColor = value;
                // Assigning StartingColor also resets SelectedColor and every control to that
                // colour.
                SelectedColor = value;
            }
        }
        private Color _startingColor;

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                _selectedColor = value;
                _bUpdating = true;
                _sliders[0].Value = value.R;
                _sliders[1].Value = value.G;
                _sliders[2].Value = value.B;
                // For example, (255, 128, 0) shows as "#FF8000"; alpha is not shown.
                txtHex.Text = string.Format("#{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B);
                bdrPreview.Background = new SolidColorBrush(value);
                _bUpdating = false;
            }
        }
        private Color _selectedColor;

        private void OnSlidersChanged()
        {
            if (!_bUpdating)
                SelectedColor = Color.FromRgb((byte)_sliders[0].Value, (byte)_sliders[1].Value, (byte)_sliders[2].Value);
        }

        private void OnHexChanged()
        {
            if (_bUpdating)
                return;
            // Surrounding spaces and a leading '#' are removed. Anything other than exactly six
            // hex digits, such as a partly typed "#FF80", is ignored until it is complete.
            string s = txtHex.Text.Trim().TrimStart('#');
            uint n;
            if (s.Length == 6 && uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out n))
            {
                // SelectedColor rewrites txtHex.Text in its canonical form, which moves the caret.
                // It is saved here and restored after the update so typing can continue in place.
                int caret = txtHex.CaretIndex;
                SelectedColor = Utils.GetColorFromHex(n);
                txtHex.CaretIndex = caret;
            }
        }
    }
}
