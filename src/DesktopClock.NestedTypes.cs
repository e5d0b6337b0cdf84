/*
 * Nested helper types for the clock window. They cover time zones grouped under one zone, a
 * copyable bag of appearance settings, per-language string tables, fixed alarm presets, and the
 * controls and saved draft state of the alarm editor. SettingsHeadingText draws a stroked icon
 * from path data to the left of its text, in the text's own colour. ClockOutline draws the frame
 * as a plain, dashed, dotted, double or thick line, and takes its corner radius from the window's
 * ClockCornerRadius. DialogOwner lets Windows Forms dialogs use a WPF window handle as their
 * owner.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

sealed partial class DesktopClock : Window
{
    private sealed class WorldRegion
    {
        public TimeZoneInfo Zone;
        public readonly List<TimeZoneInfo> Members = new List<TimeZoneInfo>();
    }

    private sealed class Appearance
    {
        public bool hideSeconds, fontBold, fontItalic, timeFontBold, timeFontItalic, squareCorners, rectangularDial, circularDigital;
        public int dateTransparency, timeTransparency, imageDarkness = 60;
        public int frameStyle, gradientOffset, gradientDirection = DefaultGradientDirection;
        public bool dateBelow, hideDate;
        public bool hideFrame, frameShadow;
        public Color? customFrameColor;
        public int dateFormat;
        public Color? customDateColor, dialMarkerColor;
        public Color customBackground = DefaultBackground, gradientStart = DefaultBackground, gradientEnd = DefaultGradientEnd;
        public int backgroundIndex;
        public string backgroundImagePath = "";
        public Brush backgroundImage;
        public int imageFit, dateSize = DefaultDateSize, timeSize = DefaultTimeSize, dateSpacing = 8;
        public string dateFontName = "", timeFontName = "";
        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the same backgroundImage Brush object with
        /// the original, while colours, numbers and strings behave as independent values.
        /// </summary>
        public Appearance Copy() => (Appearance)MemberwiseClone();
    }

    private sealed class LanguageCatalog
    {
        public string Code;
        public string Name;
        /// <summary>
        /// The ordinal comparer makes key lookups exact and case-sensitive, independent of culture.
        /// </summary>
        public readonly Dictionary<string, string> Strings = new Dictionary<string, string>(StringComparer.Ordinal);
    }

    private sealed class AlarmPreset
    {
        public readonly AlarmRepeat Repeat;
        public readonly int Minutes, Duration;
        public readonly string AudioName;
        public readonly int Blink;
        public readonly int Weekdays;
        public readonly DateTime OnceDate;
        /// <summary>
        /// The default weekdays value, AllAlarmWeekdays, has all seven low bits set.
        /// </summary>
        public AlarmPreset(AlarmRepeat repeat, int minutes, int duration, string audioName,
            int weekdays = AllAlarmWeekdays, DateTime onceDate = default(DateTime), int blink = 0)
        {
            Repeat = repeat;
            Minutes = minutes;
            Duration = duration;
            AudioName = audioName;
            Blink = blink; Weekdays = weekdays; OnceDate = onceDate;
        }
    }

    private sealed class AlarmEditorRow
    {
        public ComboBox Hour, Minute, Repeat, Duration, Blink, Sound;
        public readonly CheckBox[] Weekdays = new CheckBox[7];
    }

    private sealed class AlarmEditorDraft
    {
        public bool Scheduled;
        public int[][] Rows;
        public string[] Sounds;
        public string SavedState;
    }

    private sealed class SettingsHeadingText : TextBlock
    {
        public SettingsHeadingText(string data)
        {
            // Null data leaves a plain TextBlock with no icon, padding or background.
            if (data == null) return;
            Geometry icon = Geometry.Parse(data);
            icon.Freeze();
            // The 28-pixel left padding keeps the text clear of the 20-pixel icon drawn at the
            // left edge.
            Padding = new Thickness(28, 0, 0, 0);
            Pen outline = new Pen { Thickness = 1.8, StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
            // Binding the pen's brush to Foreground makes the icon recolour whenever the text
            // colour changes.
            BindingOperations.SetBinding(outline, Pen.BrushProperty, new Binding("Foreground") { Source = this });
            DrawingGroup group = new DrawingGroup();
            // This invisible 24×24 square fixes the drawing bounds to the whole viewbox, so the
            // icon keeps its place and scale instead of being stretched to the bounds of its own
            // geometry.
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 24, 24))));
            group.Children.Add(new GeometryDrawing(null, outline, icon));
            // The 24-unit icon space maps onto a single, untiled 20×20 square at the element's
            // left edge.
            DrawingBrush brush = new DrawingBrush(group) {
                ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, 24, 24),
                ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 20, 20),
                Stretch = Stretch.Fill, TileMode = TileMode.None
            };
            Background = brush;
            SizeChanged += delegate {
                // This centres the icon vertically. A height of 30 gives y = 5, and any height
                // under 20 clamps to 0.
                brush.Viewport = new Rect(0, Math.Max(0, (ActualHeight - 20) / 2), 20, 20);
            };
        }
    }

    private sealed class ClockOutline : FrameworkElement
    {
        private static readonly DashStyle Dashes = new DashStyle(new double[] { 4, 2.5 }, 0);
        private static readonly DashStyle Dots = new DashStyle(new double[] { 0, 2.5 }, 0);

        private Brush strokeBrush;
        public Brush Stroke { get { return strokeBrush; } private set { strokeBrush = value; } }
        private bool ellipse, square;
        private int lineStyle;

        /// <summary>
        /// The outline ignores hit testing, so clicks pass through to the elements beneath it.
        /// </summary>
        public ClockOutline() { IsHitTestVisible = false; }

        public void Apply(Brush stroke, int style, bool squareCorners, Color? shadowColor, bool roundOutline = false)
        {
            Stroke = stroke;
            ellipse = roundOutline;
            lineStyle = style;
            square = squareCorners;
            // Passing no shadow colour removes any effect left over from an earlier call.
            Effect = shadowColor.HasValue
                ? new System.Windows.Media.Effects.DropShadowEffect
                    { Color = shadowColor.Value, BlurRadius = 5, ShadowDepth = 2, Opacity = 0.65 }
                : null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext context)
        {
            if (Stroke == null || Stroke == Brushes.Transparent) return;
            // Style 5 gives width 4, styles 3 and 4 give width 1, and every other style gives
            // width 2.
            double width = lineStyle == 5 ? 4 : (lineStyle == 4 || lineStyle == 3 ? 1 : 2);
            Pen pen = new Pen(Stroke, width);
            if (lineStyle == 1) pen.DashStyle = Dashes;
            // A zero-length dash with a round cap draws each dash as a dot.
            if (lineStyle == 2) { pen.DashStyle = Dots; pen.DashCap = PenLineCap.Round; }
            // Insetting by half the pen width keeps the stroke inside the element's bounds. A
            // width of 4 gives an inset of 2, and a width of 1 is raised to an inset of 1.
            DrawStroke(context, pen, Math.Max(1, width / 2));
            if (lineStyle == 3) DrawStroke(context, pen, 4);
        }

        private void DrawStroke(DrawingContext context, Pen pen, double inset)
        {
            double w = ActualWidth - inset * 2, h = ActualHeight - inset * 2;
            // When the element is smaller than twice the inset, nothing is drawn.
            if (w <= 0 || h <= 0) return;
            if (ellipse) context.DrawEllipse(null, pen, new Point(ActualWidth / 2, ActualHeight / 2), w / 2, h / 2);
            else
            {
                // Taking the inset off the radius keeps an inner line concentric with the outer
                // corner. A radius of 10 with an inset of 4 gives 6, and the result never goes
                // below 0.
                double radius = square ? 0 : Math.Max(0, ClockCornerRadius.TopLeft - inset);
                context.DrawRoundedRectangle(null, pen, new Rect(inset, inset, w, h), radius, radius);
            }
        }
    }

    private sealed class DialogOwner : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; private set; }
        public DialogOwner(IntPtr handle) { Handle = handle; }
    }
}
