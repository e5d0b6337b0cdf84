/*
 * Switches the clock window between a compact layout and a screen-filling wallpaper layout. It
 * lets the user pick a background (custom color, gradient with direction and offset, or an image
 * file) and paints it, then derives foreground, hand, digital, frame and shadow colors from how
 * bright it is. LoadBackgroundImage builds each image brush once, as three layers: a black base,
 * the image and a dark matte. ApplyBackground clones that brush, sets its matte and fit, and
 * ApplyImagePan crops it to the window. EnterWallpaper and ExitWallpaper move the same layout,
 * clockChrome and menuButton elements between parents, so they are called as a pair. The date
 * helpers at the end pick a specific culture for a language code and give it a Gregorian calendar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Data;
using MediaColor = System.Windows.Media.Color;
using Microsoft.Win32;
using Shapes = System.Windows.Shapes;

internal sealed partial class DesktopClock : System.Windows.Window
{
    void EnterWallpaper(Rect bounds)
    {
        // Returns without any change while compactMode is set, so nothing is saved for a later
        // ExitWallpaper to restore.
        if (compactMode)
        {
            return;
        }

        // The pan resets to the image center, and normalPosition keeps the window's top-left
        // corner so ExitWallpaper can put the window back there.
        imagePan = new Point(0.5, 0.5);
        normalPosition = new Point(Left, Top);
        fullscreenBounds = bounds;
        wallpaperMode = true;
        RefreshSettingsControls();
        // Manual sizing is set first so that the explicit bounds assigned at the end decide the
        // window size instead of the content.
        SizeToContent = SizeToContent.Manual;
        RestoreNormalWorldHost();
        // A WPF element can have only one logical parent, so layout, clockChrome and menuButton
        // are detached here before they are re-added under wallpaperView and fullscreenHost.
        windowSurface.Child = null;
        layout.Children.Remove(clockChrome);
        layout.Children.Remove(menuButton);

        // clockChrome and menuButton are added to fullscreenHost after wallpaperView, so in panel
        // order they draw above the clock layout.
        wallpaperView.Child = layout;
        fullscreenHost.Children.Add(wallpaperView);
        clockChrome.Margin = new Thickness(32, 12, 32, 0);
        clockChrome.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        // 32 points at 96/72 gives about 42.67 device-independent units.
        menuButton.FontSize = 32 * 4 / 3.0;
        menuButton.Width = menuButton.Height = 64;
        menuButton.Margin = new Thickness(0, 0, 32, 20);
        menuButton.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
        fullscreenHost.Children.Add(clockChrome);
        fullscreenHost.Children.Add(menuButton);
        windowSurface.Child = fullscreenHost;
        ApplyClockSizing();

        // The window takes the target bounds only after its content has been swapped.
        // ApplyBackground runs last so colors and the pan cursor reflect wallpaperMode; for
        // example, index 3 now paints black instead of tint.
        Left = bounds.Left;
        Top = bounds.Top;
        Width = bounds.Width;
        Height = bounds.Height;
        ApplyBackground(backgroundIndex);
    }

    void ExitWallpaper()
    {
        // Any mouse capture on windowSurface is released before its content is replaced.
        if (windowSurface.IsMouseCaptured)
        {
            windowSurface.ReleaseMouseCapture();
        }

        imagePan = new Point(0.5, 0.5);
        wallpaperMode = false;
        RefreshSettingsControls();
        // Undoes EnterWallpaper: children are detached from fullscreenHost and wallpaperView first
        // so that layout, clockChrome and menuButton can take their old parents again.
        fullscreenHost.Children.Clear();
        wallpaperView.Child = null;
        clockChrome.Margin = new Thickness(0);
        clockChrome.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        menuButton.FontSize = 19;
        menuButton.Width = 32;
        menuButton.Height = 28;
        menuButton.Margin = new Thickness(0, 8, 0, 0);
        menuButton.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        // clockChrome goes back to the first slot of layout and menuButton to the last.
        layout.Children.Insert(0, clockChrome);
        layout.Children.Add(menuButton);
        windowSurface.Child = layout;
        ApplyClockSizing();
        Left = normalPosition.X;
        Top = normalPosition.Y;
        // Clearing the fullscreen Width and Height and then restoring WidthAndHeight lets the
        // window shrink back to fit its content.
        ClearValue(WidthProperty);
        ClearValue(HeightProperty);
        SizeToContent = SizeToContent.WidthAndHeight;
        ApplyBackground(backgroundIndex);
    }

    /// <summary>
    /// Shows the picker that matches the background index and stores the choice only when the user
    /// confirms. It returns false on any cancel or load failure, so the caller can keep the old
    /// background. Indices 1 to 3 need no choice and return true.
    /// </summary>
    bool ChooseBackground(int index)
    {
        if (index == 0)
        {
            return ChooseColor(customBackground, color => customBackground = color);
        }
        if (index == GradientBackground)
        {
            // The colors stay in locals and reach the fields only after both color pickers and the
            // options dialog succeed, so canceling at any step leaves the gradient unchanged. The
            // short-circuit means canceling the start color skips the end color picker.
            MediaColor start = gradientStart, end = gradientEnd;
            if (!ChooseColor(start, color => start = color) || !ChooseColor(end, color => end = color))
            {
                return false;
            }
            if (!ChooseGradientOptions(start, end, out int direction, out int offset))
            {
                return false;
            }
            gradientStart = start;
            gradientEnd = end;
            gradientDirection = direction;
            gradientOffset = offset;
        }
        if (index == ImageBackground)
        {
            var dialog = new OpenFileDialog { Title = L("背景画像を選ぶ", "Choose a background image"), Filter = L("画像ファイル", "Image files") + " (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp", CheckFileExists = true, FileName = "" };
            // The file dialog opens in BackgroundImagesFolder only when EnsureLocalFolder returns
            // true.
            if (EnsureLocalFolder(BackgroundImagesFolder))
            {
                dialog.InitialDirectory = BackgroundImagesFolder;
            }
            if (dialog.ShowDialog(SettingsOwner) != true)
            {
                return false;
            }
            // The image is loaded before anything is copied, so an unreadable file is rejected
            // with a warning and nothing is written.
            Brush loaded = LoadBackgroundImage(dialog.FileName);
            if (loaded == null)
            {
                System.Windows.MessageBox.Show(SettingsOwner, L("背景画像を読み込めませんでした。", "Could not load the background image."), Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
            string savedPath = dialog.FileName;
            // The copy prompt appears only for files outside BackgroundImagesFolder. Its default
            // answer is Cancel, which keeps the original path.
            if (!IsImageInFolder(savedPath, BackgroundImagesFolder)
                && System.Windows.MessageBox.Show(SettingsOwner, L("この画像をBackground Imagesフォルダーにコピーして使用しますか？\nOKでコピーします。キャンセルすると元の場所の画像を使います。", "Copy this image to the Background Images folder and use the copy?\nChoose OK to copy, or Cancel to use the original location."), L("背景画像をコピー", "Copy background image"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Cancel) == System.Windows.MessageBoxResult.OK)
            {
                // When the copy fails with one of the listed exceptions, a warning is shown and
                // savedPath stays the original path; the choice still succeeds.
                try { savedPath = CopyBackgroundImage(savedPath, BackgroundImagesFolder); }
                catch (Exception error) when (error is IOException || error is UnauthorizedAccessException || error is System.Security.SecurityException || error is ArgumentException || error is NotSupportedException) { System.Windows.MessageBox.Show(SettingsOwner, L("Background Imagesフォルダーにコピーできませんでした。元の場所の画像を使用します。", "Could not copy to Background Images. The image will be used from its original location."), Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); }
            }
            // The brush decoded from the selected file is kept even when a copy was made; only the
            // stored path points at the copy.
            backgroundImage = loaded;
            backgroundImagePath = savedPath;
        }
        return true;
    }

    /// <summary>
    /// Compares the file's full parent directory with the folder, ignoring case and trailing
    /// separators, so files in subfolders do not count. For example, folder "C:\Bg\" and file
    /// "C:\Bg\a.png" both reduce to "C:\Bg" and match.
    /// </summary>
    static bool IsImageInFolder(string path, string folder)
    {
        string imageFolder = Path.GetDirectoryName(Path.GetFullPath(path));
        string directory = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.Equals(imageFolder, directory, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Copies the file into the folder without overwriting and returns the destination path; a file
    /// already in the folder is returned unchanged. Taken names get "_1", "_2" and so on before the
    /// extension, so sky.png becomes sky_1.png when sky.png already exists.
    /// </summary>
    static string CopyBackgroundImage(string source, string folder)
    {
        if (IsImageInFolder(source, folder))
        {
            return source;
        }

        Directory.CreateDirectory(folder);
        string name = Path.GetFileNameWithoutExtension(source);
        string extension = Path.GetExtension(source);
        // The loop has no upper bound. It moves to the next name only when File.Copy throws
        // IOException and the destination exists; any other failure reaches the caller.
        for (int i = 0; ; i++)
        {
            string candidateName = name + (i == 0 ? "" : "_" + i.ToString(CultureInfo.InvariantCulture)) + extension;
            string destination = Path.Combine(folder, candidateName);
            try
            {
                File.Copy(source, destination, false);
                return destination;
            }
            catch (IOException) when (File.Exists(destination)) { }
        }
    }

    /// <summary>
    /// Builds a modal dialog with a direction list, an offset slider and a live preview. Both out
    /// values receive the controls' final values even on cancel, so callers must check the returned
    /// flag.
    /// </summary>
    bool ChooseGradientOptions(MediaColor start, MediaColor end, out int direction, out int offset)
    {
        // The item order matters: the selected index becomes the direction index into
        // GradientEnds, so this list has to stay aligned with that table.
        ComboBox picker = new ComboBox
        {
            MinWidth = 255,
            ItemsSource = new[] { L("下から上 ↑", "Bottom to top ↑"), L("左下から右上 ↗", "Bottom left to top right ↗"), L("左から右 →", "Left to right →"), L("左上から右下 ↘", "Top left to bottom right ↘"), L("上から下 ↓", "Top to bottom ↓"), L("右上から左下 ↙", "Top right to bottom left ↙"), L("右から左 ←", "Right to left ←"), L("右下から左上 ↖", "Bottom right to top left ↖") }
        };
        Border preview = new Border
        {
            Height = 48,
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 10, 0, 12)
        };
        picker.SelectedIndex = gradientDirection;
        // The offset snaps to multiples of 5 from 0 to 95. It is the percentage of the gradient
        // length over which the start color stays solid.
        Slider slider = new Slider
        {
            Minimum = 0,
            Maximum = MaxGradientOffset,
            Value = gradientOffset,
            TickFrequency = GradientOffsetStep,
            IsSnapToTickEnabled = true,
            SmallChange = GradientOffsetStep,
            LargeChange = GradientOffsetStep,
            IsMoveToPointEnabled = true
        };
        string offsetLabel = L("色の変化を始める位置", "Start of color transition");
        Label label = new Label { Target = slider, Padding = new Thickness(0, 10, 0, 3) };
        // The preview uses MakeGradientBrush with the chosen colors, so it matches what
        // ApplyBackground will paint.
        Action updatePreview = () =>
        {
            int position = (int)slider.Value;
            preview.Background = MakeGradientBrush(start, end, picker.SelectedIndex, position);
            label.Content = offsetLabel + " (" + position.ToString(CultureInfo.CurrentCulture) + "%)";
        };
        slider.ValueChanged += (sender, e) => updatePreview();
        picker.SelectionChanged += (sender, e) => updatePreview();
        // Called once before the dialog opens so the preview is never empty.
        updatePreview();

        var dialog = new System.Windows.Window
        {
            Owner = SettingsOwner,
            Title = L("グラデーションの方向と開始位置", "Gradient direction and start position"),
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false
        };
        StackPanel panel = new StackPanel { Margin = new Thickness(14) };
        panel.Children.Add(picker);
        panel.Children.Add(label);
        panel.Children.Add(slider);
        panel.Children.Add(preview);
        var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        Button accept = new Button { Content = "OK", IsDefault = true, MinWidth = 72 };
        // Only OK sets DialogResult to true. Cancel (IsCancel) or closing the window gives false
        // or null, and both count as rejection below.
        accept.Click += (sender, e) => { dialog.DialogResult = true; dialog.Close(); };
        buttons.Children.Add(accept);
        buttons.Children.Add(new Button { Content = L("キャンセル", "Cancel"), IsCancel = true, MinWidth = 82, Margin = new Thickness(8, 0, 0, 0) });
        panel.Children.Add(buttons);
        dialog.Content = panel;
        dialog.Loaded += (sender, e) => picker.Focus();
        bool accepted = dialog.ShowDialog() == true;
        direction = picker.SelectedIndex;
        offset = (int)slider.Value;
        return accepted;
    }

    /// <summary>
    /// The start point mirrors the end point through the center in relative units; an end point of
    /// (1, 0) gives a start of (0, 1). A positive offset inserts a stop in the start color at
    /// offset/100. With offset 40, the start color holds from 0 to 0.4 and then blends to the end
    /// color at 1. Offset 0 adds no stop.
    /// </summary>
    static System.Windows.Media.LinearGradientBrush MakeGradientBrush(MediaColor startColor, MediaColor endColor, int direction, int offset)
    {
        Point endPoint = GradientEnds[direction];
        var brush = new System.Windows.Media.LinearGradientBrush(startColor, endColor,
                new Point(1 - endPoint.X, 1 - endPoint.Y), endPoint);
        if (offset > 0)
        {
            brush.GradientStops.Insert(1, new GradientStop(startColor, offset / 100.0));
        }
        return brush;
    }

    /// <summary>
    /// Mode 0 is Uniform, 1 is UniformToFill and 2 is Fill; any other value throws. Only mode 1
    /// crops, which is why CanPanBackground requires it.
    /// </summary>
    static System.Windows.Media.Stretch ImageFitStretch(int mode)
    {
        return new[] { System.Windows.Media.Stretch.Uniform, System.Windows.Media.Stretch.UniformToFill, System.Windows.Media.Stretch.Fill }[mode];
    }

    /// <summary>
    /// Returns the top-level png, jpg, jpeg and bmp files of the folder (BackgroundImagesFolder by
    /// default), skipping reparse points and sorting case-insensitively. A missing folder, or an
    /// IO, access or security error, yields an empty array.
    /// </summary>
    static string[] GetBackgroundImageFiles(string folder = null)
    {
        try
        {
            if (!Directory.Exists(folder ?? BackgroundImagesFolder))
            {
                return new string[0];
            }
            string[] files = Array.FindAll(Directory.GetFiles(folder ?? BackgroundImagesFolder), path =>
            {
                string extension = Path.GetExtension(path);
                return (extension.Equals(".png", StringComparison.OrdinalIgnoreCase) || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) || extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                    && (File.GetAttributes(path) & FileAttributes.ReparsePoint) == 0;
            });
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            return files;
        }
        catch (IOException) { return new string[0]; }
        catch (UnauthorizedAccessException) { return new string[0]; }
        catch (System.Security.SecurityException) { return new string[0]; }
    }

    /// <summary>
    /// Returns null for an empty path or any of the caught load errors. Otherwise it returns a
    /// frozen DrawingBrush.
    /// </summary>
    static Brush LoadBackgroundImage(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        try
        {
        BitmapImage source = new BitmapImage();
        using (FileStream stream = File.OpenRead(path))
        {
            // OnLoad caching decodes the whole image inside the using block, so the file stream
            // can be closed. Freezing makes the bitmap read-only so it can be shared.
            source.BeginInit();
            source.StreamSource = stream;
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.DecodePixelWidth = 1920;
            source.EndInit();
            source.Freeze();
        }

        // The layers come in a fixed order: black base, image, translucent black matte.
        // ApplyBackground reaches the matte as Children[2] to set the darkness, so this order must
        // not change. The alpha given here lasts only until ApplyBackground replaces it.
        Rect rect = new Rect(0, 0, source.PixelWidth, source.PixelHeight);
        var group = new DrawingGroup();
        var rectangle = new RectangleGeometry(rect);
        group.Children.Add(new GeometryDrawing(System.Windows.Media.Brushes.Black, null, rectangle));
        group.Children.Add(new ImageDrawing(source, rect));
        group.Children.Add(new GeometryDrawing(new SolidColorBrush(MediaColor.FromArgb(145, 0, 0, 0)), null, rectangle));
        var brush = new DrawingBrush(group) { Stretch = System.Windows.Media.Stretch.Uniform };
        brush.Freeze();
        return brush;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (FormatException) { return null; }
        catch (NotSupportedException) { return null; }
        catch (ArgumentException) { return null; }
        catch (System.Security.SecurityException) { return null; }
    }

    /// <summary>
    /// Weights red, green and blue by 0.299, 0.587 and 0.114, giving 0 to 255. Pure white gives 255
    /// and pure red gives 76.245.
    /// </summary>
    static double Brightness(MediaColor color)
    {
        return color.R * 0.299 + color.G * 0.587 + color.B * 0.114;
    }

    /// <summary>
    /// Panning is allowed only in wallpaper mode, with an image background fitted as UniformToFill
    /// and non-empty drawing and surface sizes. The size checks keep BackgroundCrop from dividing
    /// by zero.
    /// </summary>
    bool CanPanBackground()
    {
        return wallpaperMode
            && backgroundIndex == ImageBackground
            && CurrentAppearance.imageFit == 1
            && windowSurface.Background is DrawingBrush
            && ((DrawingBrush)windowSurface.Background).Drawing != null
            && ((DrawingBrush)windowSurface.Background).Drawing.Bounds.Width > 0
            && ((DrawingBrush)windowSurface.Background).Drawing.Bounds.Height > 0
            && windowSurface.ActualWidth > 0
            && windowSurface.ActualHeight > 0;
    }

    /// <summary>
    /// The scale is the larger ratio, so the crop covers the whole target like UniformToFill. Spare
    /// source area is shared out by position (0 to 1). For example, a 1920×1080 source on a
    /// 1000×1000 target gives a scale of about 0.926 and a 1080×1080 crop. At pan 0.5, x is
    /// (1920−1080)×0.5 = 420 and y is 0.
    /// </summary>
    static Rect BackgroundCrop(Rect source, Size target, Point position)
    {
        double scale = Math.Max(target.Width / source.Width, target.Height / source.Height);
        double width = target.Width / scale;
        double height = target.Height / scale;
        return new Rect(source.X + Math.Max(0, source.Width - width) * position.X,
            source.Y + Math.Max(0, source.Height - height) * position.Y, width, height);
    }

    /// <summary>
    /// How far the image, scaled as BackgroundCrop scales it, reaches beyond the surface on each
    /// axis, in surface pixels; zero while panning is not possible.
    /// </summary>
    Size PanTravelSize()
    {
        if (!CanPanBackground())
        {
            return new Size(0, 0);
        }
        Rect source = ((DrawingBrush)windowSurface.Background).Drawing.Bounds;
        double scale = Math.Max(windowSurface.ActualWidth / source.Width, windowSurface.ActualHeight / source.Height);
        return new Size(Math.Max(0, source.Width * scale - windowSurface.ActualWidth),
            Math.Max(0, source.Height * scale - windowSurface.ActualHeight));
    }

    /// <summary>
    /// The pan position (0 to 1) on one axis that makes the image follow the pointer pixel for
    /// pixel, with the pointer held inside the surface. Dragging right moves the image right, so
    /// the position falls. overflow keeps the part of the drag made past an image edge, so
    /// turning back moves the image at once; the caller resets it for each drag.
    /// </summary>
    static double DragPanAxis(double current, double start, double travel, double surfaceSize, double origin, ref double overflow)
    {
        if (travel <= 0)
        {
            return origin;
        }
        double moved = Math.Max(0, Math.Min(surfaceSize, current)) - start;
        double position = Math.Max(0, Math.Min(1, origin - (moved - overflow) / travel));
        overflow = moved - (origin - position) * travel;
        return position;
    }

    /// <summary>
    /// Switching the Viewbox to absolute units and the Stretch to Fill maps exactly the crop onto
    /// the surface, replacing the fit stretch that ApplyBackground set. The SizeAll cursor appears
    /// only while panning is possible.
    /// </summary>
    void ApplyImagePan()
    {
        windowSurface.Cursor = CanPanBackground() ? System.Windows.Input.Cursors.SizeAll : null;
        if (!CanPanBackground())
        {
            return;
        }
        DrawingBrush brush = (DrawingBrush)windowSurface.Background;
        brush.ViewboxUnits = BrushMappingMode.Absolute;
        brush.Viewbox = BackgroundCrop(brush.Drawing.Bounds, new Size(windowSurface.ActualWidth, windowSurface.ActualHeight), imagePan);
        brush.Stretch = System.Windows.Media.Stretch.Fill;
    }
    void ApplyBackground(int index)
    {
        backgroundIndex = index;
        // The black matte behind the surface is used only for image backgrounds.
        imageMatte.Background = index == ImageBackground ? System.Windows.Media.Brushes.Black : null;
        if (index == GradientBackground)
        {
            windowSurface.Background = MakeGradientBrush(gradientStart, gradientEnd, gradientDirection, gradientOffset);
        }
        else if (index == ImageBackground)
        {
            if (backgroundImage != null)
            {
                // The loaded brush is frozen, so a mutable clone is edited instead.
                // backgroundImage keeps its default stretch and matte.
                DrawingBrush brush = (DrawingBrush)backgroundImage.Clone();
                brush.Stretch = ImageFitStretch(CurrentAppearance.imageFit);
                DrawingGroup drawing = (DrawingGroup)brush.Drawing;
                GeometryDrawing matte = (GeometryDrawing)drawing.Children[2];
                // imageDarkness is a percentage turned into the matte's alpha: 60 gives round(60 ×
                // 255 / 100) = 153.
                matte.Brush = new SolidColorBrush(MediaColor.FromArgb((byte)Math.Round(CurrentAppearance.imageDarkness * 255 / 100.0), 0, 0, 0));
                // The pan resets to the center only when the image path changes, so reapplying the
                // same image keeps the user's pan.
                if (!string.Equals(pannedImagePath, backgroundImagePath, StringComparison.OrdinalIgnoreCase))
                {
                    pannedImagePath = backgroundImagePath;
                    imagePan = new Point(0.5, 0.5);
                }
                windowSurface.Background = brush;
                ApplyImagePan();
            }
            else
            {
                windowSurface.Background = System.Windows.Media.Brushes.Black;
            }
        }
        else
        {
            // Indices 0 to 3 select custom color, black, white and tint. Tint becomes black in
            // wallpaper mode. An index outside 0 to 5 throws.
            windowSurface.Background = new[] { new SolidColorBrush(customBackground), System.Windows.Media.Brushes.Black,
                System.Windows.Media.Brushes.White, wallpaperMode ? System.Windows.Media.Brushes.Black : tint }[index];
        }
        windowSurface.Cursor = CanPanBackground() ? System.Windows.Input.Cursors.SizeAll : null;
        // Light or dark is judged from CurrentAppearance, but dial numbers and bars follow
        // appearances[0].dialMarkerColor whenever it is set.
        bool light = IsLightBackground(CurrentAppearance);
        Foreground = light ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.White;
        Brush dialFigureBrush = appearances[0].dialMarkerColor.HasValue ? new SolidColorBrush(appearances[0].dialMarkerColor.Value) : Foreground;
        for (int i = 0; i < dialNumbers.Length; i++) { dialNumbers[i].Foreground = dialFigureBrush; dialBars[i].Stroke = dialFigureBrush; }
        ApplyDateColor();
        closeButton.Foreground = Foreground;
        minimizeButton.Foreground = Foreground;
        menuButton.Background = System.Windows.Media.Brushes.Transparent;
        menuButton.Foreground = Foreground;
        time.Foreground = customTimeColor.HasValue ? new SolidColorBrush(customTimeColor.Value) : (light
            ? System.Windows.Media.Brushes.DarkSlateGray
            : System.Windows.Media.Brushes.Aquamarine);
        // One shadow color, chosen from the background brightness, is shared by the digital time
        // and all hands. Each part gets a shadow only when its own flag is on.
        MediaColor shadowColor = GetShadowColor();
        time.Effect = digitalShadow ? CreateClockShadow(shadowColor) : null;
        Effect handsEffect = handsShadow ? CreateClockShadow(shadowColor) : null;
        foreach (Shapes.Line hand in hands)
        {
            hand.Effect = handsEffect;
        }
        ApplyFrameAppearance();
        // Hand defaults follow the current appearance's lightness, while digital defaults follow
        // appearances[0]. The two sets can differ when those appearances differ.
        Brush[] defaultHandColors = light
            ? new Brush[] { System.Windows.Media.Brushes.RoyalBlue, System.Windows.Media.Brushes.ForestGreen, System.Windows.Media.Brushes.DarkOrange }
            : new Brush[] { System.Windows.Media.Brushes.DodgerBlue, System.Windows.Media.Brushes.LimeGreen, System.Windows.Media.Brushes.Orange };
        Brush[] digitalDefaultColors = IsLightBackground(appearances[0])
            ? new Brush[] { System.Windows.Media.Brushes.RoyalBlue, System.Windows.Media.Brushes.ForestGreen, System.Windows.Media.Brushes.DarkOrange }
            : new Brush[] { System.Windows.Media.Brushes.DodgerBlue, System.Windows.Media.Brushes.LimeGreen, System.Windows.Media.Brushes.Orange };
        for (int i = 0; i < hands.Length; i++)
        {
            hands[i].Stroke = handColors[i].HasValue ? new SolidColorBrush(handColors[i].Value) : defaultHandColors[i];
            // With linkDigitalColors on, a digital part shares its hand's custom color or takes
            // its own default; otherwise it uses the time color. Each separator copies the part
            // with the same index, and there may be fewer separators than parts.
            digitalParts[i].Foreground = linkDigitalColors
                ? (handColors[i].HasValue ? hands[i].Stroke : digitalDefaultColors[i])
                : time.Foreground;
            if (i < digitalSeparators.Length)
            {
                digitalSeparators[i].Foreground = digitalParts[i].Foreground;
            }
        }
    }

    /// <summary>
    /// Only white, a custom color or a gradient average above 145 counts as light; black, tint and
    /// images always count as dark. A white-to-black gradient averages 127.5, so it is dark.
    /// </summary>
    static bool IsLightBackground(Appearance appearance)
    {
        return appearance.backgroundIndex == 2
            || (appearance.backgroundIndex == 0 && Brightness(appearance.customBackground) > 145)
            || (appearance.backgroundIndex == GradientBackground
                && (Brightness(appearance.gradientStart) + Brightness(appearance.gradientEnd)) / 2 > 145);
    }

    /// <summary>
    /// For gradients, the start color weighs more as the offset grows. With start 200, end 60 and
    /// offset 50: (200×1.5 + 60×0.5)/2 = 165, which is above 145 and so gives a black shadow. Other
    /// backgrounds use 255 or 0 by lightness, so light backgrounds get black shadows and dark ones
    /// white.
    /// </summary>
    MediaColor GetShadowColor()
    {
        double shadowBrightness = backgroundIndex == GradientBackground
            ? (Brightness(gradientStart) * (1 + gradientOffset / 100.0)
                + Brightness(gradientEnd) * (1 - gradientOffset / 100.0)) / 2
            : IsLightBackground(CurrentAppearance) ? 255 : 0;
        return shadowBrightness > 145 ? System.Windows.Media.Colors.Black : System.Windows.Media.Colors.White;
    }

    /// <summary>
    /// The frame brush goes by priority: hidden (transparent), then the custom color, then
    /// SlateGray. Corners are square in wallpaper mode or when squareCorners is set. No frame
    /// shadow is passed when frameShadow is off or the frame is hidden.
    /// </summary>
    void ApplyFrameAppearance()
    {
        Brush frame = System.Windows.Media.Brushes.SlateGray;
        if (hideFrame)
        {
            frame = System.Windows.Media.Brushes.Transparent;
        }
        else if (customFrameColor.HasValue)
        {
            frame = new SolidColorBrush(customFrameColor.Value);
        }
        imageMatte.CornerRadius = windowSurface.CornerRadius = (wallpaperMode || squareCorners)
            ? new CornerRadius(0)
            : ClockCornerRadius;
        MediaColor? frameShadowColor = !frameShadow || hideFrame ? (MediaColor?)null : GetShadowColor();
        dialOutline.Apply(frame, frameStyle, squareCorners, frameShadowColor, !appearances[0].rectangularDial);
        digitalOutline.Apply(frame, frameStyle, squareCorners, frameShadowColor, circularDigital);
    }

    /// <summary>
    /// The face is laid out around the center (110, 110). Labels 40 wide sit at radius 91, so a
    /// left of 90 + 91·sin centers them horizontally; for n = 3, left is 181 and top is 100. The
    /// cosine is negated because screen y grows downward. Marks at 3, 6, 9 and 12 start further in
    /// (88) and are thicker. Arrays are filled at n − 1, so 12 sits at index 11, and label fonts
    /// follow time.
    /// </summary>
    void BuildFace()
    {
        face.Children.Add(dialOutline);
        for (int n = 1; n <= 12; n++)
        {
            double angle = n * Math.PI / 6.0;
            System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock
            {
                Width = 40,
                TextAlignment = System.Windows.TextAlignment.Center,
                FontSize = 15
            };
            label.SetBinding(System.Windows.Controls.TextBlock.FontFamilyProperty, new System.Windows.Data.Binding("FontFamily") { Source = time });
            label.SetBinding(System.Windows.Controls.TextBlock.FontWeightProperty, new System.Windows.Data.Binding("FontWeight") { Source = time });
            label.SetBinding(System.Windows.Controls.TextBlock.FontStyleProperty, new System.Windows.Data.Binding("FontStyle") { Source = time });
            Canvas.SetLeft(label, 90 + 91 * Math.Sin(angle));
            Canvas.SetTop(label, 100 - 91 * Math.Cos(angle));
            face.Children.Add(label);
            dialNumbers[n - 1] = label;
            double outer = n % 3 == 0 ? 88 : 93;
            double sine = Math.Sin(angle), cosine = -Math.Cos(angle);
            Shapes.Line bar = new Shapes.Line
            {
                X1 = 110 + outer * sine,
                Y1 = 110 + outer * cosine,
                X2 = 110 + 102 * sine,
                Y2 = 110 + 102 * cosine,
                StrokeThickness = n % 3 == 0 ? 3 : 2
            };
            face.Children.Add(bar);
            dialBars[n - 1] = bar;
        }

        // Each hand is drawn pointing straight up from the center and turned by its
        // RotateTransform. These arrays assume hands holds three elements in hour, minute, second
        // order, and the same index picks handColors and digitalParts.
        RotateTransform[] rotations = { hour, minute, second };
        int[] lengths = { 52, 72, 82 };
        int[] widths = { 6, 4, 2 };
        for (int i = 0; i < hands.Length; i++)
        {
            hands[i] = new Shapes.Line
            {
                X1 = 110, Y1 = 110, X2 = 110, Y2 = 110 - lengths[i],
                StrokeThickness = widths[i], StrokeEndLineCap = System.Windows.Media.PenLineCap.Round, RenderTransform = rotations[i]
            };
            face.Children.Add(hands[i]);
        }
    }

    void RefreshClock()
    {
        UpdateClock(DateTime.Now);
    }

    /// <summary>
    /// Walks the candidate's parent chain up to the invariant culture, comparing names
    /// case-insensitively. For example, "fr-CA" checks "fr-CA" and then "fr", so it matches the
    /// language "fr".
    /// </summary>
    static bool CultureUsesLanguage(CultureInfo candidate, CultureInfo language)
    {
        while (!candidate.Equals(CultureInfo.InvariantCulture))
        {
            if (string.Equals(candidate.Name, language.Name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            candidate = candidate.Parent;
        }
        return false;
    }

    /// <summary>
    /// Builds the culture without user overrides. If its default calendar is not Gregorian, a
    /// localized Gregorian calendar from the optional list is preferred, then any Gregorian one; if
    /// none exists, the default calendar stays.
    /// </summary>
    static CultureInfo GregorianDateCulture(string code)
    {
        CultureInfo culture = new CultureInfo(code, false);
        if (!(culture.DateTimeFormat.Calendar is GregorianCalendar))
        {
            foreach (System.Globalization.Calendar calendar in culture.OptionalCalendars)
            {
                GregorianCalendar gregorian = calendar as GregorianCalendar;
                if (gregorian != null && gregorian.CalendarType == GregorianCalendarTypes.Localized)
                {
                    culture.DateTimeFormat.Calendar = calendar;
                    return culture;
                }
            }
            foreach (System.Globalization.Calendar calendar in culture.OptionalCalendars)
            {
                if (calendar is GregorianCalendar)
                {
                    culture.DateTimeFormat.Calendar = calendar;
                    break;
                }
            }
        }
        return culture;
    }

    /// <summary>
    /// Tries the following in order: a specific code as given, then the user's regional culture if
    /// it belongs to the language, then the first specific culture in ordinal name order for which
    /// CultureMatchesRegion holds and the language matches. After that come fixed choices for "es"
    /// and "ar", and finally CreateSpecificCulture. Sorting keeps the pick the same on every run.
    /// </summary>
    static CultureInfo DateCultureForLanguage(string code, CultureInfo regionalCulture, string region)
    {
        CultureInfo language = CultureInfo.GetCultureInfo(code);
        if (!language.IsNeutralCulture)
        {
            return GregorianDateCulture(language.Name);
        }
        if (!regionalCulture.IsNeutralCulture && CultureUsesLanguage(regionalCulture, language))
        {
            return GregorianDateCulture(regionalCulture.Name);
        }
        List<CultureInfo> cultures = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
        cultures.Sort((left, right) => StringComparer.Ordinal.Compare(left.Name, right.Name));
        foreach (CultureInfo candidate in cultures)
        {
            if (CultureMatchesRegion(candidate, region) && CultureUsesLanguage(candidate, language))
            {
                return GregorianDateCulture(candidate.Name);
            }
        }
        if (language.Name == "es")
        {
            return GregorianDateCulture("es-MX");
        }
        if (language.Name == "ar")
        {
            return GregorianDateCulture("ar-EG");
        }
        return GregorianDateCulture(CultureInfo.CreateSpecificCulture(language.Name).Name);
    }
}
