/*
 * Draws an analog clock face in code and turns its hands once a second. The constructor reads a
 * SettingsManager loaded from the persisted settings and sizes the window to the dial plus a
 * 20-pixel margin on each side. DrawClock then builds the ring, tick marks and hands, and a
 * dispatcher timer rotates the hands about the dial centre. DrawClock must run before the timer's
 * first tick, because the tick reads the hand rectangles it creates. The close button and the
 * settings button both save the window position first, so a freshly created settings manager
 * starts from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace DesktopClock
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fill and stroke brushes and the base stroke width chosen by DrawClock from the theme and
        /// appearance; every ring, tick and hand is sized from thickness.
        /// </summary>
        Brush? clockColor;
        Brush? outlineColor;
        double thickness;
        /// <summary>
        /// Hands created by DrawClock. The second hand stays null when the seconds pointer is off,
        /// and the timer checks that same flag before touching it.
        /// </summary>
        Rectangle? secondPointer;
        Rectangle? minutePointer;
        Rectangle? hourPointer;
        /// <summary>
        /// Loads the persisted settings on construction. SavePosition writes the position back
        /// together with the other values as they were loaded then.
        /// </summary>
        readonly SettingsManager setMgr = new SettingsManager();

        public MainWindow()
        {
            InitializeComponent();

            Left = setMgr!.WindowX;
            Top = setMgr!.WindowY;

            // Window and clock are the dial size plus 40, leaving 20 pixels on every side for the
            // border ring and shadows; with Size 200 both become 240.
            Application.Current.MainWindow.Width = setMgr!.Size+40;
            Application.Current.MainWindow.Height = setMgr!.Size+40;
            clock.Width = setMgr!.Size+40;
            clock.Height = setMgr!.Size+40;
            // The buttons start hidden and appear only while ShowGUI has made them visible. Their
            // font is a tenth of the dial size, so Size 200 gives 20.
            closeButton.Visibility = Visibility.Hidden;
            settingsButton.Visibility = Visibility.Hidden;
            closeButton!.FontSize = setMgr!.Size/10;
            settingsButton!.FontSize = setMgr!.Size/10;

            if(setMgr.ThemeLight) 
            {
                closeButton.Foreground = new SolidColorBrush(Colors.White);
                settingsButton.Foreground = new SolidColorBrush(Colors.White);
            }

            closeButton.Click += (s, e) => { CloseApp(); };
            settingsButton.Click += (s, e) => { OpenSettings(); };

            // Must come before the timer, because the tick handler dereferences minutePointer and
            // hourPointer without a check.
            DrawClock();

            // This constructor overload starts the timer at once. The first tick comes one second
            // later, so until then the hands point straight up.
            DispatcherTimer tmr = new(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (object? e, EventArgs i) =>
            {
                double sec = DateTime.Now.Second;
                double min = DateTime.Now.Minute;
                double hour = DateTime.Now.Hour;
                // Each second is 6 degrees of a full turn. The minute hand adds a tenth of a
                // degree per second. The hour hand turns 30 degrees per hour, plus half a degree
                // per minute and 1/120 per second. Hour runs 0 to 23, so 15:30:00 gives 450+15 =
                // 465 degrees, which draws the same as 105: halfway between 3 and 4.
                RotateTransform secTransform = new(sec*6);
                RotateTransform minTransform = new(min*6 + sec/10);
                RotateTransform hourTransform = new(hour*30 + min/2 + sec/120);
                

                if(setMgr!.SecondsPointer) { secondPointer!.RenderTransform = secTransform; }
                
                minutePointer!.RenderTransform = minTransform;
                hourPointer!.RenderTransform = hourTransform;
            }
            , Dispatcher);
            // The dispatcher holds a running timer, and with it this window, until it stops.
            Closed += (s, e) => { tmr.Stop(); };
        }

        /// <summary>
        /// Saves first so the settings window, whose own SettingsManager reads the persisted store,
        /// opens at the clock's spot. The settings window is shown before this one closes, and it
        /// builds a fresh MainWindow when it closes in turn.
        /// </summary>
        private void OpenSettings()
        {
            SavePosition();
            SettingsWindow newSettings = new SettingsWindow()
            {
                Left = setMgr.WindowX,
                Top = setMgr.WindowY
            };
            newSettings.Show();
            Close();
        }

        private void CloseApp()
        {
            SavePosition();
            Close();
        }

        /// <summary>
        /// Save writes every field of setMgr, not only the two coordinates.
        /// </summary>
        private void SavePosition()
        {
            setMgr.WindowX = Left;
            setMgr.WindowY = Top;
            setMgr.Save();
        }

        /// <summary>
        /// Only toggles the two buttons. Hidden keeps their layout space, so the face does not
        /// shift.
        /// </summary>
        private void ShowGUI(object sender, MouseEventArgs e)
        {
            closeButton.Visibility = Visibility.Visible;
            settingsButton.Visibility = Visibility.Visible;
        }

        private void HideGUI(object sender, MouseEventArgs e)
        {
            closeButton.Visibility = Visibility.Hidden;
            settingsButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// DragMove works only while the left mouse button is held, and throws otherwise. The new
        /// position is persisted only by SavePosition.
        /// </summary>
        private void DragApp(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Builds three canvases. mainCanvas covers the whole window and holds the border ring.
        /// topCanvas (tick marks) and bottomCanvas (hands and centre disc) are Size square and
        /// offset by 20, so the dial centre sits at 20 + Size/2 in window coordinates. bottomCanvas
        /// is added last, so the hands draw over the ticks. Each call appends new children to
        /// clock; the constructor calls it once.
        /// </summary>
        private void DrawClock()
        {
            // Theme reads "light" only when ThemeLight is set, and any other state gives the dark
            // colours. The outline always takes the colour opposite to the fill.
            if(setMgr!.Theme == "light")
            {
                clockColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                outlineColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            }
            else
            {
                clockColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                outlineColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }

            // Thin gives 4, normal 6, and any other value 8.
            if(setMgr!.Appearance == "thin") { thickness = 4; }
            else if(setMgr!.Appearance == "normal") { thickness = 6; }
            else { thickness = 8; }

            Canvas mainCanvas = new Canvas()
            {
                Height = setMgr!.Size+40,
                Width = setMgr!.Size+40,
            };
            Canvas.SetTop(mainCanvas, 0);
            Canvas.SetLeft(mainCanvas, 0);

            Canvas topCanvas = new Canvas()
            {
                Height = setMgr!.Size,
                Width = setMgr!.Size,
            };
            Canvas.SetTop(topCanvas, 20);
            Canvas.SetLeft(topCanvas, 20);

            Canvas bottomCanvas = new Canvas
            {
                Height = setMgr!.Size,
                Width = setMgr!.Size,
            };
            Canvas.SetTop(bottomCanvas, 20);
            Canvas.SetLeft(bottomCanvas, 20);

            // A zero-depth shadow draws as a halo, black by default and white in the dark theme.
            // mainCanvas and topCanvas share this one effect object.
            if(setMgr!.Shadows)
            {
                DropShadowEffect shadowEffect = new()
                {
                    BlurRadius = 3,
                    ShadowDepth = 0
                };
                if(setMgr.ThemeDark) { shadowEffect.Color = Colors.White; }
                mainCanvas.Effect = shadowEffect;
                topCanvas.Effect = shadowEffect;
            }

            clock!.Children.Add(mainCanvas);
            clock!.Children.Add(topCanvas);
            clock!.Children.Add(bottomCanvas);

            if(setMgr!.ClockBorder)
            {
                // The outline ellipse is added before the ring, so the ring draws over it. It is 2
                // pixels wider, with a stroke 2 pixels thicker, and centred on the same point.
                if(setMgr!.Outline)
                {
                    Ellipse outlineCircle = new()
                    {
                        Width = setMgr!.Size+(4*thickness)+2,
                        Height = setMgr!.Size+(4*thickness)+2,
                        Margin = new Thickness(19-2*thickness),
                        StrokeThickness = thickness+2,
                        Stroke = outlineColor,
                    };
                    mainCanvas.Children.Add(outlineCircle);
                }

                // A width of Size+4t with a margin of 20-2t keeps the centre at 20+Size/2. For
                // Size 200 and t 6 the margin is 8 and the width 224, so the centre is 8+112 =
                // 120.
                Ellipse circle = new()
                {
                    Width = setMgr!.Size+(4*thickness),
                    Height = setMgr!.Size+(4*thickness),
                    Margin = new Thickness(20-2*thickness),
                    StrokeThickness = thickness,
                    Stroke = clockColor,
                };
                mainCanvas.Children.Add(circle);
            }

            // Sixty bars all start at the top centre of topCanvas and are rotated into place in
            // 6-degree steps. Quarter marks (i = 0, 15, 30, 45) are three thicknesses long, other
            // multiples of 5 two, and the rest one.
            for(int i = 0; i < 60; i++)
            {
                Rectangle bar = new Rectangle()
                {
                    Width = thickness,
                    Margin = new Thickness(setMgr!.Size/2-thickness/2, 0, setMgr!.Size/2-thickness/2, 0),
                    RadiusX = thickness/2,
                    RadiusY = thickness/2,
                    Fill = clockColor,
                    StrokeThickness = setMgr!.Outlines,
                    Stroke = outlineColor
                };

                if(i % 15 == 0) { bar.Height = thickness*3; }
                else if(i % 5 == 0) { bar.Height = thickness*2; }
                else { bar.Height = thickness; }

                // RenderTransformOrigin is relative to the bar, so a Y of (Size/2)/Height puts the
                // pivot Size/2 below the bar's top, at the dial centre. With Size 200 and a
                // 6-pixel bar that is 16.67. Height must already be set here.
                bar.RenderTransformOrigin = new Point(0.5, ((setMgr!.Size/2)/bar.Height));
                bar.RenderTransform = new RotateTransform(i*6);

                // "minimal" keeps only the quarter marks, "normal" adds the other five-minute
                // marks, and "full" keeps all sixty. Bars not added are dropped.
                if(i % 15 == 0) { topCanvas.Children.Add(bar); }
                else if((i % 5 == 0) && (setMgr!.Scales == "normal" || setMgr!.Scales == "full")) { topCanvas.Children.Add(bar); }
                else if(setMgr!.Scales == "full") { topCanvas.Children.Add(bar); }
            }

            // Each hand's top margin plus its height equals Size/2, so its bottom sits at the dial
            // centre, where RenderTransformOrigin (0.5, 1) pivots it. The hour tip stops 4
            // thicknesses from the edge, the minute tip 3 and the second tip 2, so each hand is
            // longer than the one before.
            hourPointer = new Rectangle()
            {
                Width = thickness*2,
                Height = (setMgr!.Size*0.5)-(thickness*4),
                Margin = new Thickness(setMgr!.Size/2-thickness, thickness*4, setMgr!.Size/2-thickness, setMgr!.Size/2),
                RadiusX = thickness,
                RadiusY = thickness,
                Fill = clockColor,
                StrokeThickness = setMgr!.Outlines,
                Stroke = outlineColor,
                RenderTransformOrigin = new Point(0.5, 1),
            };
            if(setMgr!.Shadows)
            {
                // Blur radii grow layer by layer: 3 for the ring and ticks, then 5, 7 and 9 for
                // the hands, and 11 for the centre disc.
                DropShadowEffect shadowEffect = new()
                {
                    BlurRadius = 5,
                    ShadowDepth = 0
                };
                if(setMgr.ThemeDark) { shadowEffect.Color = Colors.White; }
                hourPointer.Effect = shadowEffect;
            }
            bottomCanvas.Children.Add(hourPointer);

            minutePointer = new Rectangle()
            {
                Width = thickness * 1.5,
                Height = (setMgr!.Size*0.5)-(thickness*3),
                Margin = new Thickness(setMgr!.Size/2-thickness*0.75, thickness*3, setMgr!.Size/2-thickness*0.75, setMgr!.Size/2),
                RadiusX = thickness,
                RadiusY = thickness,
                Fill = clockColor,
                StrokeThickness = setMgr!.Outlines,
                Stroke = outlineColor,
                RenderTransformOrigin = new Point(0.5, 1)
            };
            if(setMgr!.Shadows)
            {
                DropShadowEffect shadowEffect = new DropShadowEffect();
                shadowEffect.BlurRadius = 7;
                shadowEffect.ShadowDepth = 0;
                if(setMgr.ThemeDark) { shadowEffect.Color = Colors.White; }
                minutePointer.Effect = shadowEffect;
            }
            bottomCanvas.Children.Add(minutePointer);

            // The second hand is created only when enabled, which is why secondPointer is
            // nullable.
            if(setMgr!.SecondsPointer)
            {
                secondPointer = new Rectangle()
                {
                    Width = thickness,
                    Height = (setMgr!.Size*0.5)-(thickness*2),
                    Margin = new Thickness(setMgr!.Size/2-thickness/2, thickness*2, setMgr!.Size/2-thickness/2, setMgr!.Size/2),
                    RadiusX = thickness/2,
                    RadiusY = thickness/2,
                    Fill = clockColor,
                    StrokeThickness = setMgr!.Outlines,
                    Stroke = outlineColor,
                    RenderTransformOrigin = new Point(0.5, 1)
                };

                if(setMgr!.Shadows)
                {
                    DropShadowEffect shadowEffect = new DropShadowEffect();
                    shadowEffect.BlurRadius = 9;
                    shadowEffect.ShadowDepth = 0;
                    if(setMgr.ThemeDark) { shadowEffect.Color = Colors.White; }
                    secondPointer.Effect = shadowEffect;
                }
                bottomCanvas.Children.Add(secondPointer);
            }

            // A disc 4 thicknesses wide, centred by equal margins of Size/2 - 2t. It is added
            // last, so it covers the point where the hands meet.
            Ellipse centerFill = new Ellipse()
            {
                Width = thickness*4,
                Height = thickness*4,
                Margin = new Thickness(setMgr!.Size/2-thickness*2, setMgr!.Size/2-thickness*2, setMgr!.Size/2-thickness*2, setMgr!.Size/2-thickness*2),
                Fill = clockColor,
                StrokeThickness = setMgr!.Outlines,
                Stroke = outlineColor,
            };
            if(setMgr!.Shadows)
            {
                DropShadowEffect shadowEffect = new DropShadowEffect();
                shadowEffect.BlurRadius = 11;
                shadowEffect.ShadowDepth = 0;
                if(setMgr.ThemeDark) { shadowEffect.Color = Colors.White; }
                centerFill.Effect = shadowEffect;
            }
            bottomCanvas.Children.Add(centerFill);
        }
    }
}
