/*
 * Builds the clock's settings window as five tabs (Mode, Analog settings, Digital settings,
 * Settings, Support) and picks the window's colour theme from the hour. Each control gets a getter
 * that reads the current clock state and a setter that writes it back; the Mode and appearance
 * tabs use the handlers of SettingsScope and AppearanceScope. Controls whose state can change from
 * elsewhere register a lambda in refreshSettingsControls, and RefreshSettingsControls replays them
 * all to bring the UI back in line. BuildSettingsTabs must run before the theme methods matter,
 * since RefreshAutomaticTheme only repaints an open settingsWindow.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Forms = System.Windows.Forms;

internal sealed partial class DesktopClock
{
    /// <summary>
    /// Each call rebuilds the whole tab set, so help state from any earlier build is dropped first:
    /// the highlight and its targets are cleared, the manual index is forgotten and the navigation
    /// counter is bumped.
    /// </summary>
    private TabControl BuildSettingsTabs()
    {
        ClearHelpHighlight();
        helpTargets.Clear();
        manualIndex = null;
        helpNavigationRequest++;
        var tabs = settingsTabs = new TabControl { Padding = new Thickness(2) };
        tabs.SetResourceReference(Control.BackgroundProperty, SettingsCardBrushKey);
        tabs.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        SettingsScope scope = new SettingsScope { clock = this, tabs = tabs };

        StackPanel modePanel = AddSettingsTab(tabs, L("モード", "Mode"));
        // Index 1 means digital; the getter maps the digital flag to 1 or 0 and the setter turns
        // the chosen index back into a bool.
        SettingsChoice(modePanel, L("時計の表示", "Clock display"), new[] { L("アナログ", "Analog"), L("デジタル", "Digital") }, () => digital ? 1 : 0, choice => SetDigital(choice == 1));
        // Two equal star columns put the full-screen toggle (left) and the alignment picker
        // (right) side by side.
        Grid displayColumns = new Grid();
        displayColumns.ColumnDefinitions.Add(new ColumnDefinition());
        displayColumns.ColumnDefinitions.Add(new ColumnDefinition());
        modePanel.Children.Add(displayColumns);
        StackPanel displayLeft = new StackPanel();
        Grid.SetColumn(displayLeft, 0);
        displayColumns.Children.Add(displayLeft);
        StackPanel displayRight = new StackPanel();
        Grid.SetColumn(displayRight, 1);
        displayColumns.Children.Add(displayRight);
        // ToggleWallpaper flips the mode rather than setting it, so it is called only when the
        // requested value differs from the current one.
        CheckBox fullScreen = scope.fullScreen = SettingsToggle(displayLeft, L("全画面モード", "Full screen"), () => wallpaperMode, value => { if (value != wallpaperMode) ToggleWallpaper(); });
        fullScreen.ToolTip = L("Esc キーでも全画面モードを終了できます。", "You can also press Esc to exit full screen.");
        // Compact mode disables the full-screen switch.
        refreshSettingsControls.Add(scope.UpdateFullScreen);
        // Compact mode resizes the clock and then refreshes every registered control, because
        // other controls read sizes that change with it.
        CheckBox compact = scope.compact = SettingsToggle(modePanel, L("コンパクトモード", "Compact mode"), () => compactMode, value => { compactMode = value; ApplyClockSizing(); RefreshSettingsControls(); });
        // Full screen disables the compact switch.
        refreshSettingsControls.Add(scope.UpdateCompact);
        // While world clock mode is on, the picker always shows index 4 (Center); its card is
        // enabled only in full screen without the world clock.
        var placement = SettingsChoice(displayRight, L("時計の配置", "Clock alignment"), new[] { L("左上", "Top left"), L("中央上", "Top center"), L("右上", "Top right"), L("左中央", "Middle left"), L("中央（標準）", "Center (default)"), L("右中央", "Middle right"), L("左下", "Bottom left"), L("中央下", "Bottom center"), L("右下", "Bottom right") }, () => worldClockMode ? 4 : fullscreenPlacement, choice =>
        {
            fullscreenPlacement = choice;
            ApplyFullscreenPlacement();
        });
        // SettingsChoice puts its control in a Grid inside a Border card; going up two Parents
        // reaches that card, and its Child is the same Grid.
        FrameworkElement placementCard = scope.placementCard = (FrameworkElement)((Grid)placement.Parent).Parent;
        // Both the toggle and the alignment card are fixed at 46 units high with mirrored margins,
        // so the two columns line up.
        fullScreen.MinHeight = fullScreen.Height = 46;
        fullScreen.Margin = new Thickness(0, 4, 6, 4);
        placementCard.MinHeight = placementCard.Height = 46;
        placementCard.Margin = new Thickness(6, 4, 0, 4);
        var placementGrid = (Grid)((Border)placementCard).Child;
        placementGrid.Margin = new Thickness(8, 7, 8, 7);
        placementGrid.ColumnDefinitions[0].Width = GridLength.Auto;
        placementGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
        refreshSettingsControls.Add(scope.UpdatePlacementCard);
        var randomButtons = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        modePanel.Children.Add(randomButtons);
        Button randomButton = SettingsButton(randomButtons, L("ランダムモード", "Random mode"), RandomizeClock);
        Button undoRandom = scope.undoRandom = SettingsButton(randomButtons, L("元に戻す", "Undo"), UndoRandomClock);
        foreach (Button button in new[] { randomButton, undoRandom })
        {
            button.Width = 160; button.Margin = new Thickness(0, 0, 8, 0);
            // The random and undo buttons take their height from the compact checkbox's rendered
            // height, so they follow it in both modes.
            button.SetBinding(FrameworkElement.HeightProperty, new System.Windows.Data.Binding("ActualHeight") { Source = compact });
        }
        // Undo stays disabled until a random layout has left a snapshot to return to.
        refreshSettingsControls.Add(scope.UpdateUndoRandom);
        AddWorldClockControls(modePanel);
        SettingsToggle(modePanel, L("常に手前に表示", "Always on top"), () => Topmost, value => Topmost = value);

        BuildAppearanceTab(AddSettingsTab(tabs, L("アナログ設定", "Analog settings")), false);
        BuildAppearanceTab(AddSettingsTab(tabs, L("デジタル設定", "Digital settings")), true);
        StackPanel systemPanel = AddSettingsTab(tabs, L("設定", "Settings"));
        AddAlarmSettings(systemPanel);
        SettingsHeading(systemPanel, L("プリセット", "Presets"));
        WrapPanel presets = new WrapPanel();
        systemPanel.Children.Add(presets);
        SettingsButton(presets, L("現在の設定を保存", "Save current settings"), ExportSettings);
        SettingsButton(presets, L("保存した設定を読み込む", "Load saved settings"), ImportSettings);
        AddFavoriteControls(systemPanel);
        AddLanguagePicker(systemPanel);
        SettingsHeading(systemPanel, L("名前の表示", "Name bar"));
        // MaxLength limits the name to 30 characters.
        TextBox nameInput = scope.nameInput = new TextBox { MaxLength = 30, MinHeight = 30, Padding = new Thickness(6, 3, 6, 3) };
        nameInput.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        nameInput.SetResourceReference(Control.BackgroundProperty, SettingsCardBrushKey);
        Label nameLabel = new Label { Content = L("ブランド名・ニックネーム（30文字まで）", "Brand or nickname (up to 30 characters)"), Target = nameInput, Padding = new Thickness(0, 0, 0, 4) };
        nameLabel.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        systemPanel.Children.Add(nameLabel);
        systemPanel.Children.Add(nameInput);
        // Changes made by a refresh are not written back.
        refreshSettingsControls.Add(() => { if (nameInput.Text != brandName) nameInput.Text = brandName; });
        nameInput.TextChanged += scope.NameChanged;
        systemPanel.Children.Add(new TextBlock { Text = L("空欄なら非表示。名前のバーはマウス操作から5秒で隠れ、ウィンドウ上でマウスを動かすか重ねると表示されます。", "Leave empty to hide. The name bar hides after five seconds without mouse activity. Move the pointer over the clock to reveal it."), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 5, 0, 5) });
        AddSettingsDivider(systemPanel);
        SettingsHeading(systemPanel, L("設定の初期化", "Reset settings"));
        // Full screen is left before the reset so that the window layout and centering apply to
        // the normal window; settings are written only when persistence is on.
        SettingsButton(systemPanel, L("すべての設定を初期値に戻す", "Reset all settings to factory defaults"), () => { if (wallpaperMode) ExitWallpaper(); ResetSettings(); UpdateLayout(); CenterWindow(); if (persistentSettings) SaveSettings(); });
        StackPanel supportPanel = AddSettingsTab(tabs, L("サポート", "Support"));
        // The support tab is the fifth tab added, so index 4; AddSettingsTab wraps each panel in a
        // ScrollViewer, which is kept here for scrolling the support page.
        supportScroll = (ScrollViewer)((TabItem)tabs.Items[4]).Content;
        // Version.ToString(2) shows only major and minor, for example 3.1.
        SettingsHeading(supportPanel, "DesktopClock " + typeof(DesktopClock).Assembly.GetName().Version.ToString(2));
        StackPanel manualHeader = new StackPanel();
        SettingsHeading(manualHeader, L("操作方法", "User guide"));
        ((FrameworkElement)manualHeader.Children[0]).Margin = new Thickness(0);
        StackPanel manualBody = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
        AddManualSections(manualBody);
        manualExpander = new Expander
        {
            Header = manualHeader,
            Content = manualBody,
            IsExpanded = false,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        manualExpander.Template = CreateManualExpanderTemplate();
        manualExpander.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        AutomationProperties.SetName(manualExpander, L("操作方法", "User guide"));
        // Closing the guide removes any help highlight it left behind.
        manualExpander.Collapsed += (sender, e) => ClearHelpHighlight();
        supportPanel.Children.Add(manualExpander);
        AddSettingsDivider(supportPanel);
        UniformGrid supportLinks = new UniformGrid { Columns = 3 };
        AddSupportButton(supportLinks, L("Webサイト", "Website"), () => OpenSupportLink(SupportWebsite, L("Webサイトを開けませんでした。 ", "Could not open the website. ") + SupportWebsite)).ToolTip = SupportWebsite;
        // Opens a mailto link; if that fails, the message shows SupportAddress so the user can
        // still copy it.
        AddSupportButton(supportLinks, L("サポートへメールする", "Email support"), () => OpenSupportLink("mailto:support@clock.example", L("メールアプリを開けませんでした。連絡先 ", "Could not open the email app. Contact: ") + SupportAddress)).ToolTip = SupportAddress;
        AddSupportButton(supportLinks, L("時計を終了", "Quit DesktopClock"), Close);
        supportPanel.Children.Add(supportLinks);
        tabs.SelectedIndex = 0;
        // SelectionChanged bubbles up from combo boxes inside the tabs, so only events raised by
        // the TabControl itself count; the highlight stays while the guide is open.
        tabs.SelectionChanged += (sender, e) => { if (e.OriginalSource == tabs && !manualExpander.IsExpanded) ClearHelpHighlight(); };
        // Opening the Analog or Digital tab switches the clock to that face.
        tabs.SelectionChanged += scope.TabChanged;
        // Runs every refresh lambda registered above once, so the new controls start out matching
        // the current state.
        RefreshSettingsControls();
        return tabs;
    }

    /// <summary>
    /// Builds one appearance tab; isDigital chooses digital-only or analog-only controls, and the
    /// date, size, font, background and border controls shared by both tabs follow.
    /// </summary>
    private void BuildAppearanceTab(Panel panel, bool isDigital)
    {
        // The scope edits the analog or digital profile and redraws the clock in that mode after
        // each change; SetDigital also refreshes every control.
        AppearanceScope scope = new AppearanceScope { clock = this, isDigital = isDigital };
        scope.appearance = scope.CurrentAppearance; scope.apply = scope.ApplyDigital;
        SettingsHeading(panel, L("時計の外観", "Clock appearance"));
        StackPanel appearancePanel = new StackPanel();
        panel.Children.Add(appearancePanel);
        SettingsHeading(panel, L("日付", "Date"));
        StackPanel datePanel = new StackPanel();
        panel.Children.Add(datePanel);
        SettingsHeading(panel, L("時刻", "Time"));
        StackPanel timePanel = new StackPanel();
        panel.Children.Add(timePanel);
        if (isDigital)
        {
            SettingsChoice(appearancePanel, L("時刻の表示形式", "Time format"), new[] { L("12時間表示", "12-hour"), L("24時間表示", "24-hour") }, GetTimeFormatChoice, scope.SetTwelveHour);
            // Choice 2 opens a colour picker for one colour of all the digits; cancelling it
            // changes nothing.
            SettingsChoice(timePanel, L("時刻の文字色", "Time text color"), new[] { L("単色", "One color"), L("アナログの針の色に連動", "Match the analog hand colors"), L("一括で色を選ぶ…", "Choose one color…") },
                GetDigitalColorModeChoice, scope.SetTimeColor);
            SettingsToggle(timePanel, L("時刻の文字に影を付ける", "Show time text shadow"), GetDigitalShadow, scope.SetDigitalShadow);
        }
        else
        {
            SettingsToggle(timePanel, L("午前・午後を表示", "Show AM/PM indicator"), GetShowAnalogPeriod, scope.SetShowAnalogPeriod);
            SettingsChoice(timePanel, L("文字盤の目盛り", "Dial markers"), new[] { L("数字", "Numbers"), L("ローマ数字", "Roman numerals"), L("バーのみ", "Bars only") }, GetDialMarkerStyle, scope.SetDialMarkerStyle);
            WrapPanel colorButtons = new WrapPanel();
            timePanel.Children.Add(colorButtons);
            string[] partLabels = { L("短針の色…", "Hour hand color…"), L("長針の色…", "Minute hand color…"), L("秒針の色…", "Second hand color…") };
            for (int labelIndex = 0; labelIndex < partLabels.Length; labelIndex++)
            {
                // The loop variable is copied so that each button's closure keeps its own hand
                // index (0 hour, 1 minute, 2 second) and not the value after the loop ends.
                int part = labelIndex;
                SettingsButton(colorButtons, partLabels[part], new HandColorScope { appearanceScope = scope, part = part }.ChooseHandColor);
            }
            SettingsToggle(timePanel, L("針に影を付ける", "Show hand shadows"), GetHandsShadow, scope.SetHandsShadow);
        }
        SettingsToggle(timePanel, isDigital ? L("秒を表示しない", "Hide seconds") : L("秒針を表示しない", "Hide second hand"), scope.GetHideSeconds, scope.SetHideSeconds);

        SettingsChoice(datePanel, L("日付の表示", "Date display"), new[] { L("上に表示", "Above"), L("下に表示", "Below"), L("表示しない", "Hidden") }, scope.GetDatePosition, scope.SetDatePosition);
        StackPanel dateSettings = scope.dateSettings = new StackPanel();
        datePanel.Children.Add(dateSettings);
        // The date detail controls collapse while the date is hidden.
        refreshSettingsControls.Add(scope.UpdateDateSettings);
        DateTime dateExample = DateTime.Today;
        string[] examples = scope.examples = new string[3 + FixedDateFormats.Length];
        // Each example is today's date run through FormatDate with that index; the first three
        // entries then get descriptive labels in front.
        for (int format = 0; format < examples.Length; format++) examples[format] = FormatDate(dateExample, format);
        examples[0] = L("表示言語に合わせる", "Match display language") + " (" + examples[0] + ")";
        examples[1] = L("Windows の短い日付", "Windows short date") + " (" + examples[1] + ")";
        examples[2] = L("Windows の長い日付", "Windows long date") + " (" + examples[2] + ")";
        // The entry index is the stored date format, and the picker's tooltip shows the chosen
        // example.
        scope.dateFormatPicker = SettingsChoice(dateSettings, L("日付の書式", "Date format"), examples, scope.GetDateFormat, scope.SetDateFormat);
        refreshSettingsControls.Add(scope.UpdateDateFormatToolTip);
        scope.dateSizeControl = SettingsSlider(dateSettings, DateSizeLabel, DateSizeMinimum, DateSizeMaximum, scope.GetDateSize, scope.SetDateSize);
        // Automatic clears the custom colour; choosing a colour again re-opens the picker, and a
        // cancel changes nothing.
        SettingsChoice(dateSettings, L("日付の文字色", "Date text color"), new[] { L(AutomaticValue, "Automatic"), L("色を選ぶ…", "Choose color…") }, scope.GetDateColor, scope.SetDateColor, IsSecondChoice);
        // Both size sliders are disabled in compact mode.
        scope.timeSizeControl = SettingsSlider(timePanel, ClockSizeLabel, ClockSizeMinimum, ClockSizeMaximum, scope.GetTimeSize, scope.SetTimeSize);
        refreshSettingsControls.Add(scope.UpdateSizeControls);
        // Spacing runs from minus one spacing unit to four units, and the slider hides with the
        // date.
        scope.spacingControl = SettingsSlider(appearancePanel, DateClockSpacingLabel, scope.GetMinimumSpacing, scope.GetMaximumSpacing, scope.GetDateSpacing, scope.SetDateSpacing);
        refreshSettingsControls.Add(scope.UpdateSpacingControl);
        WrapPanel dateFontButtons = new WrapPanel();
        dateSettings.Children.Add(dateFontButtons);
        SettingsButton(dateFontButtons, L("日付のフォント…", "Date font…"), scope.ChooseDateFont);
        SettingsToggle(dateFontButtons, L("太字", "Bold"), scope.GetFontBold, scope.SetFontBold);
        SettingsToggle(dateFontButtons, L("斜体", "Italic"), scope.GetFontItalic, scope.SetFontItalic);
        AlignFontControls(dateFontButtons);
        // Transparency runs from 0 to 100 percent in steps of 10 for the date and the time.
        SettingsSlider(dateSettings, DateOpacityLabel, DateOpacityMinimum, DateOpacityMaximum, scope.GetDateTransparency, scope.SetDateTransparency, 10, "%");
        SettingsSlider(timePanel, ClockOpacityLabel, ClockOpacityMinimum, ClockOpacityMaximum, scope.GetTimeTransparency, scope.SetTimeTransparency, 10, "%");
        WrapPanel fontButtons = new WrapPanel();
        timePanel.Children.Add(fontButtons);
        SettingsButton(fontButtons, L("時計のフォント…", "Clock font…"), scope.ChooseTimeFont);
        SettingsToggle(fontButtons, L("太字", "Bold"), scope.GetTimeFontBold, scope.SetTimeFontBold);
        SettingsToggle(fontButtons, L("斜体", "Italic"), scope.GetTimeFontItalic, scope.SetTimeFontItalic);
        AlignFontControls(fontButtons);
        if (!isDigital)
        {
            // Entry 0 means no override (automatic), 1 black, 2 white and 3 any other colour;
            // choosing 3 again re-opens the picker, and a cancel keeps the old colour.
            SettingsChoice(timePanel, L("文字盤の色", "Dial marker color"), new[] { L(AutomaticValue, "Automatic"), L("黒", "Black"), L("白", "White"), L("色を選ぶ…", "Choose color…") }, scope.GetDialMarkerColor, scope.SetDialMarkerColor, IsFourthChoice);
        }

        string[] backgroundLabels = { L("カスタム色", "Custom color"), L("黒", "Black"), L("白", "White"), L("透過", "Transparent"), L("グラデーション", "Gradient"), L("画像", "Image"), L("背景色を選ぶ…", "Choose background color…"), L("背景画像を選ぶ…", "Choose background image…") };
        // The last two entries open a chooser and store background 0 or 5; choosing the gradient
        // again re-opens its dialog.
        SettingsChoice(appearancePanel, L("背景", "Background"), backgroundLabels, scope.GetBackground, scope.SetBackground, IsFifthChoice);
        var imageFitControl = SettingsChoice(appearancePanel, L("背景画像の表示方法", "Background image fit"), new[] { L("全体を表示（縦横比を維持）", "Show entire image"), L("画面いっぱい（縦横比を維持・一部切り取り）", "Fill and crop"), L("ウィンドウに合わせて伸縮", "Stretch to window") }, scope.GetImageFit, scope.SetImageFit);
        scope.imageFitCard = (FrameworkElement)((Grid)imageFitControl.Parent).Parent;
        string[] darknessLabels = new string[11];
        for (int step = 0; step < darknessLabels.Length; step++) darknessLabels[step] = (step * 10) + "%";
        darknessLabels[0] = L("0%（暗くしない）", "0% (original brightness)");
        // Darkness is stored in percent, one picker step per 10 percent.
        var imageDarknessControl = SettingsChoice(appearancePanel, L("背景画像の暗さ", "Background image darkness"), darknessLabels, scope.GetImageDarkness, scope.SetImageDarkness);
        scope.darknessCard = (FrameworkElement)((Grid)imageDarknessControl.Parent).Parent;
        // Both image cards show only with an image background.
        refreshSettingsControls.Add(scope.UpdateImageFitCard);
        refreshSettingsControls.Add(scope.UpdateDarknessCard);
        SettingsToggle(appearancePanel, L("枠を表示しない", "Hide border"), scope.GetHideFrame, scope.SetHideFrame);
        StackPanel borderSettings = scope.borderSettings = new StackPanel();
        appearancePanel.Children.Add(borderSettings);
        refreshSettingsControls.Add(scope.UpdateBorderSettings);
        // The picker starts from the custom border colour; a cancel changes nothing.
        SettingsButton(borderSettings, L("枠の色を選ぶ…", "Choose border color…"), scope.ChooseFrameColor);
        SettingsChoice(borderSettings, L("枠の形", "Border shape"), new[] { L("円", "Circle"), L("四角（角丸）", "Square (rounded)"), L("四角（角丸なし）", "Square (sharp)") }, scope.GetFrameShape, scope.SetFrameShape);
        // Maps list positions to stored frame style values: entry 0 stores 4 and entry 1 stores
        // 0.
        scope.frameStyleOrder = new[] { 4, 0, 5, 1, 2, 3 };
        SettingsChoice(borderSettings, L("線種", "Line style"), new[] { L("実線（細線）", "Thin solid"), L("実線（標準）", "Standard solid"), L("実線（太線）", "Thick solid"), L("破線", "Dashed"), L("点線", "Dotted"), L("二重線", "Double") }, scope.GetFrameStyle, scope.SetFrameStyle);
        SettingsToggle(borderSettings, L("枠に影を付ける", "Show frame shadow"), scope.GetFrameShadow, scope.SetFrameShadow);
    }

    /// <summary>
    /// Hours from 5 to before 10 give Morning, hours from 10 to before 17 give Day, and every
    /// other hour gives Night; 3 or 18 o'clock both give Night.
    /// </summary>
    private static SettingsTheme SelectAutomaticTheme(DateTime now)
    {
        if (now.Hour >= 5 && now.Hour < 10) return SettingsTheme.Morning;
        if (now.Hour >= 10 && now.Hour < 17) return SettingsTheme.Day;
        return SettingsTheme.Night;
    }

    private void RefreshAutomaticTheme(DateTime now)
    {
        // Only the Automatic setting follows the clock; a fixed theme is never changed here.
        if (settingsTheme != SettingsTheme.Automatic) return;
        SettingsTheme next = SelectAutomaticTheme(now);
        // The palette is reapplied only when the hour has moved into a different theme, so
        // repeated calls within one period do nothing.
        if (automaticTheme == next) return;
        automaticTheme = next;
        if (settingsWindow != null) ApplySettingsThemePalette(settingsWindow, next);
    }

    private void ApplySettingsTheme(Window window)
    {
        // Automatic is resolved to a concrete theme from the current time; a fixed theme is used
        // as it is.
        SettingsTheme theme = settingsTheme == SettingsTheme.Automatic ? SelectAutomaticTheme(DateTime.Now) : settingsTheme;
        // The resolved theme is remembered, so RefreshAutomaticTheme repaints only when the time
        // of day actually crosses into another theme.
        if (settingsTheme == SettingsTheme.Automatic) automaticTheme = theme;
        ApplySettingsThemePalette(window, theme);
    }
}
