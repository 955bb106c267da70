/*
 * Edits a non-negative duration through three two-character text boxes and two arrow buttons.
 * _value holds the duration. Every write to Value clamps it and rewrites all three boxes through
 * Show. Reading Value, or leaving a box, parses the boxes back into _value, so typed text is taken
 * in before it is used. Focusing a box picks the unit the arrows step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace telviVel
{
    /// <summary>
    /// Duration field shown as hours : minutes : seconds. The up and down buttons step the part that
    /// last had the focus (seconds at first). Value stays between zero and Maximum, and the hours
    /// part at most MaxHours.
    /// </summary>
    public class TimeSpinner : ContentControl
    {
        private readonly TextBox _txtHours, _txtMinutes, _txtSeconds;
        /// <summary>
        /// Set by each box's GotFocus and nowhere else, so it keeps the last focused box even after
        /// focus moves to a button.
        /// </summary>
        private TextBox _txtStepped;
        private TimeSpan _value;
        private int _maxHours = 99;
        private TimeSpan _maximum = new TimeSpan(99, 59, 59);

        public TimeSpinner()
        {
            _txtHours = Part();
            _txtMinutes = Part();
            _txtSeconds = Part();
            _txtStepped = _txtSeconds;

            Button btnUp = new Button { Content = "\u25B2", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            Button btnDown = new Button { Content = "\u25BC", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            btnUp.Click += (s, e) => Step(1);
            btnDown.Click += (s, e) => Step(-1);
            StackPanel spin = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            spin.Children.Add(btnUp);
            spin.Children.Add(btnDown);

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_txtHours);
            panel.Children.Add(new TextBlock { Text = ":", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(_txtMinutes);
            panel.Children.Add(new TextBlock { Text = ":", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(_txtSeconds);
            panel.Children.Add(spin);
            Content = panel;
            Show();
        }

        private TextBox Part()
        {
            TextBox txt = new TextBox { Width = 28, MaxLength = 2, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            txt.GotFocus += (s, e) => _txtStepped = txt;
            // Leaving any box parses all three, which also writes them back clamped and
            // zero-padded.
            txt.LostFocus += (s, e) => ReadParts();
            return txt;
        }

        public int MaxHours
        {
            get { return _maxHours; }
            // Assigning the current value again applies the clamp with the new limit and redraws.
            set { _maxHours = value; Value = _value; }
        }

        public TimeSpan Maximum
        {
            get { return _maximum; }
            set { _maximum = value; Value = _value; }
        }

        public TimeSpan Value
        {
            get { ReadParts(); return _value; }
            set
            {
                TimeSpan ts = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                // The cap is the smaller of Maximum and MaxHours:59:59. With Maximum 1:30:00 and
                // MaxHours 99, a value of 2:00:00 becomes 1:30:00.
                TimeSpan cap = _maximum < new TimeSpan(_maxHours, 59, 59) ? _maximum : new TimeSpan(_maxHours, 59, 59);
                _value = ts > cap ? cap : ts;
                Show();
            }
        }

        private void Show()
        {
            // TotalHours keeps days in the hours box, so one day and two hours shows 26.
            _txtHours.Text = ((int)_value.TotalHours).ToString();
            _txtMinutes.Text = _value.Minutes.ToString("00");
            _txtSeconds.Text = _value.Seconds.ToString("00");
        }

        /// <summary>
        /// Takes the typed parts; a part that is not a number counts as 0.
        /// </summary>
        private void ReadParts()
        {
            int h, m, s;
            int.TryParse(_txtHours.Text, out h);
            int.TryParse(_txtMinutes.Text, out m);
            int.TryParse(_txtSeconds.Text, out s);
            // The TimeSpan constructor carries overflow, so a typed 0:75:00 becomes 1:15:00 before
            // the clamp.
            Value = new TimeSpan(h, m, s);
        }

        private void Step(int nDir)
        {
            TimeSpan step = _txtStepped == _txtHours ? TimeSpan.FromHours(1) : _txtStepped == _txtMinutes ? TimeSpan.FromMinutes(1) : TimeSpan.FromSeconds(1);
            // The getter takes in the typed parts first. Stepping seconds down from zero gives
            // minus one second, which the setter clamps back to zero.
            Value = Value + TimeSpan.FromTicks(step.Ticks * nDir);
        }
    }
}
