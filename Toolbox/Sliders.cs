/*
 * WPF controls for a media timeline. MediaTimelineSlider is the base seek slider. It sets
 * IsSeeking when the user drags its thumb or clicks its track, raises ThumbLostCaptured, lays
 * extra canvases over the template's track cell and converts between slider values and canvas x.
 * BoundedMediaTimelineSlider puts start and end thumbs on such a canvas and coerces the seek value
 * into the selection they set. MagicMomentSlider draws value-range rectangles on a canvas behind
 * the track and raises AdjustStart and AdjustEnd for presses on them. Both subclasses need
 * OnApplyTemplate to have created their canvas before anything is positioned, and they position
 * items again when the canvas size changes. MagicMomentButtons forwards the clicks of a row of
 * repeat buttons as its own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Toolbox
{
    /// <summary>Kinds of bars on a MagicMomentSlider; INCLUDE and EXCLUDE are also the engine's highlight types.</summary>
    public enum MagicMomentBarType
    {
        INCLUDE = 0,
        EXCLUDE = 1,
        Default = 2,
        NEUTRAL = 3,
        CAPTION = 4,
        VoiceOver = 5,
        MVBAR_VO_RECORD = 6,
        mmbtEXCLUDE = 7,
        mmbtEXCLUDEALL = 8,
        mmbtDIRECTOR = 9,
        /// <summary>
        /// GetMouseOverBarType reports UNKNOWN, with index -1, when no bar is under the mouse.
        /// </summary>
        UNKNOWN = -1
    }

    /// <summary>
    /// Handler type for AdjustStart and AdjustEnd; it receives the bar's type and index.
    /// </summary>
    public delegate void AdjustEventHandler(object sender, AdjustEventArgs e);

    public class AdjustEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Index is the bar's position in the slider's bar list when the event is raised, and the
        /// temporary bar is never reported. Removing caption bars shifts the indices of later bars
        /// down.
        /// </summary>
        public AdjustEventArgs(RoutedEvent routedEvent, object source, MagicMomentBarType barType, int index)
            : base(routedEvent, source)
        {
            BarType = barType;
            Index = index;
        }

        public MagicMomentBarType BarType { get; private set; }
        /// <summary>Index of the bar among all bars of the slider, in the order they were created.</summary>
        public int Index { get; private set; }

        /// <summary>
        /// Casts to AdjustEventHandler so handlers get the typed args directly; this is only valid
        /// for events registered with that handler type.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((AdjustEventHandler)genericHandler)(genericTarget, this);
        }
    }

    internal static class Routed
    {
        public static RoutedEvent Register(string name, Type owner)
        {
            // Direct routing raises the event on the owner element only; it does not bubble or
            // tunnel.
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Direct, typeof(RoutedEventHandler), owner);
        }

        public static void Raise(UIElement element, RoutedEvent routedEvent)
        {
            // The raising element is set as the event source.
            element.RaiseEvent(new RoutedEventArgs(routedEvent, element));
        }
    }

    /// <summary>
    /// A seek slider: IsSeeking is true while the user drags the thumb; ThumbLostCaptured is
    /// raised when the thumb lets go of the mouse or a click on the track moves the value.
    /// </summary>
    public class MediaTimelineSlider : Slider
    {
        public static readonly RoutedEvent ThumbLostCapturedEvent = Routed.Register("ThumbLostCaptured", typeof(MediaTimelineSlider));

        public event RoutedEventHandler ThumbLostCaptured
        {
            add { AddHandler(ThumbLostCapturedEvent, value); }
            remove { RemoveHandler(ThumbLostCapturedEvent, value); }
        }

        public MediaTimelineSlider()
        {
            // A track click jumps the value to the clicked point instead of paging.
            // OnPreviewMouseLeftButtonDown raises ThumbLostCaptured for such clicks only while
            // this is on.
            IsMoveToPointEnabled = true;
        }

        /// <summary>Set when the user moves the value (drags the thumb or clicks the track); the user of the slider clears it.</summary>
        public bool IsSeeking { get; set; }

        /// <summary>The seek thumb (null before the template is applied).</summary>
        public Thumb Thumb
        {
            // Null until a template with a Track named PART_Track exists; every caller has to
            // handle that.
            get { return (Track == null) ? null : Track.Thumb; }
        }

        protected Track Track
        {
            get
            {
                // Applying the template first lets the part be found before the first layout pass.
                ApplyTemplate();
                return GetTemplateChild("PART_Track") as Track;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The handler is attached to the thumb of the template just applied. Any loss of mouse
            // capture by the thumb, such as the end of a drag, raises ThumbLostCaptured.
            if (Thumb != null)
                Thumb.LostMouseCapture += (s, e) => Routed.Raise(this, ThumbLostCapturedEvent);
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            // Checking the source keeps drags of other thumbs inside the slider, such as the
            // selection thumbs, from counting as a seek.
            if (e.OriginalSource == Thumb)
                IsSeeking = true;
            base.OnThumbDragDelta(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Evaluated before the base call, which moves the value to the click point. A press
            // with no thumb at all sets nothing and raises nothing.
            bool bTrack = Thumb != null && !Thumb.IsMouseOver;
            if (bTrack)
                IsSeeking = true;
            base.OnPreviewMouseLeftButtonDown(e);
            // the click moved the value to the point: seek there, as a thumb drag does when it lets go
            if (bTrack && IsMoveToPointEnabled)
                Routed.Raise(this, ThumbLostCapturedEvent);
        }

        /// <summary>
        /// A canvas laid over the track (in the track's cell of the template) for extra
        /// thumbs or bars; null when the template has no PART_Track in a panel.
        /// </summary>
        protected Canvas AddTrackCanvas(bool bBehindTrack)
        {
            // Each call inserts a new canvas; the caller keeps the reference.
            Track track = Track;
            // The track's parent must be a Panel, or no canvas is added.
            Panel panel = (track == null) ? null : VisualTreeHelper.GetParent(track) as Panel;
            if (panel == null)
                return null;
            // ClipToBounds is off so children may extend past the track's cell.
            Canvas canvas = new Canvas { ClipToBounds = false };
            // Copying the track's grid cell and spans makes the canvas cover the same area; a
            // panel that is not a Grid ignores these settings.
            Grid.SetRow(canvas, Grid.GetRow(track));
            Grid.SetColumn(canvas, Grid.GetColumn(track));
            Grid.SetRowSpan(canvas, Grid.GetRowSpan(track));
            Grid.SetColumnSpan(canvas, Grid.GetColumnSpan(track));
            // Inserting before the track draws the canvas under it, and inserting after draws it
            // on top.
            int index = panel.Children.IndexOf(track);
            panel.Children.Insert(bBehindTrack ? index : index + 1, canvas);
            return canvas;
        }

        /// <summary>X of a slider value on the canvas (the centre the seek thumb has at that value).</summary>
        protected double ValueToX(double value, Canvas canvas)
        {
            // Returns 0 when there is no track or canvas, or when Maximum <= Minimum, which also
            // prevents a division by zero.
            Track track = Track;
            if (track == null || canvas == null || Maximum <= Minimum)
                return 0;
            double thumbW = (track.Thumb != null) ? track.Thumb.ActualWidth : 0;
            // The thumb centre runs over the track width minus one thumb width, offset by half a
            // thumb. Example: range 0..100, track 207 and thumb 7 wide, value 25 gives
            // 0.25*200+3.5 = 53.5. Values outside the range are not clamped here.
            double x = (value - Minimum) / (Maximum - Minimum) * Math.Max(0, track.ActualWidth - thumbW) + thumbW / 2;
            // Reversed direction mirrors the position: 53.5 becomes 207-53.5 = 153.5.
            if (IsDirectionReversed)
                x = track.ActualWidth - x;
            // Converts from track coordinates to canvas coordinates.
            return track.TranslatePoint(new Point(x, 0), canvas).X;
        }

        /// <summary>Slider value at an x of the canvas.</summary>
        protected double XToValue(double x, Canvas canvas)
        {
            Track track = Track;
            if (track == null || canvas == null)
                return Minimum;
            double thumbW = (track.Thumb != null) ? track.Thumb.ActualWidth : 0;
            // Inverse of ValueToX: the canvas x is converted into track coordinates, mirrored when
            // reversed, and half a thumb is removed.
            double tx = canvas.TranslatePoint(new Point(x, 0), track).X;
            if (IsDirectionReversed)
                tx = track.ActualWidth - tx;
            // A range of at least 1 avoids dividing by zero when the track is no wider than the
            // thumb.
            double range = Math.Max(1, track.ActualWidth - thumbW);
            // Clamped into Minimum..Maximum. Example with the numbers above: x 53.5 gives
            // (53.5-3.5)/200*100 = 25.
            return Math.Max(Minimum, Math.Min(Maximum, Minimum + (tx - thumbW / 2) / range * (Maximum - Minimum)));
        }
    }

    /// <summary>
    /// A seek slider with a selection (SelectionStart..SelectionEnd) that the user sets with a
    /// start thumb and an end thumb. The seek value stays inside the selection. The selection is
    /// at least MinSelectionRange long; an end thumb dragged within SnapRange of the slider's
    /// ends or of the seek value snaps to it. While a selection thumb is dragged its tooltip shows
    /// what the matching AutoToolTipContentDelegate returns for its value.
    /// </summary>
    public class BoundedMediaTimelineSlider : MediaTimelineSlider
    {
        /// <summary>
        /// Turns a selection value into the text of the drag tooltip.
        /// </summary>
        public delegate string AutoToolTipContentDelegate(double value);

        /// <summary>
        /// All of these events use direct routing and are raised on the slider itself.
        /// </summary>
        public static readonly RoutedEvent StartThumbDragStartedEvent = Routed.Register("StartThumbDragStarted", typeof(BoundedMediaTimelineSlider));
        public static readonly RoutedEvent StartThumbDragDeltaEvent = Routed.Register("StartThumbDragDelta", typeof(BoundedMediaTimelineSlider));
        public static readonly RoutedEvent StartThumbDragCompletedEvent = Routed.Register("StartThumbDragCompleted", typeof(BoundedMediaTimelineSlider));
        public static readonly RoutedEvent EndThumbDragStartedEvent = Routed.Register("EndThumbDragStarted", typeof(BoundedMediaTimelineSlider));
        public static readonly RoutedEvent EndThumbDragDeltaEvent = Routed.Register("EndThumbDragDelta", typeof(BoundedMediaTimelineSlider));
        public static readonly RoutedEvent EndThumbDragCompletedEvent = Routed.Register("EndThumbDragCompleted", typeof(BoundedMediaTimelineSlider));
        public static readonly RoutedEvent SeekThumbDragCompletedEvent = Routed.Register("SeekThumbDragCompleted", typeof(BoundedMediaTimelineSlider));

        public event RoutedEventHandler StartThumbDragStarted { add { AddHandler(StartThumbDragStartedEvent, value); } remove { RemoveHandler(StartThumbDragStartedEvent, value); } }
        public event RoutedEventHandler StartThumbDragDelta { add { AddHandler(StartThumbDragDeltaEvent, value); } remove { RemoveHandler(StartThumbDragDeltaEvent, value); } }
        public event RoutedEventHandler StartThumbDragCompleted { add { AddHandler(StartThumbDragCompletedEvent, value); } remove { RemoveHandler(StartThumbDragCompletedEvent, value); } }
        public event RoutedEventHandler EndThumbDragStarted { add { AddHandler(EndThumbDragStartedEvent, value); } remove { RemoveHandler(EndThumbDragStartedEvent, value); } }
        public event RoutedEventHandler EndThumbDragDelta { add { AddHandler(EndThumbDragDeltaEvent, value); } remove { RemoveHandler(EndThumbDragDeltaEvent, value); } }
        public event RoutedEventHandler EndThumbDragCompleted { add { AddHandler(EndThumbDragCompletedEvent, value); } remove { RemoveHandler(EndThumbDragCompletedEvent, value); } }
        public event RoutedEventHandler SeekThumbDragCompleted { add { AddHandler(SeekThumbDragCompletedEvent, value); } remove { RemoveHandler(SeekThumbDragCompletedEvent, value); } }

        /// <summary>
        /// With several subscribers, invoking a multicast delegate returns the last handler's
        /// string.
        /// </summary>
        public event AutoToolTipContentDelegate StartThumbAutoToolTipContentDelegate;
        public event AutoToolTipContentDelegate EndThumbAutoToolTipContentDelegate;

        /// <summary>
        /// Both default to 0. A SnapRange of 0 snaps only on an exact match, and a
        /// MinSelectionRange of 0 lets start and end meet.
        /// </summary>
        public double MinSelectionRange { get; set; }
        public double SnapRange { get; set; }

        private Canvas _canvas;
        /// <summary>
        /// The thumbs are created once and reused each time a template is applied. Their width is
        /// used to centre them on their value.
        /// </summary>
        private readonly Thumb _startThumb = new Thumb { Width = 7, Height = 18, Cursor = Cursors.SizeWE };
        private readonly Thumb _endThumb = new Thumb { Width = 7, Height = 18, Cursor = Cursors.SizeWE };
        /// <summary>
        /// One tooltip serves both thumbs; ShowToolTip retargets it to the thumb being dragged.
        /// </summary>
        private readonly ToolTip _toolTip = new ToolTip { Placement = PlacementMode.Top };
        /// <summary>
        /// Running x of the thumb being dragged, in canvas coordinates. It starts at the edge's x
        /// and adds each DragDelta's HorizontalChange.
        /// </summary>
        private double _dragX;

        static BoundedMediaTimelineSlider()
        {
            // Every Value assignment passes through CoerceSeekValue, and the default stays 0.0.
            ValueProperty.OverrideMetadata(typeof(BoundedMediaTimelineSlider), new FrameworkPropertyMetadata(0.0, null, CoerceSeekValue));
        }

        public BoundedMediaTimelineSlider()
        {
            IsSelectionRangeEnabled = true;
            HookThumb(_startThumb, true);
            HookThumb(_endThumb, false);
        }

        private static object CoerceSeekValue(DependencyObject d, object value)
        {
            BoundedMediaTimelineSlider s = (BoundedMediaTimelineSlider)d;
            // Example: range 0..100, selection 20..60. A value of 75 becomes 60, and -5 becomes 0
            // and then 20.
            double v = Math.Max(s.Minimum, Math.Min(s.Maximum, (double)value));
            // With an empty or inverted selection, such as both ends at their default 0, only the
            // Minimum..Maximum clamp applies.
            if (s.SelectionEnd > s.SelectionStart)
                v = Math.Max(s.SelectionStart, Math.Min(s.SelectionEnd, v));
            return v;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A UIElement can have only one visual parent. The reused thumbs are detached from the
            // previous canvas before they are added to the new one.
            if (_canvas != null)
                _canvas.Children.Clear();
            _canvas = AddTrackCanvas(false);
            if (_canvas == null)
                return;
            _canvas.Children.Add(_startThumb);
            _canvas.Children.Add(_endThumb);
            // Sizes are only known after layout, so the thumbs are placed again whenever the
            // canvas is resized.
            _canvas.SizeChanged += (s, e) => PlaceThumbs();
            PlaceThumbs();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectionStartProperty || e.Property == SelectionEndProperty || e.Property == MinimumProperty || e.Property == MaximumProperty)
            {
                // Re-coercing keeps the seek value inside the new selection or range, and the
                // thumbs follow the new edges.
                CoerceValue(ValueProperty);
                PlaceThumbs();
            }
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            // Raised only for drags of the seek thumb, not of the selection thumbs.
            if (e.OriginalSource == Thumb)
                Routed.Raise(this, SeekThumbDragCompletedEvent);
        }

        /// <summary>
        /// Not calling the base here also skips IsSeeking, move-to-point and ThumbLostCaptured for
        /// presses on the selection thumbs.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // a press on a selection thumb drags that thumb; it does not move the seek value
            if (!_startThumb.IsMouseOver && !_endThumb.IsMouseOver)
                base.OnPreviewMouseLeftButtonDown(e);
        }

        private void PlaceThumbs()
        {
            if (_canvas == null)
                return;
            // Vertically centred; both thumbs share one height, so one top serves both.
            double top = (_canvas.ActualHeight - _startThumb.Height) / 2;
            // Left is the value's x minus half the width, so the thumb's centre sits on the edge's
            // value.
            Canvas.SetLeft(_startThumb, ValueToX(SelectionStart, _canvas) - _startThumb.Width / 2);
            Canvas.SetLeft(_endThumb, ValueToX(SelectionEnd, _canvas) - _endThumb.Width / 2);
            Canvas.SetTop(_startThumb, top);
            Canvas.SetTop(_endThumb, top);
        }

        private void HookThumb(Thumb thumb, bool bStart)
        {
            thumb.ToolTip = _toolTip;
            thumb.DragStarted += (s, e) =>
            {
                // The drag starts from the current x of the edge being moved.
                _dragX = ValueToX(bStart ? SelectionStart : SelectionEnd, _canvas);
                ShowToolTip(thumb, bStart);
                Routed.Raise(this, bStart ? StartThumbDragStartedEvent : EndThumbDragStartedEvent);
                // Marks the drag as handled as it bubbles up to the slider.
                e.Handled = true;
            };
            thumb.DragDelta += (s, e) =>
            {
                _dragX += e.HorizontalChange;
                // Setting SelectionStart or SelectionEnd reaches OnPropertyChanged, which
                // re-coerces Value and moves the thumbs.
                MoveSelection(bStart, XToValue(_dragX, _canvas));
                ShowToolTip(thumb, bStart);
                Routed.Raise(this, bStart ? StartThumbDragDeltaEvent : EndThumbDragDeltaEvent);
                e.Handled = true;
            };
            thumb.DragCompleted += (s, e) =>
            {
                // Closes the shared tooltip, whichever thumb opened it.
                _toolTip.IsOpen = false;
                Routed.Raise(this, bStart ? StartThumbDragCompletedEvent : EndThumbDragCompletedEvent);
                e.Handled = true;
            };
        }

        private void MoveSelection(bool bStart, double v)
        {
            // The first target within SnapRange wins, in the order Minimum, Maximum, Value.
            // Example: SnapRange 2, range 0..100, Value 30. A v of 29 becomes 30 and a v of 1.5
            // becomes 0.
            foreach (double snap in new double[] { Minimum, Maximum, Value })
            {
                if (Math.Abs(v - snap) <= SnapRange)
                {
                    v = snap;
                    break;
                }
            }
            // The start stays at least MinSelectionRange below the end and never goes below
            // Minimum. Example: end 60, range 5, v 58 gives start 55. If end minus range is below
            // Minimum, Minimum wins.
            if (bStart)
                SelectionStart = Math.Max(Minimum, Math.Min(v, SelectionEnd - MinSelectionRange));
            else
                SelectionEnd = Math.Min(Maximum, Math.Max(v, SelectionStart + MinSelectionRange));
        }

        private void ShowToolTip(Thumb thumb, bool bStart)
        {
            AutoToolTipContentDelegate content = bStart ? StartThumbAutoToolTipContentDelegate : EndThumbAutoToolTipContentDelegate;
            // Without a subscriber no tooltip opens for this thumb.
            if (content == null)
                return;
            // Shows the value after MoveSelection has applied snapping and clamping.
            _toolTip.Content = content(bStart ? SelectionStart : SelectionEnd);
            _toolTip.PlacementTarget = thumb;
            _toolTip.IsOpen = true;
            _toolTip.HorizontalOffset += 0.001;   // moves the open tooltip along with the thumb
            _toolTip.HorizontalOffset -= 0.001;
        }
    }

    /// <summary>
    /// A seek slider that draws coloured bars (highlights, exclusions, captions, voice-overs)
    /// under its track, plus one temporary bar that grows while something is being recorded or
    /// held. Pressing the mouse on a bar raises AdjustStart for it, releasing raises AdjustEnd.
    /// TrackGridLoaded is raised when the bar area is ready (sizes known).
    /// </summary>
    public class MagicMomentSlider : MediaTimelineSlider
    {
        /// <summary>
        /// The two Adjust events are registered directly because they use AdjustEventHandler rather
        /// than RoutedEventHandler.
        /// </summary>
        public static readonly RoutedEvent TrackGridLoadedEvent = Routed.Register("TrackGridLoaded", typeof(MagicMomentSlider));
        public static readonly RoutedEvent AdjustStartEvent = EventManager.RegisterRoutedEvent("AdjustStart", RoutingStrategy.Direct, typeof(AdjustEventHandler), typeof(MagicMomentSlider));
        public static readonly RoutedEvent AdjustEndEvent = EventManager.RegisterRoutedEvent("AdjustEnd", RoutingStrategy.Direct, typeof(AdjustEventHandler), typeof(MagicMomentSlider));

        public event RoutedEventHandler TrackGridLoaded { add { AddHandler(TrackGridLoadedEvent, value); } remove { RemoveHandler(TrackGridLoadedEvent, value); } }
        public event AdjustEventHandler AdjustStart { add { AddHandler(AdjustStartEvent, value); } remove { RemoveHandler(AdjustStartEvent, value); } }
        public event AdjustEventHandler AdjustEnd { add { AddHandler(AdjustEndEvent, value); } remove { RemoveHandler(AdjustEndEvent, value); } }

        /// <summary>
        /// Start and End are in slider value units and may come in either order. Shape is the
        /// rectangle drawn for the bar.
        /// </summary>
        private class Bar
        {
            public double Start, End;
            public MagicMomentBarType Type;
            public Rectangle Shape;
        }

        /// <summary>
        /// Kept in creation order; the position in this list is the index reported by the Adjust
        /// events.
        /// </summary>
        private readonly List<Bar> _bars = new List<Bar>();
        /// <summary>
        /// The single temporary bar is kept apart from the list, so it is never hit-tested, counted
        /// or cleared by ClearAllBars.
        /// </summary>
        private Bar _tempBar;
        private Canvas _canvas;
        /// <summary>
        /// Bar pressed by the last left-button press, or -1; it is set on press and reset on
        /// release.
        /// </summary>
        private int _adjustIndex = -1;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Placed behind the track so the bars draw under it.
            _canvas = AddTrackCanvas(true);
            if (_canvas == null)
                return;
            // Clicks pass through the canvas to the track. Bar hits are worked out from the mouse
            // position in GetMouseOverBarType instead.
            _canvas.IsHitTestVisible = false;
            _canvas.Loaded += (s, e) => Routed.Raise(this, TrackGridLoadedEvent);
            _canvas.SizeChanged += (s, e) => PlaceBars();
            // Bars created before a canvas existed have shapes with no parent; they are added here
            // and placed once the canvas is sized.
            foreach (Bar bar in _bars)
                _canvas.Children.Add(bar.Shape);
            if (_tempBar != null)
                _canvas.Children.Add(_tempBar.Shape);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == MinimumProperty || e.Property == MaximumProperty)
                PlaceBars();
        }

        /// <summary>
        /// Neither the values nor duplicates are checked; the bar is drawn from whichever end is
        /// further left.
        /// </summary>
        public void CreateBar(double dStart, double dEnd, MagicMomentBarType type, Brush brush)
        {
            Bar bar = NewBar(dStart, dEnd, type, brush);
            _bars.Add(bar);
            PlaceBar(bar);
        }

        /// <summary>
        /// Counts list bars only; the temporary bar is not included.
        /// </summary>
        public int GetBarCount(MagicMomentBarType type)
        {
            return _bars.Count(b => b.Type == type);
        }

        /// <summary>
        /// The temporary bar is left in place.
        /// </summary>
        public void ClearAllBars()
        {
            foreach (Bar bar in _bars)
                RemoveShape(bar);
            _bars.Clear();
        }

        public void ClearCaptionBar()
        {
            // ToList takes a snapshot, because removing from the list while enumerating the Where
            // query would throw. Later bars' indices shift down.
            foreach (Bar bar in _bars.Where(b => b.Type == MagicMomentBarType.CAPTION).ToList())
            {
                RemoveShape(bar);
                _bars.Remove(bar);
            }
        }

        public void CreateTempBar(double dStart, double dEnd, MagicMomentBarType type, Brush brush)
        {
            // Only one temporary bar exists; a new one replaces the previous one and its shape.
            RemoveTempBar();
            _tempBar = NewBar(dStart, dEnd, type, brush);
            PlaceBar(_tempBar);
        }

        /// <summary>Moves the temporary bar's end to dEnd.</summary>
        public void UpdateTempBar(double dEnd)
        {
            // Does nothing when no temporary bar exists; Start is left unchanged.
            if (_tempBar == null)
                return;
            _tempBar.End = dEnd;
            PlaceBar(_tempBar);
        }

        public void RemoveTempBar()
        {
            if (_tempBar != null)
                RemoveShape(_tempBar);
            _tempBar = null;
        }

        /// <summary>The bar under the mouse (the last created one if they overlap), or UNKNOWN and -1.</summary>
        public void GetMouseOverBarType(out MagicMomentBarType type, out int index)
        {
            type = MagicMomentBarType.UNKNOWN;
            index = -1;
            // Requires the mouse to be over the slider.
            if (_canvas == null || !IsMouseOver)
                return;
            Point p = Mouse.GetPosition(_canvas);
            // Because the canvas is not hit-testable, the vertical bounds are checked by hand.
            if (p.Y < 0 || p.Y > _canvas.ActualHeight)
                return;
            // Searching from the end makes the most recently created bar win where bars overlap.
            for (int i = _bars.Count - 1; i >= 0; i--)
            {
                // Values are clamped into the range first, so a bar outside it still covers a
                // pixel at the nearer end.
                double x1 = ValueToX(_bars[i].Start);
                double x2 = ValueToX(_bars[i].End);
                // Both edges are inclusive, and a bar given with End before Start still matches.
                if (p.X >= Math.Min(x1, x2) && p.X <= Math.Max(x1, x2))
                {
                    type = _bars[i].Type;
                    index = i;
                    return;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            MagicMomentBarType type;
            int index;
            GetMouseOverBarType(out type, out index);
            Thumb thumb = Thumb;
            // A press on the seek thumb never starts an adjust, even over a bar; without a thumb,
            // any press over a bar does.
            if (index >= 0 && (thumb == null || !thumb.IsMouseOver))
            {
                _adjustIndex = index;
                // Raised before the base handling, which may set IsSeeking and move the value to
                // the click point.
                RaiseEvent(new AdjustEventArgs(AdjustStartEvent, this, type, index));
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // The bounds check covers bars removed between press and release; the type sent is the
            // one now at that index.
            if (_adjustIndex >= 0 && _adjustIndex < _bars.Count)
                RaiseEvent(new AdjustEventArgs(AdjustEndEvent, this, _bars[_adjustIndex].Type, _adjustIndex));
            // Reset so a later release without a press on a bar raises nothing.
            _adjustIndex = -1;
        }

        private Bar NewBar(double dStart, double dEnd, MagicMomentBarType type, Brush brush)
        {
            // The shape is not positioned here; it is added to the canvas only if one exists, and
            // OnApplyTemplate adds it otherwise.
            Bar bar = new Bar { Start = dStart, End = dEnd, Type = type, Shape = new Rectangle { Fill = brush } };
            if (_canvas != null)
                _canvas.Children.Add(bar.Shape);
            return bar;
        }

        private void RemoveShape(Bar bar)
        {
            if (_canvas != null)
                _canvas.Children.Remove(bar.Shape);
        }

        /// <summary>
        /// Re-lays out every bar, the temporary one included, after a size or range change.
        /// </summary>
        private void PlaceBars()
        {
            foreach (Bar bar in _bars)
                PlaceBar(bar);
            if (_tempBar != null)
                PlaceBar(_tempBar);
        }

        private void PlaceBar(Bar bar)
        {
            if (_canvas == null)
                return;
            // Example: range 0..100, track 207, thumb 7, bar 20..30 gives x1 43.5 and x2 63.5, so
            // left is 43.5 and width is 20. A bar at 150..160 clamps to 100 at both ends and gets
            // width 1.
            double x1 = ValueToX(bar.Start);
            double x2 = ValueToX(bar.End);
            Canvas.SetLeft(bar.Shape, Math.Min(x1, x2));
            // The minimum width of 1 keeps a zero-length bar visible. Height fills the canvas, and
            // Top is not set, so the bar starts at the canvas top.
            bar.Shape.Width = Math.Max(1, Math.Abs(x2 - x1));
            bar.Shape.Height = _canvas.ActualHeight;
        }

        private double ValueToX(double value)
        {
            // Clamps because the base ValueToX does not, which pins out-of-range bars to the ends
            // of the track.
            return ValueToX(Math.Max(Minimum, Math.Min(Maximum, value)), _canvas);
        }
    }

    /// <summary>
    /// The magic moments buttons: previous shot, previous frame, include, neutral, exclude,
    /// next frame, next shot. Each button clicks on press and again while held (RepeatButton); its
    /// click (and for include/neutral/exclude also its preview mouse down and up) is passed on
    /// as this control's event.
    /// </summary>
    public class MagicMomentButtons : UserControl
    {
        /// <summary>
        /// Each event is raised with this control as sender and the button's own event args.
        /// </summary>
        public event RoutedEventHandler IncludeClick, IncludePreviewMouseDown, IncludePreviewMouseUp;
        public event RoutedEventHandler ExcludeClick, ExcludePreviewMouseDown, ExcludePreviewMouseUp;
        public event RoutedEventHandler NeutralClick, NeutralPreviewMouseDown, NeutralPreviewMouseUp;
        public event RoutedEventHandler PrevFrameClick, NextFrameClick, PrevShotClick, NextShotClick;

        public MagicMomentButtons()
        {
            // One horizontal, centred row holds all seven buttons.
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(MakeButton("|\u25C0\u25C0", "Previous shot", (s, e) => PrevShotClick?.Invoke(this, e)));
            panel.Children.Add(MakeButton("\u25C0|", "Previous frame", (s, e) => PrevFrameClick?.Invoke(this, e)));
            // A RepeatButton keeps clicking while held. Forwarding its preview mouse down and up
            // lets listeners tell when a hold starts and ends.
            RepeatButton include = MakeButton("Include", null, (s, e) => IncludeClick?.Invoke(this, e));
            include.PreviewMouseDown += (s, e) => IncludePreviewMouseDown?.Invoke(this, e);
            include.PreviewMouseUp += (s, e) => IncludePreviewMouseUp?.Invoke(this, e);
            panel.Children.Add(include);
            RepeatButton neutral = MakeButton("Neutral", null, (s, e) => NeutralClick?.Invoke(this, e));
            neutral.PreviewMouseDown += (s, e) => NeutralPreviewMouseDown?.Invoke(this, e);
            neutral.PreviewMouseUp += (s, e) => NeutralPreviewMouseUp?.Invoke(this, e);
            panel.Children.Add(neutral);
            RepeatButton exclude = MakeButton("Exclude", null, (s, e) => ExcludeClick?.Invoke(this, e));
            exclude.PreviewMouseDown += (s, e) => ExcludePreviewMouseDown?.Invoke(this, e);
            exclude.PreviewMouseUp += (s, e) => ExcludePreviewMouseUp?.Invoke(this, e);
            panel.Children.Add(exclude);
            panel.Children.Add(MakeButton("|\u25B6", "Next frame", (s, e) => NextFrameClick?.Invoke(this, e)));
            panel.Children.Add(MakeButton("\u25B6\u25B6|", "Next shot", (s, e) => NextShotClick?.Invoke(this, e)));
            // The row becomes the control's whole content.
            Content = panel;
        }

        private static RepeatButton MakeButton(string content, string toolTip, RoutedEventHandler click)
        {
            // Every button gets the same minimum width and margin; a null tooltip shows none.
            RepeatButton button = new RepeatButton { Content = content, ToolTip = toolTip, MinWidth = 32, Margin = new Thickness(2) };
            button.Click += click;
            return button;
        }
    }
}
