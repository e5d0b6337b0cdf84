/*
 * Builds the settings panel rows and applies the clock's look. SettingsChoice and SettingsSlider
 * add themed rows to a panel and register refresh actions in refreshSettingsControls.
 * RefreshSettingsControls replays those actions under the refreshingSettings guard, so pushing
 * stored values back into controls never runs their write callbacks. Favorites are read by slot
 * from stored settings, with fallback keys. RandomizeClock snapshots both profiles into
 * randomHistory before changing anything, and UndoRandomClock re-imports the newest snapshot.
 * SetDigital is the common re-apply step: it runs sizing, markers, background, seconds, banner and
 * world-clock sync, then refreshes the controls; the last part groups system time zones into
 * labeled regions for pickers.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;

internal sealed partial class DesktopClock : Window {
    /// <summary>
    /// Builds a labeled combo box inside a bordered card and wires it to an integer index through
    /// read and write. It returns the picker so callers can adjust it further.
    /// </summary>
    System.Windows.Controls.ComboBox SettingsChoice(System.Windows.Controls.Panel panel, string text, string[] choices,
                                                   Func<int> read, Action<int> write,
                                                   Func<int, bool> reselect = null) {
        System.Windows.Controls.ComboBox picker = new System.Windows.Controls.ComboBox { ItemsSource = choices, MinHeight = 30,
                                                                                          Margin = new Thickness(8, 0, 0, 0) };
        System.Windows.Controls.Grid row = new System.Windows.Controls.Grid { Margin = new Thickness(12, 7, 12, 7) };
        row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition {
            Width = new GridLength(2, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition {
            Width = new GridLength(3, GridUnitType.Star) });
        System.Windows.Controls.Label label = new System.Windows.Controls.Label {
            Content = new System.Windows.Controls.TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            Target = picker, Padding = new Thickness(0), VerticalContentAlignment = VerticalAlignment.Center };
        // Resource references are looked up dynamically, so a theme switch recolors the row
        // without rebuilding it.
        label.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, SettingsTextBrushKey);
        row.Children.Add(label);
        // Gives the picker the row text as its accessible name; the visible label holds a wrapping
        // TextBlock rather than a plain string.
        AutomationProperties.SetName(picker, text);
        System.Windows.Controls.Grid.SetColumn(picker, 1);
        row.Children.Add(picker);
        System.Windows.Controls.Border card = new System.Windows.Controls.Border { Child = row, BorderThickness = new Thickness(1),
                                                                                    CornerRadius = new CornerRadius(5),
                                                                                    Margin = new Thickness(0, 4, 0, 4) };
        card.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, SettingsPanelBrushKey);
        card.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, SettingsBorderBrushKey);
        panel.Children.Add(card);
        // Sets SelectedIndex only when it differs from the stored value, so an unchanged picker
        // raises no SelectionChanged.
        refreshSettingsControls.Add(() => {
            int selected = read();
            if (picker.SelectedIndex != selected) picker.SelectedIndex = selected;
        });
        // Only pickers given a reselect callback track their drop-down, so that choosing the same
        // "Choose..." entry again re-opens its dialog.
        if (reselect != null) {
            ComboBoxScope pickerScope = new ComboBoxScope { picker = picker, clock = this, reselect = reselect };
            picker.DropDownOpened += pickerScope.DropDownOpened;
            picker.DropDownClosed += pickerScope.DropDownClosed;
        }
        picker.SelectionChanged += delegate {
            // Skips changes made by a refresh pass, and the index of -1 that a combo box reports
            // when its selection is cleared.
            if (refreshingSettings || picker.SelectedIndex < 0) return;
            // The stored value is read before writing, so choosing the same entry again still
            // writes but skips the full refresh. Example: stored 2, user picks 2, write(2) runs,
            // then the handler returns.
            int previous = read();
            write(picker.SelectedIndex);
            if (picker.SelectedIndex == previous) return;
            // After a real change every settings control is refreshed.
            RefreshSettingsControls();
        };
        return picker;
    }

    /// <summary>
    /// Takes the larger of the date and time sizes, rounded down to a multiple of 8 by integer
    /// division. Example: date 20, time 44 gives 44 / 8 * 8 = 40. Sizes below 8 give 0.
    /// </summary>
    static int SpacingUnit(Appearance profile) {
        return Math.Max(profile.dateSize, profile.timeSize) / 8 * 8;
    }

    /// <summary>
    /// Adds a caption spanning both columns above a slider that snaps to step. Minimum, maximum and
    /// title are delegates, so they are evaluated again on every refresh and the range can follow
    /// other settings.
    /// </summary>
    FrameworkElement SettingsSlider(System.Windows.Controls.Panel panel, Func<string> title,
                                    Func<int> minimum, Func<int> maximum, Func<int> read,
                                    Action<int> write, int step = 8, string unit = "pt") {
        System.Windows.Controls.Grid row = new System.Windows.Controls.Grid { Margin = new Thickness(12, 7, 12, 7) };
        row.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
        row.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
        row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition {
            Width = new GridLength(4, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition {
            Width = new GridLength(1, GridUnitType.Star) });
        System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock { Margin = new Thickness(0, 0, 0, 5) };
        System.Windows.Controls.Grid.SetColumnSpan(label, 2);
        // TickFrequency, SmallChange and LargeChange all equal step, so both keys and clicks move
        // by whole steps. IsMoveToPointEnabled makes a click jump the thumb straight to the
        // pointer.
        System.Windows.Controls.Slider slider = new System.Windows.Controls.Slider {
            Minimum = minimum(), Maximum = maximum(), TickFrequency = step, IsSnapToTickEnabled = true,
            SmallChange = step, LargeChange = step, MinHeight = 26, IsMoveToPointEnabled = true };
        row.Children.Add(label);
        System.Windows.Controls.Grid.SetRow(slider, 1);
        row.Children.Add(slider);
        panel.Children.Add(row);
        // Clamps the stored value into the current range before showing it, but leaves the stored
        // value alone. Example: range 0 to 40 with 56 stored shows 40 until the user moves the
        // slider. Properties are touched only when they differ. Any coercion event raised here is
        // ignored through refreshingSettings.
        Func<double, double, bool> approximatelyEqual = (left, right) => Math.Abs(left - right) < 0.001;
        refreshSettingsControls.Add(delegate {
            int min = minimum(), max = maximum();
            int value = Math.Max(min, Math.Min(max, read()));
            if (!approximatelyEqual(slider.Minimum, min)) slider.Minimum = min;
            if (!approximatelyEqual(slider.Maximum, max)) slider.Maximum = max;
            if (!approximatelyEqual(slider.Value, value)) slider.Value = value;
            // The caption joins title, a full-width colon, the value and the unit, for example
            // "Size：48pt".
            label.Text = title() + "：" + value + unit;
        });
        slider.ValueChanged += delegate {
            if (refreshingSettings) return;
            // Slider values are doubles, so they are rounded first. write runs only when the
            // rounded value differs from the stored one, but the caption is always updated.
            int value = (int)Math.Round(slider.Value);
            if (value != read()) write(value);
            label.Text = title() + "：" + value + unit;
        };
        return row;
    }

    /// <summary>
    /// Reentrancy guard: a refresh action that triggers another refresh returns at once. The
    /// finally block clears the flag even if an action throws, so later refreshes are not blocked
    /// for good.
    /// </summary>
    void RefreshSettingsControls() {
        if (refreshingSettings) return;
        refreshingSettings = true;
        try {
            foreach (Action refresh in refreshSettingsControls) refresh();
        } finally {
            refreshingSettings = false;
        }
    }

    /// <summary>
    /// Lays out the slot picker and the name box in two columns, with save and load buttons below.
    /// Both controls are also kept in favoritePicker and favoriteName. FavoriteScope holds them:
    /// picker row 0 is favorite slot 1, and its Refresh fills the ten captions.
    /// </summary>
    void AddFavoriteControls(System.Windows.Controls.Panel panel) {
        SettingsHeading(panel, L("お気に入り", "Favorites"));
        System.Windows.Controls.Primitives.UniformGrid favoriteColumns = new System.Windows.Controls.Primitives.UniformGrid { Columns = 2 };
        panel.Children.Add(favoriteColumns);
        System.Windows.Controls.StackPanel slotPanel = new System.Windows.Controls.StackPanel { Margin = new Thickness(0, 0, 10, 0) };
        System.Windows.Controls.StackPanel namePanel = new System.Windows.Controls.StackPanel();
        favoriteColumns.Children.Add(slotPanel);
        favoriteColumns.Children.Add(namePanel);
        System.Windows.Controls.ComboBox picker = favoritePicker = new System.Windows.Controls.ComboBox { MinHeight = 30 };
        string favoriteSlotLabel = L("お気に入りの保存先・読み込み元", "Favorite slot to save or load");
        System.Windows.Controls.Label pickerLabel = new System.Windows.Controls.Label {
            Content = favoriteSlotLabel, Target = picker, Padding = new Thickness(0, 0, 0, 3) };
        slotPanel.Children.Add(pickerLabel);
        slotPanel.Children.Add(picker);
        FavoriteScope favorites = new FavoriteScope { picker = picker, clock = this };
        System.Windows.Controls.TextBox name = favoriteName = new System.Windows.Controls.TextBox {
            MaxLength = 80, MinHeight = 30, VerticalContentAlignment = VerticalAlignment.Center,
            Padding = new Thickness(6, 0, 6, 0), Margin = new Thickness(0, 0, 0, 4) };
        name.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, SettingsTextBrushKey);
        name.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, SettingsCardBrushKey);
        name.SetResourceReference(System.Windows.Controls.Control.BorderBrushProperty, SettingsBorderBrushKey);
        string favoriteNameLabel = L("お気に入りの名前", "Favorite name");
        AutomationProperties.SetName(name, favoriteNameLabel);
        System.Windows.Controls.Label nameLabel = new System.Windows.Controls.Label {
            Content = favoriteNameLabel, Target = name, Padding = new Thickness(0, 0, 0, 3) };
        namePanel.Children.Add(nameLabel);
        namePanel.Children.Add(name);
        // namedSlot remembers which slot last filled the name box, so typed edits survive
        // refreshes until another slot is chosen.
        favorites.name = name;
        favorites.slot = favorites.SelectedSlot;
        favorites.updateName = favorites.UpdateName;

        System.Windows.Controls.WrapPanel buttons = new System.Windows.Controls.WrapPanel();
        panel.Children.Add(buttons);
        // The typed name is saved with the slot; an occupied slot is replaced only after a Yes.
        SettingsButton(buttons, L("現在の設定をお気に入りに登録する", "Save current settings to favorite"), favorites.SaveFavorite);
        favorites.load = SettingsButton(buttons, L("お気に入りの設定を読み込む", "Load favorite settings"), favorites.LoadFavorite);
        picker.SelectionChanged += favorites.PickerChanged;
        refreshSettingsControls.Add(favorites.Refresh);
    }

    /// <summary>
    /// Accepts exactly four newline-separated lines: the header, then "name:" followed by encoded
    /// text decoded with a limit of 80, matching the name box's MaxLength. Any other shape, or
    /// null, yields an empty string.
    /// </summary>
    static string ReadFavoriteName(string saved) {
        if (saved == null) return "";
        string[] lines = saved.Split('\n');
        string decoded;
        return lines.Length == 4 && lines[0] == ProfileFavoriteHeader && lines[1].StartsWith("name:", StringComparison.Ordinal) &&
            TryDecodeText(lines[1].Substring(5), out decoded, 80) ? decoded : "";
    }

    /// <summary>
    /// Invariant culture keeps the slot digits plain ASCII whatever the UI culture. Example: slot 3
    /// gives "Favorite2_3".
    /// </summary>
    static string FavoriteKey(int slot) {
        return "Favorite2_" + slot.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Looks up the "Favorite2_" key, then the "Favorite" key with the same number. For slot 1 only
    /// it also tries the CustomDefaultsValue entry. Returns null when none exists.
    /// </summary>
    static string ReadFavorite(int slot) {
        string value = ReadStoredSettings(FavoriteKey(slot)) ??
            ReadStoredSettings("Favorite" + slot.ToString(System.Globalization.CultureInfo.InvariantCulture));
        return value ?? (slot == 1 ? ReadStoredSettings(CustomDefaultsValue) : null);
    }

    /// <summary>
    /// Direction 315 with depth 1.5 offsets the shadow slightly down and to the right. Freezing
    /// makes the effect unmodifiable, so one instance can be shared.
    /// </summary>
    static System.Windows.Media.Effects.DropShadowEffect CreateClockShadow(System.Windows.Media.Color color) {
        System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect {
            Color = color, BlurRadius = 4, ShadowDepth = 1.5, Direction = 315, Opacity = 0.45 };
        effect.Freeze();
        return effect;
    }

    /// <summary>
    /// Snapshots both profiles before any change. The history is capped at ten entries by
    /// dropping the oldest.
    /// </summary>
    void RandomizeClock() {
        randomHistory.Add(SerializeProfiles(false, true));
        if (randomHistory.Count > 10) randomHistory.RemoveAt(0);
        // Placement 4 is the middle cell of the 3×3 grid used by ApplyFullscreenPlacement.
        if (!worldClockMode) fullscreenPlacement = 4;
        // Analog or digital is picked with equal odds, and only that style's Appearance is
        // changed.
        bool digitalStyle = randomAppearance.Next(2) == 1;
        Appearance profile = appearances[digitalStyle ? 1 : 0];
        profile.dateSpacing = Math.Max(0, profile.dateSpacing);
        int[] plausibleTimeSizes = Array.FindAll(TimeSizes, size => size >= 24);
        profile.timeSize = plausibleTimeSizes[randomAppearance.Next(plausibleTimeSizes.Length)];
        // Date sizes are capped against the time size actually shown. In compact mode outside
        // wallpaper mode the time is capped at 24. Candidates are then sizes from a quarter to a
        // half of that visible size; with 80, sizes 20 through 40.
        int visibleTimeSize = compactMode && !wallpaperMode ? Math.Min(profile.timeSize, 24) : profile.timeSize;
        int[] plausibleDateSizes = Array.FindAll(DateSizes, size => size >= visibleTimeSize / 4.0 && size <= visibleTimeSize / 2.0);
        profile.dateSize = plausibleDateSizes[randomAppearance.Next(plausibleDateSizes.Length)];
        // Next(4) == 0 gives a one-in-four chance; Next(2) == 1 is even odds.
        profile.hideDate = randomAppearance.Next(4) == 0;
        profile.dateBelow = randomAppearance.Next(2) == 1;
        // Values run from 0 to 2 + FixedDateFormats.Length, which leaves three choices besides the
        // fixed list.
        profile.dateFormat = randomAppearance.Next(3 + FixedDateFormats.Length);
        profile.hideSeconds = randomAppearance.Next(2) == 1;
        profile.hideFrame = randomAppearance.Next(4) == 0;
        profile.squareCorners = randomAppearance.Next(2) == 1;
        profile.rectangularDial = randomAppearance.Next(2) == 1;
        profile.circularDigital = randomAppearance.Next(2) == 1;
        profile.frameStyle = randomAppearance.Next(FrameStyleValues.Length);
        profile.frameShadow = randomAppearance.Next(2) == 1;
        profile.fontBold = randomAppearance.Next(2) == 1;
        profile.fontItalic = randomAppearance.Next(2) == 1;
        string[] basicFonts = {
            "Yu Gothic", "Meiryo", "Yu Mincho", "MS Gothic", "MS PGothic", "MS Mincho", "MS PMincho",
            "BIZ UDGothic", "BIZ UDPGothic", "BIZ UDPMincho", "BIZ UDMincho", "Segoe UI", "Arial", "Calibri",
            "Consolas", "Georgia", "Times New Roman", "Verdana", "Tahoma", "Arial Black", "Bahnschrift", "Cambria",
            "Candara", "Comic Sans MS", "Constantia", "Corbel", "Courier New", "Ebrima", "Franklin Gothic Medium",
            "Gabriola", "Gadugi", "Impact", "Ink Free", "Javanese Text", "Lucida Console", "Lucida Sans Unicode",
            "Microsoft Sans Serif", "Palatino Linotype", "Segoe Print", "Segoe Script", "Sitka Text", "Sitka Small",
            "Sitka Display", "Sylfaen", "Trebuchet MS", "Brush Script MT", "Lucida Handwriting", "Lucida Calligraphy",
            "Monotype Corsiva", "Edwardian Script ITC", "Freestyle Script", "French Script MT", "Kunstler Script",
            "Vivaldi", "Vladimir Script", "Bradley Hand ITC", "Script MT Bold" };
        // Candidates are the installed families whose Source equals a listed name, ignoring case.
        // With none found the name is empty. The time font then copies the date font and its bold
        // and italic flags.
        System.Collections.Generic.List<string> availableFonts = new System.Collections.Generic.List<string>();
        foreach (System.Windows.Media.FontFamily font in System.Windows.Media.Fonts.SystemFontFamilies)
            if (Array.Exists(basicFonts, name => string.Equals(name, font.Source, StringComparison.OrdinalIgnoreCase))) availableFonts.Add(font.Source);
        profile.dateFontName = availableFonts.Count == 0 ? "" : availableFonts[randomAppearance.Next(availableFonts.Count)];
        profile.timeFontName = profile.dateFontName;
        profile.timeFontBold = profile.fontBold;
        profile.timeFontItalic = profile.fontItalic;
        string[] backgroundFiles = GetBackgroundImageFiles();
        // Index 5 is offered only when the profile already has an image or image files exist. For
        // 5, files are tried in wrap-around order from a random start until one loads. The index
        // falls back to 0–4 only if the profile still has no image.
        profile.backgroundIndex = randomAppearance.Next(profile.backgroundImage == null && backgroundFiles.Length == 0 ? 5 : 6);
        if (profile.backgroundIndex == ImageBackground && backgroundFiles.Length > 0) {
            int first = randomAppearance.Next(backgroundFiles.Length);
            for (int offset = 0; offset < backgroundFiles.Length; offset++) {
                string file = backgroundFiles[(first + offset) % backgroundFiles.Length];
                System.Windows.Media.Brush image = LoadBackgroundImage(file);
                if (image == null) continue;
                profile.backgroundImage = image;
                profile.backgroundImagePath = file;
                break;
            }
            if (profile.backgroundImage == null) profile.backgroundIndex = randomAppearance.Next(5);
        }
        profile.customBackground = RandomClockColor();
        profile.gradientStart = RandomClockColor();
        profile.gradientEnd = RandomClockColor();
        profile.gradientDirection = randomAppearance.Next(GradientEnds.Length);
        // The offset takes one of 20 values from 0 to 95 in steps of 5.
        profile.gradientOffset = randomAppearance.Next(20) * GradientOffsetStep;
        profile.customDateColor = null;
        // The frame color is chosen to contrast with the new background. Date and marker colors
        // are reset to null.
        profile.customFrameColor =
            IsLightBackground(profile) ? System.Windows.Media.Colors.DarkSlateGray : System.Windows.Media.Colors.LightSlateGray;
        profile.dialMarkerColor = null;
        // Each style randomizes its own window-level settings: time color and format for digital,
        // hand colors and markers for analog.
        if (digitalStyle) {
            twelveHour = randomAppearance.Next(2) == 1;
            digitalShadow = randomAppearance.Next(2) == 1;
            linkDigitalColors = false;
            customTimeColor = IsLightBackground(profile) ? System.Windows.Media.Colors.DarkSlateGray : System.Windows.Media.Colors.Aquamarine;
        }
        else {
            showAnalogPeriod = randomAppearance.Next(2) == 1;
            handsShadow = randomAppearance.Next(2) == 1;
            dialMarkerStyle = randomAppearance.Next(DialMarkerValues.Length);
            for (int hand = 0; hand < handColors.Length; hand++) handColors[hand] = RandomClockColor();
        }
        // SetDigital re-applies everything and refreshes the controls. The layout is updated and
        // kept on screen only when the window is loaded and not in wallpaper mode, since the new
        // size may differ.
        SetDigital(digitalStyle);
        if (IsLoaded && !wallpaperMode) {
            UpdateLayout();
            KeepWindowVisible();
        }
    }

    /// <summary>
    /// Each channel is uniform in 0–255, and FromRgb makes the color fully opaque.
    /// </summary>
    System.Windows.Media.Color RandomClockColor() {
        return System.Windows.Media.Color.FromRgb((byte)randomAppearance.Next(256), (byte)randomAppearance.Next(256),
            (byte)randomAppearance.Next(256));
    }

    /// <summary>
    /// Prefixes the favorites header so the snapshot parses as an import. The entry is removed only
    /// after it applies, so a snapshot that fails to import stays on the history.
    /// </summary>
    void UndoRandomClock() {
        if (randomHistory.Count == 0) return;
        string previous = randomHistory[randomHistory.Count - 1];
        if (!ApplyImportedSettings(ProfileFavoriteHeader + "\n" + previous, true)) return;
        randomHistory.RemoveAt(randomHistory.Count - 1);
        RefreshSettingsControls();
        if (IsLoaded && !wallpaperMode) {
            UpdateLayout();
            KeepWindowVisible();
        }
    }

    /// <summary>
    /// Restores window-level state and both appearances to defaults. Clearing Width lets the layout
    /// size to its content again. SetDigital(false) then re-applies everything as analog.
    /// </summary>
    void ResetSettings() {
        requestedFullscreen = false;
        fullscreenPlacement = 4;
        brandName = "";
        brandChromeHidden = false;
        layout.ClearValue(FrameworkElement.WidthProperty);
        if (clockChrome != null) clockChrome.Visibility = Visibility.Visible;
        if (menuButton != null) menuButton.Visibility = Visibility.Visible;
        appearances[0] = new Appearance(); appearances[1] = new Appearance();
        compactMode = false;
        Topmost = true;
        linkDigitalColors = handsShadow = digitalShadow = twelveHour = false;
        showAnalogPeriod = true;
        dialMarkerStyle = 0;
        customTimeColor = null;
        Array.Clear(handColors, 0, handColors.Length);
        SetDigital(false);
    }

    /// <summary>
    /// Outside worldRenderer, compact mode turns world clock mode off. Wallpaper mode always uses
    /// full sizes, even when compact.
    /// </summary>
    void ApplyClockSizing() {
        if (!worldRenderer && compactMode && worldClockMode) {
            worldClockMode = false;
            ClearWorldClock();
        }
        bool small = compactMode && !wallpaperMode;
        MinWidth = small ? 144 : 344;
        layout.Margin = new Thickness(small ? 7 : 12);
        digitalFrame.Padding = small ? new Thickness(6,3,6,3) : new Thickness(14,4,14,4);
        int unit = SpacingUnit(CurrentAppearance);
        // Keeps date spacing between -unit and 4×unit. Example: sizes of 48 give the range -48 to
        // 192. Points become pixels by 96/72, so 12pt is 16 px.
        CurrentAppearance.dateSpacing = Math.Max(-unit, Math.Min(unit * 4, CurrentAppearance.dateSpacing));
        Thickness belowSpacing = new Thickness(0, CurrentAppearance.dateSpacing * 96.0 / 72.0, 0,0);
        // Moves the date only if it is already in the layout. Below: it goes just after
        // digitalDisplay. Above: it takes dial's index, pushing dial down.
        if (layout.Children.Contains(date)) {
            layout.Children.Remove(date);
            layout.Children.Insert(CurrentAppearance.dateBelow ? layout.Children.IndexOf(digitalDisplay) + 1 :
                layout.Children.IndexOf(dial), date);
        }
        // The spacing goes on whichever element comes second: the date when below, otherwise the
        // dial and digital display. A hidden date gets no spacing.
        date.Margin = CurrentAppearance.dateBelow && !hideDate ? belowSpacing : new Thickness(0);
        dial.Margin = digitalDisplay.Margin = hideDate || CurrentAppearance.dateBelow ? new Thickness(0) : belowSpacing;
        // Compact mode caps the date at DefaultDateSize and the time at 24pt. The dial is 220 px
        // at 48pt, so 72pt gives 330 px, which compact mode clamps to the 120–148 range as 148.
        date.FontSize = (small ? Math.Min(dateSize, DefaultDateSize) : dateSize) * 96.0 / 72.0;
        double timeDisplaySize = (small ? Math.Min(timeSize, 24) : timeSize) * 96.0 / 72.0;
        time.FontSize = timeDisplaySize;
        digitalPeriod.FontSize = timeDisplaySize * 0.45;
        double dialSize = 220 * timeSize / 48.0;
        dial.Width = dial.Height = small ? Math.Max(120d, Math.Min(148d, dialSize)) : dialSize;
        // Transparency percentages become opacity; for example 25 gives 0.75. Null entries in
        // dialNumbers and dialBars are skipped.
        date.Opacity = 1 - CurrentAppearance.dateTransparency / 100.0;
        double numberOpacity = 1 - CurrentAppearance.timeTransparency / 100.0;
        foreach (System.Windows.Controls.TextBlock number in dialNumbers) if (number != null) number.Opacity = numberOpacity;
        foreach (System.Windows.Shapes.Line bar in dialBars) if (bar != null) bar.Opacity = numberOpacity;
        analogPeriod.Opacity = numberOpacity;
        UpdateAlarmBlink();
        // The border size is computed after the fonts are set, because it measures the time text.
        // Scale and placement come last.
        UpdateDigitalBorderSize();
        ApplyFullscreenScale();
        ApplyFullscreenPlacement();
    }

    /// <summary>
    /// Placement is a cell index 0–8 in a 3×3 grid. Example: 5 gives column 2 and row 1, so
    /// right-aligned and vertically centered. World clock mode is always centered, and nothing
    /// changes outside wallpaper mode.
    /// </summary>
    void ApplyFullscreenPlacement() {
        if (!wallpaperMode) return;
        int placement = worldClockMode ? 4 : fullscreenPlacement;
        int column = placement % 3;
        int row = placement / 3;
        wallpaperView.HorizontalAlignment = column == 0 ? System.Windows.HorizontalAlignment.Left :
            column == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Center;
        wallpaperView.VerticalAlignment = row == 0 ? System.Windows.VerticalAlignment.Top :
            row == 2 ? System.Windows.VerticalAlignment.Bottom : System.Windows.VerticalAlignment.Center;
    }

    void ApplyFullscreenScale() {
        // DownOnly lets the view shrink its content but never enlarge it.
        wallpaperView.Stretch = worldClockMode ? Stretch.Uniform : Stretch.None;
        wallpaperView.StretchDirection = System.Windows.Controls.StretchDirection.DownOnly;
        // Outside digital wallpaper mode the scale is reset to identity, and world-clock layout
        // and fit are requested.
        if (!wallpaperMode || !digital) {
            layout.LayoutTransform = System.Windows.Media.Transform.Identity;
            LayoutWorldDifference();
            QueueWorldClockFit();
            return;
        }
        // Estimates the display size by measuring "00:00:00" at 160 px in the current time font
        // and adding fixed pixel allowances. The smaller ratio keeps both dimensions within a box
        // of at most 1120×840 and 64 px inside fullscreenBounds.
        System.Windows.Controls.TextBlock probe = new System.Windows.Controls.TextBlock {
            Text = "00:00:00", FontFamily = time.FontFamily, FontWeight = time.FontWeight,
            FontStyle = time.FontStyle, FontSize = 160 };
        probe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double width = probe.DesiredSize.Width + 28 + 4 + 24;
        double height = probe.DesiredSize.Height + 4 + 8 + 24 + 25 + 36 + 40;
        double availableWidth = Math.Min(1120, Math.Max(1, fullscreenBounds.Width - 64));
        double availableHeight = Math.Min(840, Math.Max(1, fullscreenBounds.Height - 64));
        double scale = Math.Min(availableWidth / width, availableHeight / height);
        layout.LayoutTransform = new System.Windows.Media.ScaleTransform(scale, scale);
        LayoutWorldDifference();
    }

    /// <summary>
    /// For a circular digital frame the diameter is the diagonal of the padded text plus 12, so the
    /// text rectangle's corners sit inside the circle. Example: 300×100 gives √100000 ≈ 316.2, plus
    /// 12 ≈ 328.2. Other cases clear the explicit size.
    /// </summary>
    void UpdateDigitalBorderSize() {
        if (!digital || !circularDigital) {
            digitalDisplay.ClearValue(WidthProperty);
            digitalDisplay.ClearValue(HeightProperty);
            digitalFrame.VerticalAlignment = VerticalAlignment.Stretch;
            return;
        }
        time.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double contentWidth = time.DesiredSize.Width + digitalFrame.Padding.Left + digitalFrame.Padding.Right;
        double contentHeight = time.DesiredSize.Height + digitalFrame.Padding.Top + digitalFrame.Padding.Bottom;
        double diameter = Math.Sqrt(contentWidth * contentWidth + contentHeight * contentHeight) + 12;
        digitalDisplay.Width = digitalDisplay.Height = diameter;
        digitalFrame.VerticalAlignment = VerticalAlignment.Center;
    }

    /// <summary>
    /// The banner shows only when the name has non-space text. With chrome hidden, wallpaper mode
    /// uses Hidden, which keeps the banner's space, and other modes use Collapsed. The border
    /// follows the date's foreground.
    /// </summary>
    void ApplyBrandVisibility() {
        bool visible = brandName.Trim().Length > 0;
        brandText.Text = brandName;
        brandBar.Visibility = !visible ? Visibility.Collapsed : (brandChromeHidden ? (wallpaperMode ? Visibility.Hidden : Visibility.Collapsed) : Visibility.Visible);
        brandBar.BorderBrush = date.Foreground;
        brandBar.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(32,
            127, 127, 127)); brandBar.Margin = new Thickness(0,0,0,6);
        brandBar.Opacity = windowSurface.Opacity = 1;
        date.Visibility = !hideDate ? Visibility.Visible : Visibility.Collapsed;
        dial.Visibility = !digital ? Visibility.Visible : Visibility.Collapsed;
        digitalDisplay.Visibility = digital ? Visibility.Visible : Visibility.Collapsed;
        analogPeriod.Visibility = !digital && showAnalogPeriod ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Order matters: visibility first, then the date font before sizing, because sizing measures
    /// text. The control refresh comes last so it shows the final state.
    /// </summary>
    void SetDigital(bool value) {
        digital = value;
        dial.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
        digitalDisplay.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        analogPeriod.Visibility = !value && showAnalogPeriod ? Visibility.Visible : Visibility.Collapsed;
        date.Visibility = hideDate ? Visibility.Collapsed : Visibility.Visible;
        ApplyDateFont();
        ApplyClockSizing();
        ApplyDialMarkers(dialMarkerStyle);
        ApplyBackground(backgroundIndex);
        SetSecondsHidden(hideSeconds);
        ApplyBrandVisibility();
        SyncWorldClockAppearance();
        RefreshSettingsControls();
    }

    /// <summary>
    /// Groups system zones that share a base offset and both standard and daylight names. The first
    /// zone met becomes the region's Zone, and every zone, including that one, is listed in
    /// Members.
    /// </summary>
    static System.Collections.Generic.List<WorldRegion> BuildWorldRegions() {
        System.Collections.Generic.List<WorldRegion> regions = new System.Collections.Generic.List<WorldRegion>();
        foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones()) {
            WorldRegion region = regions.Find(group => group.Zone.BaseUtcOffset == zone.BaseUtcOffset &&
                group.Zone.StandardName == zone.StandardName && group.Zone.DaylightName == zone.DaylightName);
            if (region == null) {
                region = new WorldRegion { Zone = zone };
                regions.Add(region);
            }
            region.Members.Add(zone);
        }
        return regions;
    }

    /// <summary>
    /// Finds the region containing that zone Id, or falls back to 0 when FindIndex returns -1.
    /// </summary>
    static int DefaultWorldRegion() {
        int index = WorldRegions.FindIndex(group => group.Members.Exists(zone => zone.Id == "China Standard Time"));
        return Math.Max(0, index);
    }

    /// <summary>
    /// Uses the localized city name when the table has one. Otherwise it strips the leading
    /// "(UTC…)" prefix from the display name. Duplicate names are dropped and the rest joined with
    /// " / ".
    /// </summary>
    static string WorldRegionName(WorldRegion region) {
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        foreach (TimeZoneInfo member in region.Members) {
            string[] japaneseEnglish;
            string name = WorldCityNames.TryGetValue(member.Id, out japaneseEnglish) ? L(japaneseEnglish[0], japaneseEnglish[1]) :
                System.Text.RegularExpressions.Regex.Replace(member.DisplayName, @"^\(UTC[^)]*\)\s*", "");
            if (!names.Contains(name)) names.Add(name);
        }
        return string.Join(" / ", names);
    }

    /// <summary>
    /// Formats the base offset, so daylight saving is not reflected. Example: -210 minutes gives
    /// absolute 210 and "(UTC-03:30)"; zero gives "+00:00".
    /// </summary>
    static string WorldRegionChoice(WorldRegion region) {
        int minutes = (int)region.Zone.BaseUtcOffset.TotalMinutes;
        int absolute = Math.Abs(minutes);
        return "(UTC" + (minutes < 0 ? "-" : "+") +
            (absolute / 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
            (absolute % 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ") " +
            WorldRegionName(region);
    }

    /// <summary>
    /// A region matches if any member's category list contains the category. Members missing from
    /// WorldGeography count only toward category 7.
    /// </summary>
    static bool WorldRegionInCategory(WorldRegion region, int category) {
        foreach (TimeZoneInfo zone in region.Members) {
            int[] categories;
            if (!WorldGeography.TryGetValue(zone.Id, out categories)) {
                if (category == 7) return true;
                continue;
            }
            if (Array.IndexOf(categories, category) >= 0) return true;
        }
        return false;
    }

    /// <summary>
    /// Picker rows may be filtered, so row numbers differ from region indexes, and the row is found
    /// through each item's Tag. The current selection is checked first to skip the scan. Returns -1
    /// for a null picker or no match.
    /// </summary>
    static int SelectedWorldRegionRow(System.Windows.Controls.ComboBox picker, int regionIndex) {
        if (picker == null) return -1;
        if (picker.SelectedItem is System.Windows.Controls.ComboBoxItem selected && selected.Tag is int && (int)selected.Tag == regionIndex)
            return picker.SelectedIndex;
        for (int index = 0; index < picker.Items.Count; index++) {
            System.Windows.Controls.ComboBoxItem item = picker.Items[index] as System.Windows.Controls.ComboBoxItem;
            if (item != null && item.Tag is int && (int)item.Tag == regionIndex) return index;
        }
        return -1;
    }
}
