/*
 * Builds the clock's settings window as five tabs (Mode, Analog settings, Digital settings,
 * Settings, Support) and picks the window's colour theme from the hour. Each control gets a getter
 * that reads the current clock state and a setter that writes it back, usually followed by
 * ApplyAppearance or ApplyBorders and SaveSettings. Controls whose state can change from elsewhere
 * register a lambda in refreshSettingsControls, and RefreshSettingsControls replays them all to
 * bring the UI back in line. BuildSettingsTabs must run before the theme methods matter, since
 * RefreshAutomaticTheme only repaints an open settingsWindow.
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
        CheckBox fullScreen = SettingsToggle(displayLeft, L("全画面モード", "Full screen"), () => wallpaperMode, value => { if (value != wallpaperMode) ToggleWallpaper(); });
        fullScreen.ToolTip = L("Esc キーでも全画面モードを終了できます。", "You can also press Esc to exit full screen.");
        // Full screen can also end by other means, such as the Esc key, so the checkbox is
        // re-synced on every refresh.
        refreshSettingsControls.Add(() => { fullScreen.IsChecked = wallpaperMode; });
        // Compact mode resizes the clock and then refreshes every registered control, because
        // other controls read sizes that change with it.
        CheckBox compact = SettingsToggle(modePanel, L("コンパクトモード", "Compact mode"), () => compactMode, value => { compactMode = value; ApplyClockSizing(); RefreshSettingsControls(); });
        refreshSettingsControls.Add(() => { compact.IsChecked = compactMode; });
        // While world clock mode is on, the picker always shows index 4 (Center) and its card is
        // disabled below, so fullscreenPlacement can't be changed then.
        var placement = SettingsChoice(displayRight, L("時計の配置", "Clock alignment"), new[] { L("左上", "Top left"), L("中央上", "Top center"), L("右上", "Top right"), L("左中央", "Middle left"), L("中央（標準）", "Center (default)"), L("右中央", "Middle right"), L("左下", "Bottom left"), L("中央下", "Bottom center"), L("右下", "Bottom right") }, () => worldClockMode ? 4 : fullscreenPlacement, choice =>
        {
            fullscreenPlacement = choice;
            ApplyFullscreenPlacement();
        });
        // SettingsChoice puts its control in a Grid inside a Border card; going up two Parents
        // reaches that card, and its Child is the same Grid.
        FrameworkElement placementCard = (FrameworkElement)((Grid)placement.Parent).Parent;
        // Both the toggle and the alignment card are fixed at 46 units high with mirrored margins,
        // so the two columns line up.
        fullScreen.MinHeight = fullScreen.Height = 46;
        fullScreen.Margin = new Thickness(0, 4, 6, 4);
        placementCard.MinHeight = placementCard.Height = 46;
        placementCard.Margin = new Thickness(6, 4, 0, 4);
        var placementBorder = (Grid)((Border)placementCard).Child;
        placementBorder.Margin = new Thickness(8, 7, 8, 7);
        placementBorder.ColumnDefinitions[0].Width = GridLength.Auto;
        placementBorder.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
        refreshSettingsControls.Add(() => placementCard.IsEnabled = !worldClockMode);
        var randomButtons = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        modePanel.Children.Add(randomButtons);
        Button randomButton = SettingsButton(randomButtons, L("ランダムモード", "Random mode"), RandomizeClock);
        Button undoRandom = SettingsButton(randomButtons, L("元に戻す", "Undo"), UndoRandomClock);
        foreach (Button button in new[] { randomButton, undoRandom })
        {
            button.Width = 160; button.Margin = new Thickness(0, 0, 8, 0);
            // The random and undo buttons take their height from the compact checkbox's rendered
            // height, so they follow it in both modes.
            button.SetBinding(FrameworkElement.HeightProperty, new System.Windows.Data.Binding("ActualHeight") { Source = compact });
        }
        // Undo stays disabled until a random layout has left a snapshot to return to.
        refreshSettingsControls.Add(() => undoRandom.IsEnabled = lastRandomSnapshot != null);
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
        // MaxLength limits typing, and the handler below trims and cuts the text to 30 characters
        // again before storing it.
        TextBox nameInput = new TextBox { MaxLength = 30, MinHeight = 30, Padding = new Thickness(6, 3, 6, 3) };
        nameInput.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        nameInput.SetResourceReference(Control.BackgroundProperty, SettingsCardBrushKey);
        Label nameLabel = new Label { Content = L("ブランド名・ニックネーム（30文字まで）", "Brand or nickname (up to 30 characters)"), Target = nameInput, Padding = new Thickness(0, 0, 0, 4) };
        nameLabel.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        systemPanel.Children.Add(nameLabel);
        systemPanel.Children.Add(nameInput);
        nameInput.TextChanged += (sender, e) =>
        {
            // updatingControls is set while the settings code fills controls itself; returning
            // here keeps those programmatic text changes from being written back into
            // nameBarSettings.
            if (updatingControls) return;
            // Leading and trailing spaces are dropped before the 30-character cap, so "  Ann  " is
            // stored as "Ann" and an all-space entry becomes empty.
            nameBarSettings.Name = nameInput.Text.Trim().Substring(0, Math.Min(nameInput.Text.Trim().Length, 30));
            ApplyNameBar();
        };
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
        Func<Appearance> appearance = () => isDigital ? DigitalSettings : Settings;
        Action apply = () => { ApplyAppearance(); SaveSettings(); RefreshSettingsControls(); };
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
            SettingsChoice(appearancePanel, L("時刻の表示形式", "Time format"), new[] { L("12時間表示", "12-hour"), L("24時間表示", "24-hour") }, () => digitalTwentyFour ? 1 : 0, choice => { digitalTwentyFour = choice == 1; ApplyAppearance(); SaveSettings(); });
            SettingsChoice(timePanel, L("時刻の文字色", "Time text color"), new[] { L("単色", "One color"), L("アナログの針の色に連動", "Match the analog hand colors"), L("一括で色を選ぶ…", "Choose one color…") },
                () => DigitalClockStyle == ClockStyle.Single ? 0 : DigitalClockStyle == ClockStyle.InheritAnalog ? 1 : 2,
                choice => {
                    // Choices 0 and 1 only switch the style; choice 2 goes on to a colour picker.
                    if (choice < 2) { DigitalClockStyle = choice == 0 ? ClockStyle.Single : ClockStyle.InheritAnalog; ApplyClockStyle(); SaveSettings(); RefreshSettingsControls(); return; }
                    // The picker starts from the current light text colour, or a fixed default
                    // when none is set.
                    Color fallback = DigitalLightText == null ? Color.FromRgb(38, 51, 74) : DigitalLightText.Color;
                    Color value;
                    // Cancelling the picker leaves every setting unchanged.
                    if (!ChooseColor(fallback, out value)) return;
                    // One chosen colour is used for both the light and dark text brushes, and the
                    // style becomes Single, so the digits look the same on any background.
                    DigitalClockStyle = ClockStyle.Single; DigitalLightText = Brush(value); DigitalDarkText = Brush(value); ApplyClockStyle(); SaveSettings(); RefreshSettingsControls();
                });
            SettingsToggle(timePanel, L("時刻の文字に影を付ける", "Show time text shadow"), () => DigitalTextShadow == ShadowMode.Enabled, value => { DigitalTextShadow = value ? ShadowMode.Enabled : ShadowMode.Disabled; ApplyClockStyle(); SaveSettings(); });
        }
        else
        {
            SettingsToggle(timePanel, L("午前・午後を表示", "Show AM/PM indicator"), () => DigitalTwentyFour, value => { DigitalTwentyFour = value; ApplyAppearance(); SaveSettings(); });
            // Index 2 means no numbers; otherwise Roman selects entry 1. Choosing 1 sets
            // NumberedDial and Roman true, choosing 2 sets both false.
            SettingsChoice(timePanel, L("文字盤の目盛り", "Dial markers"), new[] { L("数字", "Numbers"), L("ローマ数字", "Roman numerals"), L("バーのみ", "Bars only") }, () => NumberedDial ? (Roman ? 1 : 0) : 2, choice => { NumberedDial = choice < 2; Roman = choice == 1; ApplyAppearance(); SaveSettings(); });
            WrapPanel colorButtons = new WrapPanel();
            timePanel.Children.Add(colorButtons);
            string[] partLabels = { L("短針の色…", "Hour hand color…"), L("長針の色…", "Minute hand color…"), L("秒針の色…", "Second hand color…") };
            for (int labelIndex = 0; labelIndex < partLabels.Length; labelIndex++)
            {
                // The loop variable is copied so that each button's closure keeps its own hand
                // index (0 hour, 1 minute, 2 second) and not the value after the loop ends.
                int part = labelIndex;
                SettingsButton(colorButtons, partLabels[part], () => { Color chosen; if (HandPartColor(part, out chosen)) { ApplyHandColor(part, chosen); SaveSettings(); } });
            }
            SettingsToggle(timePanel, L("針に影を付ける", "Show hand shadows"), () => HandShadow, value => { HandShadow = value; ApplyAppearance(); SaveSettings(); });
        }
        SettingsToggle(timePanel, isDigital ? L("秒を表示しない", "Hide seconds") : L("秒針を表示しない", "Hide second hand"), () => HideSecond, value => { HideSecond = value; ApplyAppearance(); SaveSettings(); });

        // A negative showDate is shown as entry 2 (Hidden).
        SettingsChoice(datePanel, L("日付の表示", "Date display"), new[] { L("上に表示", "Above"), L("下に表示", "Below"), L("表示しない", "Hidden") }, () => showDate < 0 ? 2 : showDate, choice => { showDate = choice; ApplyAppearance(); SaveSettings(); RefreshSettingsControls(); });
        StackPanel dateSettings = new StackPanel();
        datePanel.Children.Add(dateSettings);
        // The date detail controls collapse only while showDate is negative.
        refreshSettingsControls.Add(() => dateSettings.Visibility = showDate < 0 ? Visibility.Collapsed : Visibility.Visible);
        DateTime dateExample = DateTime.Today;
        string[] examples = new string[3 + FixedDateFormats.Length];
        // Each example is today's date run through FormatDate with that index; the first three
        // entries then get descriptive labels in front.
        for (int format = 0; format < examples.Length; format++) examples[format] = FormatDate(dateExample, format);
        examples[0] = L("表示言語に合わせる", "Match display language") + " (" + examples[0] + ")";
        examples[1] = L("Windows の短い日付", "Windows short date") + " (" + examples[1] + ")";
        examples[2] = L("Windows の長い日付", "Windows long date") + " (" + examples[2] + ")";
        // Entry index equals DateFormat plus 2, so entry 0 stores -2, entry 1 stores -1 and entry
        // 3 stores 1; the result is clamped to the range from -2 to the last fixed format.
        var dateFormatPicker = SettingsChoice(dateSettings, L("日付の書式", "Date format"), examples, () => DateFormat + 2, choice => { DateFormat = Math.Max(-2, Math.Min(choice - 2, FixedDateFormats.Length - 1)); ApplyAppearance(); SaveSettings(); });
        // The counter goes up and down around the assignment, so it is balanced again after the
        // programmatic selection.
        refreshSettingsControls.Add(() => { comboSync++; dateFormatPicker.SelectedIndex = DateFormat + 2; comboSync--; });
        // Size is kept between 8 pt and DateMaxSize; the fourth argument is the value one step
        // lower with the same clamp, so 12 gives 11 and 8 stays 8.
        var dateSizeControl = SettingsSlider(dateSettings, () => L("表示サイズ", "Display size") + ": " + DateScale + " pt", () => DateScale, () => DateMaxSize, () => Math.Min(DateMaxSize, Math.Max(8, DateScale - 1)), value => { DateScale = Math.Max(8, Math.Min(value, DateMaxSize)); ApplyAppearance(); SaveSettings(); }, 8, "pt");
        // Automatic clears both the colour and the manual flag. Otherwise the picker starts from
        // the stored date colour, or from the clock's solid foreground, or LightGray, and a cancel
        // returns before anything is applied.
        SettingsChoice(dateSettings, L("日付の文字色", "Date text color"), new[] { L(AutomaticValue, "Automatic"), L("色を選ぶ…", "Choose color…") }, () => DateColorManual ? 1 : 0, choice => { if (choice == 0) { DateColor = null; DateColorManual = false; } else { Color baseColor = Clock != null && Clock.Foreground is SolidColorBrush textBrush ? textBrush.Color : Colors.LightGray; Color value; if (!ChooseColor(DateColor == null ? baseColor : DateColor.Color, out value)) return; DateColor = Brush(value); DateColorManual = true; } ApplyAppearance(); SaveSettings(); }, value => value == 1);
        // Time size has a floor of 10 percent and the lower-step value goes down by 5, so 30 gives
        // 25 and 12 gives 10.
        var timeSizeControl = SettingsSlider(timePanel, () => L("表示サイズ", "Display size") + ": " + TimePercent + "%", () => TimePercent, () => TimeMaxPercent, () => Math.Min(TimeMaxPercent, Math.Max(10, TimePercent - 5)), value => { TimePercent = Math.Max(10, Math.Min(value, TimeMaxPercent)); ApplyAppearance(); SaveSettings(); }, 8, "pt");
        // The plus button is always enabled on the digital tab; on the analog tab it stops at
        // TimeMaxPercent.
        refreshSettingsControls.Add(() => { timeSizeControl.Name.Text = L("表示サイズ", "Display size") + ": " + TimePercent + "%"; timeSizeControl.Minus.IsEnabled = TimePercent > 10; timeSizeControl.Plus.IsEnabled = isDigital || TimePercent < TimeMaxPercent; });
        // Spacing may go down to -2 pt, which tightens the text; its plus button turns off at
        // SpacingMax.
        var spacingControl = SettingsSlider(appearancePanel, () => L("文字間", "Text spacing") + ": " + Spacing + " pt", () => Spacing, () => SpacingMax, () => Math.Max(-2, Spacing - 1), value => { Spacing = Math.Max(-2, Math.Min(value, SpacingMax)); ApplyAppearance(); SaveSettings(); }, 8, "pt");
        refreshSettingsControls.Add(() => { spacingControl.Plus.IsEnabled = Spacing < SpacingMax; });
        WrapPanel dateFontButtons = new WrapPanel();
        dateSettings.Children.Add(dateFontButtons);
        // The date font is first reset to automatic and applied, then Input runs. If that throws
        // ArgumentException, the automatic font is applied and saved again.
        SettingsButton(dateFontButtons, L("日付のフォント…", "Date font…"), () => { DateFontFamily = null; DateFontManual = false; ApplyAppearance(); try { Input(); SaveSettings(); RefreshSettingsControls(); } catch (ArgumentException) { ApplyAppearance(); SaveSettings(); } });
        SettingsToggle(dateFontButtons, L("太字", "Bold"), () => DateBold, value => { DateBold = value; DateBoldManual = true; ApplyAppearance(); SaveSettings(); });
        SettingsToggle(dateFontButtons, L("斜体", "Italic"), () => DateItalic, value => { DateItalic = value; DateItalicManual = true; ApplyAppearance(); SaveSettings(); });
        AlignFontControls(dateFontButtons);
        // Stroke width has a floor of 1 percent for the date and 5 percent for the time below,
        // with the lower step 5 less than the current value.
        SettingsSlider(dateSettings, () => L("字幅", "Stroke width") + ": " + DateOutlineWidth + "%", () => DateOutlineWidth, () => FavoriteCount, () => Math.Max(1, DateOutlineWidth - 5), value => { DateOutlineWidth = Math.Max(1, Math.Min(value, FavoriteCount)); DateOutlineWidthManual = true; ApplyAppearance(); SaveSettings(); }, FavoriteCount, "%");
        SettingsSlider(timePanel, () => L("字幅", "Stroke width") + ": " + TimeOutlineWidth + "%", () => TimeOutlineWidth, () => FavoriteCount, () => Math.Max(5, TimeOutlineWidth - 5), value => { TimeOutlineWidth = Math.Max(5, Math.Min(value, FavoriteCount)); TimeOutlineWidthManual = true; ApplyAppearance(); SaveSettings(); }, FavoriteCount, "%");
        WrapPanel fontButtons = new WrapPanel();
        timePanel.Children.Add(fontButtons);
        SettingsButton(fontButtons, L("時計のフォント…", "Clock font…"), () => { TimeFontFamily = null; TimeFontManual = false; ApplyAppearance(); try { Input(); SaveSettings(); RefreshSettingsControls(); } catch (ArgumentException) { ApplyAppearance(); SaveSettings(); } });
        SettingsToggle(fontButtons, L("太字", "Bold"), () => TimeBold, value => { TimeBold = value; TimeBoldManual = true; ApplyAppearance(); SaveSettings(); });
        SettingsToggle(fontButtons, L("斜体", "Italic"), () => TimeItalic, value => { TimeItalic = value; TimeItalicManual = true; ApplyAppearance(); SaveSettings(); });
        AlignFontControls(fontButtons);
        if (!isDigital)
        {
            // Entry 0 means no brush (automatic). Entries 1 and 2 are recognised by exact colour,
            // and any other colour shows as 3. For choice 3, a false result from DialColor returns
            // before anything is applied or saved.
            SettingsChoice(timePanel, L("文字盤の色", "Dial marker color"), new[] { L(AutomaticValue, "Automatic"), L("黒", "Black"), L("白", "White"), L("色を選ぶ…", "Choose color…") }, () => DialMarkerColor == null ? 0 : DialMarkerColor.Color == Color.FromRgb(31, 42, 68) ? 1 : DialMarkerColor.Color == Colors.White ? 2 : 3, choice => { if (choice == 0) DialMarkerColor = null; if (choice == 1) DialMarkerColor = Brush(Color.FromRgb(31, 42, 68)); if (choice == 2) DialMarkerColor = Brush(Colors.White); if (choice == 3 && !DialColor()) return; ApplyAppearance(); SaveSettings(); }, value => value == 3);
        }

        string[] backgroundLabels = { L("カスタム色", "Custom color"), L("黒", "Black"), L("白", "White"), L("透過", "Transparent"), L("グラデーション", "Gradient"), L("画像", "Image"), L("背景色を選ぶ…", "Choose background color…"), L("背景画像を選ぶ…", "Choose background image…") };
        // The getter only ever reports 5 (image), 4 (gradient) or 0, so a solid preset such as
        // Black shows as entry 0 once it has been applied.
        SettingsChoice(appearancePanel, L("背景", "Background"), backgroundLabels, () => BackgroundMode == BackgroundType.Image ? 5 : BackgroundMode == BackgroundType.Gradient ? 4 : 0, choice =>
        {
            // Both the image entry and the choose-image entry open the image chooser, which
            // handles the rest itself.
            if (choice == 5 || choice == 7) { ChooseBackgroundImage(); return; }
            if (choice == 4) { BackgroundMode = BackgroundType.Gradient; RefreshSettingsControls(); ApplyWindowBrush(); SaveSettings(); return; }
            Color chosenColor;
            if (choice == 1) WindowBackground = Brush(Colors.Black);
            else if (choice == 2) WindowBackground = Brush(Color.FromRgb(245, 247, 250));
            else if (choice == 3) WindowBackground = Brushes.Transparent;
            else if (Clock.Background is SolidColorBrush brush && ChooseColor(brush.Color, out chosenColor)) WindowBackground = Brush(chosenColor);
            else return;
            // Every solid choice, preset or picked, switches the mode to Solid before the brush is
            // applied.
            BackgroundMode = BackgroundType.Solid;
            ApplyWindowBrush();
            SaveSettings();
        }, value => value == 0 || value >= 5);
        // The window brush is rebuilt only when a preview or saved image exists; otherwise only
        // the choice is saved.
        var imageFitControl = SettingsChoice(appearancePanel, L("背景画像の表示方法", "Background image fit"), new[] { L("全体を表示（縦横比を維持）", "Show entire image"), L("画面いっぱい（縦横比を維持・一部切り取り）", "Fill and crop"), L("ウィンドウに合わせて伸縮", "Stretch to window") }, () => ImageFit, choice => { ImageFit = choice; if (PreviewImage != null || savedPreviewImage != null) ApplyWindowBrush(); SaveSettings(); });
        FrameworkElement imageFitCard = (FrameworkElement)((Grid)imageFitControl.Parent).Parent;
        string[] darknessLabels = new string[11];
        for (int step = 0; step < darknessLabels.Length; step++) darknessLabels[step] = (step * FavoriteCount) + "%";
        darknessLabels[0] = L("0%（暗くしない）", "0% (original brightness)");
        // Darkness is stored as a fraction in tenths, and the getter rounds back to the nearest
        // step, clamped to 0 to 10. For example, 0.34 shows as step 3.
        var imageDarknessControl = SettingsChoice(appearancePanel, L("背景画像の暗さ", "Background image darkness"), darknessLabels, () => Math.Max(0, Math.Min(10, (int)Math.Round(ImageScrimOpacity * 10))), choice => { ImageScrimOpacity = choice / 10.0; if (PreviewImage != null || savedPreviewImage != null) ApplyWindowBrush(); SaveSettings(); });
        FrameworkElement darknessCard = (FrameworkElement)((Grid)imageDarknessControl.Parent).Parent;
        // Both image cards have their opacity set by ImageVisibilityOpacity on each refresh, since
        // they only matter with a background image.
        refreshSettingsControls.Add(() => imageFitCard.Opacity = ImageVisibilityOpacity());
        refreshSettingsControls.Add(() => darknessCard.Opacity = ImageVisibilityOpacity());
        SettingsToggle(appearancePanel, L("枠を表示しない", "Hide border"), () => HideBorder, value => { HideBorder = value; ApplyBorders(); SaveSettings(); });
        StackPanel borderSettings = new StackPanel();
        appearancePanel.Children.Add(borderSettings);
        refreshSettingsControls.Add(() => borderSettings.Visibility = HideBorder ? Visibility.Collapsed : Visibility.Visible);
        // The picker opens only when the current border brush is solid, seeded with its colour; a
        // cancel changes nothing.
        SettingsButton(borderSettings, L("枠の色を選ぶ…", "Choose border color…"), () => { if (OuterBorder.BorderBrush is SolidColorBrush brush && ChooseColor(brush.Color, out Color chosenColor)) { BorderColor = Brush(chosenColor); ApplyBorders(); SaveSettings(); } });
        SettingsChoice(borderSettings, L("枠の形", "Border shape"), new[] { L("円", "Circle"), L("四角（角丸）", "Square (rounded)"), L("四角（角丸なし）", "Square (sharp)") }, () => FormModeIndex((int)FormMode), choice => { FormMode = FrameForms[choice]; ApplyBorders(); SaveSettings(); });
        // Maps a stored FrameStyle value (array index) to its list position: a stored 1 selects
        // entry 0 and a stored 3 selects entry 1. The getter clamps the stored value to the range
        // 0 to 5 first.
        int[] frameStyleOrder = new[] { 4, 0, 5, 1, 2, 3 };
        // Entries 4, 0 and 5 map to named FrameLine values; entries 1 to 3 are cast straight to
        // FrameLine.
        SettingsChoice(borderSettings, L("線種", "Line style"), new[] { L("実線（細線）", "Thin solid"), L("実線（標準）", "Standard solid"), L("実線（太線）", "Thick solid"), L("破線", "Dashed"), L("点線", "Dotted"), L("二重線", "Double") }, () => frameStyleOrder[Math.Max(0, Math.Min((int)FrameStyle, frameStyleOrder.Length - 1))], choice => { FrameStyle = choice == 4 ? FrameLine.ThinSingle : choice == 0 ? FrameLine.Single : choice == 5 ? FrameLine.Double : (FrameLine)choice; ApplyBorders(); SaveSettings(); });
        SettingsToggle(borderSettings, L("枠に影を付ける", "Show frame shadow"), () => FrameShadow, value => { FrameShadow = value; ApplyBorders(); SaveSettings(); });
    }

    /// <summary>
    /// Hours from 5 up to the FavoriteCount boundary give Morning, hours from that boundary to
    /// before 17 give Day, and every other hour gives Night; 3 or 18 o'clock both give Night.
    /// </summary>
    private static SettingsTheme SelectAutomaticTheme(DateTime now)
    {
        if (now.Hour >= 5 && now.Hour < FavoriteCount) return SettingsTheme.Morning;
        if (now.Hour >= FavoriteCount && now.Hour < 17) return SettingsTheme.Day;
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
