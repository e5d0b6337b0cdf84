/*
 * Adds a world clock mode to the clock window: a settings toggle, a grouped region picker, and a
 * second DesktopClock instance whose imageMatte element is reparented into worldClockDisplay to
 * draw the chosen region's time. SyncWorldClockAppearance creates or reuses that renderer and
 * copies this window's appearance onto it. It then styles the title and difference text from the
 * date text and calls UpdateWorldClock, which converts UTC to the region's zone and writes a title
 * and a "time difference [period]" label. In wallpaper mode LayoutWorldDifference moves the
 * difference text into an overlay on fullscreenHost; otherwise QueueWorldClockFit and
 * FitWorldClockToArea wrap the layout in worldNormalView and keep the window inside the screen's
 * working area. ClearWorldClock undoes this and closes the renderer, and most methods return early
 * when worldRenderer is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;

internal sealed partial class DesktopClock : Window
{
    /// <summary>
    /// Builds the world clock settings block; the lambdas added to refreshSettingsControls
    /// re-evaluate enablement on every refresh, so the toggle goes disabled in compact mode, when
    /// worldRenderer is set, or when there are no regions.
    /// </summary>
    private void AddWorldClockControls(Panel panel)
    {
        var world = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
        panel.Children.Add(world);
        var enabled = SettingsToggle(world, L("世界時計モード", "World clock mode"), () => worldClockMode, SetWorldClockMode);
        enabled.ToolTip = L("コンパクトモードでは世界時計を使用できません。", "World clocks are unavailable in compact mode.");
        refreshSettingsControls.Add(() => enabled.IsEnabled = !compactMode && !worldRenderer && WorldRegions.Count > 0);
        var worldControls = new StackPanel();
        world.Children.Add(worldControls);
        WorldRegionScope regionScope = new WorldRegionScope { clock = this };
        // The choice list is empty because PopulateWorldRegions fills Items itself; since category
        // headers are mixed into Items, item positions differ from region indexes, and each region
        // item carries its WorldRegions index in Tag; the scope reads and writes rows through it.
        ComboBox picker = regionScope.region = SettingsChoice(worldControls, L("都市・地域", "City / region"), new string[0], regionScope.GetRegionRow, regionScope.SetRegionRow, null);
        picker.Tag = "WorldRegionPicker";
        PopulateWorldRegions(picker);
        picker.MaxDropDownHeight = 330;
        refreshSettingsControls.Add(() => picker.IsEnabled = worldClockMode && !worldRenderer && WorldRegions.Count > 0);
        worldControls.Children.Add(new TextBlock
        {
            Text = L("世界時計は起動中のみ有効です。夏時間の規則が同じ地域をまとめています。", "World clock mode is session-only. Regions with identical daylight-saving rules are grouped."),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(2, 3, 2, 6)
        });
    }

    private static void PopulateWorldRegions(ComboBox picker)
    {
        // The array position is the category number passed to WorldRegionInCategory, so the order
        // of these entries must match that method's numbering.
        string[] categories =
        {
            L("北米", "North America"),
            L("中南米・カリブ海", "Latin America / Caribbean"),
            L("ヨーロッパ", "Europe"),
            L("アフリカ", "Africa"),
            L("中東", "Middle East"),
            L("アジア", "Asia"),
            L("オセアニア・太平洋", "Oceania / Pacific"),
            L("UTC・その他", "UTC / Other")
        };
        // ItemsSource must be null before Items is changed, because WPF throws while an
        // ItemsSource is bound; the list is then rebuilt from scratch.
        picker.ItemsSource = null;
        picker.Items.Clear();
        // A region appears under every category that WorldRegionInCategory accepts it for, so one
        // matching two categories is listed twice and one matching none is never listed.
        for (var category = 0; category < categories.Length; category++)
        {
            var indexes = new List<int>();
            for (var i = 0; i < WorldRegions.Count; i++)
                if (WorldRegionInCategory(WorldRegions[i], category))
                    indexes.Add(i);
            // Categories with no regions get no header at all.
            if (indexes.Count == 0) continue;
            var group = new StackPanel();
            var separator = new Border { Height = 1, Margin = new Thickness(0, 6, 0, 6) };
            separator.SetResourceReference(Border.BackgroundProperty, SettingsBorderBrushKey);
            group.Children.Add(separator);
            var heading = new TextBlock { Text = categories[category], FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 3) };
            heading.SetResourceReference(TextBlock.ForegroundProperty, "SettingsAccent");
            group.Children.Add(heading);
            // The header is disabled, unfocusable and not hit-testable, so neither the mouse nor
            // the keyboard can select it.
            var header = new ComboBoxItem
            {
                Content = group,
                Tag = "WorldCategory",
                IsEnabled = false,
                Focusable = false,
                IsHitTestVisible = false,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            // Content is a panel, so the automation name gives assistive tools the category name
            // to read.
            System.Windows.Automation.AutomationProperties.SetName(header, categories[category]);
            picker.Items.Add(header);
            foreach (var i in indexes)
            {
                var text = WorldRegionChoice(WorldRegions[i]);
                // Example: if category 0 holds regions 2 and 5, Items are header, region 2 at
                // position 1, region 5 at position 2, with Tags 2 and 5.
                var item = new ComboBoxItem { Content = text, Tag = i, ToolTip = text };
                TextSearch.SetText(item, text);
                picker.Items.Add(item);
            }
        }
    }

    private void SetWorldClockMode(bool enabled)
    {
        // The request is forced off under the same conditions that disable the toggle, so
        // worldClockMode is never true in compact mode, in a renderer, or with an empty region
        // list.
        enabled = enabled && !compactMode && !worldRenderer && WorldRegions.Count > 0;
        worldClockMode = enabled;
        if (enabled) SyncWorldClockAppearance(); else ClearWorldClock();
        ApplyClockSizing();
        RefreshSettingsControls();
    }

    private void ClearWorldClock()
    {
        // worldClockMode is cleared before LayoutWorldDifference so that it takes its
        // non-wallpaper branch, hiding the difference view and returning it to
        // worldDifferenceSlot.
        worldCard.Visibility = Visibility.Collapsed;
        worldClockMode = false;
        LayoutWorldDifference();
        RestoreNormalWorldHost();
        worldClockDisplay.Content = null;
        if (worldClockRenderer != null)
        {
            // The field is cleared before Close, so anything running during Close already sees no
            // renderer.
            var renderer = worldClockRenderer;
            worldClockRenderer = null;
            renderer.Close();
        }
    }

    private void SyncWorldClockAppearance()
    {
        if (worldRenderer) return;
        // Compact mode turns the mode off outright; otherwise a cleared mode just tears the
        // display down.
        if (compactMode || !worldClockMode)
        {
            if (compactMode) worldClockMode = false;
            ClearWorldClock();
            return;
        }
        // The renderer is built once and reused. Its window Content is cleared, its chrome, brand
        // bar, menu button and alarm stop are removed from its layout, and its imageMatte becomes
        // this window's worldClockDisplay content, with hit testing off so clicks reach this
        // window.
        if (worldClockRenderer == null)
        {
            worldClockRenderer = new DesktopClock(false, true);
            worldClockRenderer.Content = null;
            worldClockRenderer.imageMatte.IsHitTestVisible = false;
            foreach (UIElement element in new UIElement[]
            {
                worldClockRenderer.clockChrome, worldClockRenderer.brandBar,
                worldClockRenderer.menuButton, worldClockRenderer.alarmStop
            }) worldClockRenderer.layout.Children.Remove(element);
            worldClockDisplay.Content = worldClockRenderer.imageMatte;
        }
        var renderer = worldClockRenderer;
        for (var i = 0; i < appearances.Length; i++)
        {
            // Each appearance is copied so changes on the renderer do not touch this window's
            // settings, and hideDate is forced false so the renderer never hides its date.
            renderer.appearances[i] = appearances[i].Copy();
            renderer.appearances[i].hideDate = false;
        }
        renderer.twelveHour = twelveHour;
        renderer.showAnalogPeriod = showAnalogPeriod;
        renderer.dialMarkerStyle = dialMarkerStyle;
        renderer.linkDigitalColors = linkDigitalColors;
        renderer.customTimeColor = customTimeColor;
        renderer.digitalShadow = digitalShadow;
        renderer.handsShadow = handsShadow;
        // Copies into the renderer's existing array, which must be at least as long as handColors.
        Array.Copy(handColors, renderer.handColors, handColors.Length);
        renderer.SetDigital(digital);
        // imageMatte no longer sits under the renderer's window, so the renderer's Foreground is
        // set on it directly as the inherited text color.
        renderer.imageMatte.SetValue(TextElement.ForegroundProperty, renderer.Foreground);
        renderer.imageMatte.Background = null;
        renderer.windowSurface.Background = Brushes.Transparent;
        renderer.layout.Background = Brushes.Transparent;
        worldCard.Visibility = Visibility.Visible;
        worldTitle.FontFamily = date.FontFamily;
        // The title size follows the date size clamped to 16..32: a 48 date gives 32, a 12 date
        // gives 16.
        worldTitle.FontSize = Math.Max(16, Math.Min(date.FontSize, 32));
        worldTitle.FontWeight = date.FontWeight;
        worldTitle.FontStyle = date.FontStyle;
        worldTitle.Foreground = date.Foreground;
        worldTitle.FlowDirection = date.FlowDirection;
        date.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        time.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // Example: digital with time 300 wide and date 250 gives max(220, max(250, 328)) = 328; an
        // analog dial 180 wide needs 204, so a narrower date still yields the 220 floor.
        var width = Math.Max(220, Math.Max(date.DesiredSize.Width, digital ? time.DesiredSize.Width + 28 : dial.Width + 24));
        worldTitleView.Width = width;
        worldDifference.FontFamily = worldTitle.FontFamily;
        // The difference text is 65% of the title size but never below two thirds of
        // DefaultDateSize; a 32 title gives 20.8 unless that floor is larger.
        worldDifference.FontSize = Math.Max(DefaultDateSize * 2.0 / 3.0, worldTitle.FontSize * 0.65);
        worldDifference.FontWeight = worldTitle.FontWeight;
        worldDifference.FontStyle = worldTitle.FontStyle;
        worldDifference.Foreground = worldTitle.Foreground;
        // The separator uses the custom frame color when one is set, otherwise slate gray.
        worldSeparator.Background = customFrameColor.HasValue ? new SolidColorBrush(customFrameColor.Value) : Brushes.SlateGray;
        // An immediate update fills the title and difference at once; the scale, placement and fit
        // calls then follow because the card's size has changed.
        UpdateWorldClock(DateTime.UtcNow);
        ApplyFullscreenScale();
        ApplyFullscreenPlacement();
        QueueWorldClockFit();
    }

    private void UpdateWorldClock(DateTime utc)
    {
        // Out-of-range region indexes and a missing renderer leave the display unchanged.
        if (!worldClockMode || worldClockRenderer == null || worldRegionIndex < 0 || worldRegionIndex >= WorldRegions.Count) return;
        var region = WorldRegions[worldRegionIndex];
        worldTitle.FlowDirection = languageDateCulture != null && languageDateCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        var title = L("{0}の現在時刻", "Current time in {0}").Replace("{0}", WorldRegionName(region));
        // Text is only assigned when it changes, so an unchanged title causes no relayout on each
        // tick.
        if (worldTitle.Text != title) worldTitle.Text = title;
        // TimeZoneInfo.ConvertTimeFromUtc throws for a Local-kind value, so the kind is relabeled
        // as UTC without shifting the time.
        utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        var regionalTime = TimeZoneInfo.ConvertTimeFromUtc(utc, region.Zone);
        worldClockRenderer.UpdateClock(regionalTime);
        worldDifference.FlowDirection = worldTitle.FlowDirection;
        // Both offsets are taken at the same instant, so daylight saving on either side counts:
        // region +9 and local +1 give +8 hours.
        var difference = WorldClockDifference(region.Zone.GetUtcOffset(utc) - TimeZoneInfo.Local.GetUtcOffset(utc), regionalTime);
        if (worldDifference.Text != difference)
        {
            worldDifference.Text = difference;
            // In wallpaper mode the difference text wraps, so new text can change its height and
            // the reserved slot must be recomputed.
            if (wallpaperMode) LayoutWorldDifference();
        }
    }

    private static string WorldClockDifference(TimeSpan offset, DateTime regionalTime)
    {
        // Example: +5:30 gives 330 minutes, so 5 hours and 30 minutes, "+5 hours 30 minutes"; −90
        // gives "−1 hour 30 minutes".
        var totalMinutes = (int)Math.Round(offset.TotalMinutes);
        var period = WorldClockDayPeriod(regionalTime.Hour);
        if (totalMinutes == 0) return L("時差： 0時間[{0}]", "Time difference: 0 hours [{0}]").Replace("{0}", period);
        var minutes = Math.Abs(totalMinutes);
        var hours = minutes / 60;
        var remainingMinutes = minutes % 60;
        var parts = new List<string>();
        if (hours > 0) parts.Add((hours == 1 ? L("{0}時間", "{0} hour") : L("{0}時間", "{0} hours")).Replace("{0}", hours.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        if (remainingMinutes > 0) parts.Add((remainingMinutes == 1 ? L("{0}分", "{0} minute") : L("{0}分", "{0} minutes")).Replace("{0}", remainingMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        // Japanese and Chinese join the hour and minute parts with no space.
        var amount = string.Join(ActiveLanguageCode == "ja" || ActiveLanguageCode.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? "" : " ", parts);
        // Negative offsets use a minus sign character, and Japanese uses a full-width plus.
        var sign = totalMinutes < 0 ? "−" : ActiveLanguageCode == "ja" ? "＋" : "+";
        return L("時差： {0}{1}[{2}]", "Time difference: {0}{1} [{2}]").Replace("{0}", sign).Replace("{1}", amount).Replace("{2}", period);
    }

    private void LayoutWorldDifference()
    {
        if (worldRenderer) return;
        var baseWidth = worldTitleView.Width;
        var normalFontSize = Math.Max(DefaultDateSize * 2.0 / 3.0, worldTitle.FontSize * 0.65);
        worldDifferenceView.Visibility = worldClockMode ? Visibility.Visible : Visibility.Collapsed;
        // Normal layout: the view sits back in worldDifferenceSlot, sized to the title width and
        // scaled uniformly, without wrapping.
        if (!wallpaperMode || !worldClockMode)
        {
            worldDifferenceOverlay.Children.Remove(worldDifferenceView);
            fullscreenHost.Children.Remove(worldDifferenceOverlay);
            if (worldDifferenceSlot.Child == null) worldDifferenceSlot.Child = worldDifferenceView;
            worldDifferenceSlot.ClearValue(FrameworkElement.HeightProperty);
            worldDifferenceView.Width = baseWidth;
            worldDifferenceView.Stretch = Stretch.Uniform;
            worldDifference.ClearValue(FrameworkElement.MaxWidthProperty);
            worldDifference.TextWrapping = TextWrapping.NoWrap;
            worldDifference.FontSize = normalFontSize;
            return;
        }
        // Wallpaper layout: the view moves into an overlay on fullscreenHost, so it wraps across
        // the screen instead of being shrunk with the layout, and the slot only reserves matching
        // space.
        worldDifferenceSlot.Child = null;
        if (!worldDifferenceOverlay.Children.Contains(worldDifferenceView)) worldDifferenceOverlay.Children.Add(worldDifferenceView);
        if (!fullscreenHost.Children.Contains(worldDifferenceOverlay)) fullscreenHost.Children.Add(worldDifferenceOverlay);
        // A 32-unit margin is kept on each side, which is why the overlay's left is set to 32
        // below.
        var available = Math.Max(1, fullscreenBounds.Width - 64);
        var availableHeight = Math.Max(1, fullscreenBounds.Height - 64);
        worldDifferenceView.Width = available;
        worldDifferenceView.Stretch = Stretch.None;
        worldDifference.MaxWidth = available;
        worldDifference.TextWrapping = TextWrapping.Wrap;
        worldDifference.FontSize = Math.Max(DefaultDateSize * 4.0 / 3.0, normalFontSize);
        worldDifferenceView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var differenceHeight = worldDifferenceView.DesiredSize.Height;
        layout.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var layoutScale = Math.Abs(layout.LayoutTransform.Value.M22);
        // The layout height without the slot, in screen units, is what must fit above and below
        // the difference text.
        var otherHeight = Math.Max(1, layout.DesiredSize.Height - worldDifferenceSlot.DesiredSize.Height * layoutScale);
        var uniformScale = Math.Min(1, Math.Min(available / Math.Max(1, layout.DesiredSize.Width), Math.Max(1, availableHeight - differenceHeight) / otherHeight));
        // The slot height is given in layout units so that, after scaling, it covers the text's
        // unscaled height: text 60 high at scale 0.5 needs a slot of 120.
        worldDifferenceSlot.Height = differenceHeight / Math.Max(0.000001, uniformScale * layoutScale);
        if (worldDifferenceSlot.Parent is FrameworkElement slotParent)
        {
            slotParent.InvalidateMeasure();
            slotParent.InvalidateArrange();
        }
        worldCard.InvalidateMeasure();
        worldCard.InvalidateArrange();
        layout.InvalidateMeasure();
        layout.InvalidateArrange();
        Canvas.SetLeft(worldDifferenceView, 32);
    }

    private void PositionFullscreenWorldDifference()
    {
        // Runs only once the slot has been arranged, since its position in fullscreenHost is not
        // known before that.
        if (worldRenderer || !worldClockMode || !wallpaperMode || !fullscreenHost.Children.Contains(worldDifferenceOverlay) || !worldDifferenceSlot.IsArrangeValid) return;
        var point = worldDifferenceSlot.TranslatePoint(new Point(0, 0), fullscreenHost);
        var top = Canvas.GetTop(worldDifferenceView);
        // The overlay's top follows the slot's position, and changes under 0.01 are skipped so
        // repeated calls cause no relayout.
        if (double.IsNaN(top) || Math.Abs(top - point.Y) > 0.01) Canvas.SetTop(worldDifferenceView, point.Y);
    }

    private static string WorldClockDayPeriod(int hour)
    {
        // Hours 23 and 0 to 3 fall through to "Late night".
        if (hour >= 4 && hour < 6) return L("早朝", "Early morning");
        if (hour >= 6 && hour < 11) return L("朝", "Morning");
        if (hour >= 11 && hour < 16) return L("昼", "Daytime");
        if (hour >= 16 && hour < 19) return L("夕方", "Evening");
        if (hour >= 19 && hour < 23) return L("夜", "Night");
        return L("深夜", "Late night");
    }

    private void RestoreNormalWorldHost()
    {
        // Reverses FitWorldClockToArea's wrapping; windowSurface releases worldNormalView before
        // worldNormalView releases layout, since an element can have only one parent.
        if (worldNormalView.Child == null) return;
        windowSurface.Child = null;
        worldNormalView.Child = null;
        windowSurface.Child = layout;
    }

    private void QueueWorldClockFit()
    {
        // worldFitQueued collapses repeated requests into one dispatcher callback.
        if (worldRenderer || !worldClockMode || wallpaperMode || worldFitQueued) return;
        worldFitQueued = true;
        // Loaded priority runs after pending layout and rendering, and the conditions are checked
        // again because the mode may have changed in the meantime.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            worldFitQueued = false;
            if (worldRenderer || !worldClockMode || wallpaperMode) return;
            FitWorldClockToArea(WorldWorkingArea());
        }));
    }

    private Rect WorldWorkingArea()
    {
        var source = PresentationSource.FromVisual(this);
        // Without a presentation source the identity matrix is used, so DIPs are treated as device
        // pixels.
        var fromDevice = source != null && source.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice : Matrix.Identity;
        var inverse = fromDevice;
        inverse.Invert();
        // The window's DIP position is turned into device pixels for Screen.FromPoint, and the
        // monitor's working area is converted back into DIPs.
        var point = inverse.Transform(new Point(double.IsNaN(Left) ? 0.0 : Left, double.IsNaN(Top) ? 0.0 : Top));
        var area = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)point.X, (int)point.Y)).WorkingArea;
        return new Rect(fromDevice.Transform(new Point(area.Left, area.Top)), fromDevice.Transform(new Point(area.Right, area.Bottom)));
    }

    private void FitWorldClockToArea(Rect area)
    {
        if (!worldClockMode || wallpaperMode || worldRenderer) return;
        // The layout is wrapped in worldNormalView once, with the same detach-first order as in
        // RestoreNormalWorldHost.
        if (worldNormalView.Child == null)
        {
            windowSurface.Child = null;
            worldNormalView.Child = layout;
            windowSurface.Child = worldNormalView;
        }
        var maxWidth = Math.Max(1, area.Width - 16);
        var maxHeight = Math.Max(1, area.Height - 16);
        MinWidth = Math.Min(344, maxWidth);
        worldNormalView.MaxWidth = maxWidth;
        worldNormalView.MaxHeight = maxHeight;
        worldNormalView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // The window is not moved while the layout has mouse capture.
        if (!layout.IsMouseCaptured)
        {
            var x = double.IsNaN(Left) ? area.Left + 8 : Left;
            var y = double.IsNaN(Top) ? area.Top + 8 : Top;
            // Example: area 0..1920, content 400 wide, Left 1700 gives min(1700, 1920 − 8 − 400) =
            // 1512, with an 8-unit margin at each edge.
            Left = Math.Max(area.Left + 8, Math.Min(x, area.Right - 8 - Math.Max(MinWidth, worldNormalView.DesiredSize.Width)));
            Top = Math.Max(area.Top + 8, Math.Min(y, area.Bottom - 8 - worldNormalView.DesiredSize.Height));
        }
    }
}
