/*
 * Self-checks that build clocks without saved settings, drive their settings controls and alarm
 * logic the way a user would, and throw InvalidOperationException with a message at the first
 * mismatch. Controls are reached by fixed child and tab positions, so the checks fail if the
 * settings layout changes order. Each check sets any shared static state it needs and resets it at
 * the end, such as the language fields or the loaded alarms.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed partial class DesktopClock : Window
{
    /// <summary>
    /// Runs the same checks twice, once with the Japanese fallback and once with English.
    /// activeLanguage is cleared so L depends only on useJapanese, and the finally block restores
    /// both fields even when a check throws.
    /// </summary>
    private static void CheckLocalizedSettings()
    {
        bool japaneseUsed = useJapanese;
        LanguageCatalog previousLanguage = activeLanguage;
        activeLanguage = null;
        try
        {
            foreach (bool enableJapanese in new[] { true, false })
            {
                useJapanese = enableJapanese;
                DesktopClock clock = new DesktopClock(false);
                TabControl tabs = clock.BuildSettingsTabs();
                // Tabs are expected in this order: Mode, analog, digital, alarms and support,
                // which later index checks rely on.
                TabItem modeTab = (TabItem)tabs.Items[0];
                if (!Equals(modeTab.Header, L("モード", "Mode")))
                    throw new InvalidOperationException("The Mode tab is missing.");
                Panel modeContent = (Panel)((ScrollViewer)modeTab.Content).Content;
                // The full-screen switch sits in Mode child 1: a Grid whose first child is a
                // StackPanel that starts with the CheckBox.
                CheckBox fullScreenSwitch = (CheckBox)((StackPanel)
                    ((Grid)modeContent.Children[1]).Children[0]).Children[0];
                CheckBox compactSwitch = (CheckBox)modeContent.Children[2];
                // The constructor sets Topmost, so the last Mode switch must start checked.
                CheckBox topmostSwitch = (CheckBox)
                    modeContent.Children[modeContent.Children.Count - 1];
                if (!Equals(topmostSwitch.Content,
                        L("常に手前に表示", "Always on top")) ||
                    topmostSwitch.IsChecked != true)
                    throw new InvalidOperationException("Always on top must be the last Mode setting.");
                // Setting IsChecked alone does not raise Click, so the ClickEvent is raised by
                // hand to run the switch's handler.
                topmostSwitch.IsChecked = false;
                topmostSwitch.RaiseEvent(new RoutedEventArgs(
                    System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                if (clock.Topmost)
                    throw new InvalidOperationException("Always on top did not update.");
                // Compact mode must disable the full-screen switch. Clearing compact mode below is
                // needed before wallpaper mode is entered.
                compactSwitch.IsChecked = true;
                compactSwitch.RaiseEvent(new RoutedEventArgs(
                    System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                if (!clock.compactMode || fullScreenSwitch.IsEnabled)
                    throw new InvalidOperationException("Compact mode must disable the full screen switch.");
                compactSwitch.IsChecked = false;
                compactSwitch.RaiseEvent(new RoutedEventArgs(
                    System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                // Entering an 800 by 600 wallpaper must check the full-screen switch and disable
                // the compact one. Exiting must reverse both.
                clock.EnterWallpaper(new Rect(0, 0, 800, 600));
                if (compactSwitch.IsEnabled || fullScreenSwitch.IsChecked != true)
                    throw new InvalidOperationException("Full screen did not update the switches.");
                clock.ExitWallpaper();
                if (!compactSwitch.IsEnabled || fullScreenSwitch.IsChecked != false)
                    throw new InvalidOperationException("Exiting full screen did not reset its switch.");
                // The picker is built in a detached panel. settingsWindow is given a plain window
                // so theme changes have resources to write into.
                ComboBox themePicker = clock.AddThemePicker(new StackPanel());
                Window preview = clock.settingsWindow = new Window();
                clock.ApplySettingsTheme(preview);
                // Index 9 must select Dark and change the text brush away from the system window
                // text brush. Index 8 must bring back Light and the system brush.
                themePicker.SelectedIndex = 9;
                if (clock.settingsTheme != SettingsTheme.Dark ||
                    Equals(preview.Resources[SettingsTextBrushKey], SystemColors.WindowTextBrush))
                    throw new InvalidOperationException("Dark mode was not applied to settings.");
                themePicker.SelectedIndex = 8;
                if (clock.settingsTheme != SettingsTheme.Light ||
                    !Equals(preview.Resources[SettingsTextBrushKey], SystemColors.WindowTextBrush))
                    throw new InvalidOperationException("Light mode was not restored.");
                // For every entry in SettingsThemeOrder, ResetSettings must keep both the selected
                // theme and the picker's index.
                for (int savedTheme = 0; savedTheme < SettingsThemeOrder.Length; savedTheme++)
                {
                    themePicker.SelectedIndex = savedTheme;
                    clock.ResetSettings();
                    if (clock.settingsTheme != SettingsThemeOrder[savedTheme] ||
                        themePicker.SelectedIndex != savedTheme)
                        throw new InvalidOperationException("Reset did not preserve the selected settings theme.");
                }
                // settingsWindow is cleared so later steps do not write into the preview window.
                clock.settingsWindow = null;
                TabItem alarmTab = (TabItem)tabs.Items[3];
                Panel alarmContent = (Panel)((ScrollViewer)alarmTab.Content).Content;
                // The alarm host sits between the Alarms heading at child 0 and the Presets
                // heading at child 2.
                ContentControl alarmHost = (ContentControl)alarmContent.Children[1];
                if (!Equals(((TextBlock)((Panel)alarmContent.Children[0])
                        .Children[0]).Text, L("アラーム", "Alarms")) ||
                    !Equals(((TextBlock)((Panel)alarmContent.Children[2])
                        .Children[0]).Text, L("プリセット", "Presets")))
                    throw new InvalidOperationException("Alarm or preset section is missing.");
                // The host is never shown, so IsVisibleChanged never fires and the editor is built
                // directly.
                clock.BuildAlarmEditor(alarmHost);
                if (!(alarmHost.Content is StackPanel))
                    throw new InvalidOperationException("The alarm editor did not open inline.");
                // Closes the editor opened just above.
                clock.closeAlarmEditor();
                TabItem supportTab = (TabItem)tabs.Items[4];
                Panel supportContent = (Panel)((ScrollViewer)supportTab.Content).Content;
                // Exactly five tabs are expected. The two support buttons are identified by their
                // tooltips.
                if (tabs.Items.Count != 5 ||
                    !Equals(supportTab.Header, L("サポート", "Support")) ||
                    !Equals(((TextBlock)((Panel)
                        ((Panel)((Expander)supportContent.Children[1]).Header)
                        .Children[0]).Children[0]).Text, L("操作方法", "User guide")) ||
                    !Equals(((Button)((Panel)supportContent.Children[
                        supportContent.Children.Count - 1]).Children[0]).ToolTip, SupportWebsite) ||
                    !Equals(((Button)((Panel)supportContent.Children[
                        supportContent.Children.Count - 1]).Children[1]).ToolTip, SupportAddress))
                    throw new InvalidOperationException("Localized settings or support links are incorrect.");
                // Selecting the digital tab must switch the clock to digital, and the analog tab
                // must switch it back.
                tabs.SelectedIndex = 2;
                if (!clock.digital)
                    throw new InvalidOperationException("The digital tab did not switch the clock.");
                tabs.SelectedIndex = 1;
                if (clock.digital)
                    throw new InvalidOperationException("The analog tab did not switch the clock.");
            }
        }
        finally
        {
            useJapanese = japaneseUsed;
            activeLanguage = previousLanguage;
        }
    }

    /// <summary>
    /// Steps through alarm loading, editor rows, sound preview, scheduling dates, serialization,
    /// sound matching, minute-by-minute firing and the notification queue. It ends with
    /// LoadAlarms(null) so the default alarms are back afterwards.
    /// </summary>
    private void CheckAlarmScheduling()
    {
        // The preset's sound field holds a full path as UTF-8 Base64. After loading, only the file
        // name must remain. 425 minutes is 7:05, and an all-weekday mask must be filled in.
        byte[] soundNameBytes = Encoding.UTF8.GetBytes("C:\\Alarm sounds\\clock.mp3");
        string encodedSoundName = Convert.ToBase64String(soundNameBytes);
        LoadAlarms("1|425|10|" + encodedSoundName + "|3");
        if (alarms[0].Minutes != 425 || alarms[0].AudioName != "clock.mp3" ||
            alarms[0].Weekdays != AllAlarmWeekdays)
            throw new InvalidOperationException("An older alarm preset did not load.");
        // A disabled alarm row must show the time the editor opened: 16 × 60 + 42 = 1002 minutes.
        DateTime editorNow = new DateTime(2026, 11, 11, 16, 42, 0);
        AlarmEditorRow firstAlarmEditor = AddAlarmEditorRow(new StackPanel(), 0, alarms[0], editorNow);
        AlarmEditorRow secondAlarmEditor = AddAlarmEditorRow(new StackPanel(), 1, alarms[1], editorNow);
        if (GetAlarmMinutes(secondAlarmEditor) != 16 * 60 + 42 ||
            secondAlarmEditor.Repeat.SelectedIndex != (int)AlarmRepeat.Disabled)
            throw new InvalidOperationException("Disabled alarm should show the time at which settings opened.");
        if (firstAlarmEditor.Hour.Items.Count != 24 ||
            firstAlarmEditor.Minute.Items.Count != 60 ||
            GetAlarmMinutes(firstAlarmEditor) != 425)
            throw new InvalidOperationException("Alarm time selectors were not initialized correctly.");
        // The weekday checkboxes share one parent, whose visibility follows the repeat mode.
        // Monday is unchecked first to prove that a round trip through Once and Disabled keeps the
        // choice.
        Panel mondayParent =
            (Panel)firstAlarmEditor.Weekdays[(int)DayOfWeek.Monday].Parent;
        if (mondayParent.Visibility != Visibility.Visible)
            throw new InvalidOperationException("Daily alarms must show their weekdays.");
        firstAlarmEditor.Weekdays[(int)DayOfWeek.Monday].IsChecked = false;
        firstAlarmEditor.Repeat.SelectedIndex = (int)AlarmRepeat.Once;
        if (mondayParent.Visibility != Visibility.Collapsed)
            throw new InvalidOperationException("One-time alarms must hide their weekdays.");
        firstAlarmEditor.Repeat.SelectedIndex = (int)AlarmRepeat.Disabled;
        if (mondayParent.Visibility != Visibility.Collapsed)
            throw new InvalidOperationException("Disabled alarms must hide their weekdays.");
        firstAlarmEditor.Repeat.SelectedIndex = (int)AlarmRepeat.Daily;
        if (mondayParent.Visibility != Visibility.Visible ||
            firstAlarmEditor.Weekdays[(int)DayOfWeek.Monday].IsChecked != false)
            throw new InvalidOperationException("Switching repeat modes must preserve weekday choices.");
        // The preview button is preset with its Stop caption, so the toggle treats a preview as
        // running. It must clear alarmPreviewButton and switch the caption back to Preview.
        alarmPreviewButton = new Button { Content = L("停止", "Stop") };
        Button previewButton = alarmPreviewButton;
        ToggleAlarmPreview(previewButton, firstAlarmEditor.Sound);
        if (alarmPreviewButton != null ||
            !Equals(previewButton.Content, L("試聴", "Preview")))
            throw new InvalidOperationException("A second click did not stop the alarm preview.");
        // The hour list runs from "00" to "23". Selecting 23:59 must give 23 × 60 + 59 = 1439
        // minutes with the minute selector still enabled.
        firstAlarmEditor.Hour.SelectedIndex = 0;
        firstAlarmEditor.Minute.SelectedIndex = 0;
        if (GetAlarmMinutes(firstAlarmEditor) != 0 ||
            !Equals(firstAlarmEditor.Hour.Items[23], "23"))
            throw new InvalidOperationException("Alarm hours should run from 00 to 23.");
        firstAlarmEditor.Hour.SelectedIndex = 23;
        firstAlarmEditor.Minute.SelectedIndex = 59;
        if (!firstAlarmEditor.Minute.IsEnabled ||
            GetAlarmMinutes(firstAlarmEditor) != 23 * 60 + 59)
            throw new InvalidOperationException("23:59 could not be selected.");
        // A leading "scheduler" line turns on useAlarmScheduler. 450 minutes is 7:30.
        // NextAlarmTime must return alarmTime from one second before it, and the next day when
        // called exactly at it, so a trigger time never counts as its own next time.
        LoadAlarms("scheduler\n1|425|10|");
        DateTime alarmTime = new DateTime(2026, 1, 1, 7, 30, 0, 0);
        if (!useAlarmScheduler ||
            alarms[0].Minutes != 425 ||
            NextAlarmTime(alarmTime.AddSeconds(-1), 450, AllAlarmWeekdays) != alarmTime ||
            NextAlarmTime(alarmTime, 450, AllAlarmWeekdays) != alarmTime.AddDays(1))
            throw new InvalidOperationException("Scheduled alarm settings or trigger dates were incorrect.");
        // Day bits follow DayOfWeek, with Sunday as bit 0, so Friday is 1 << 5 = 32. Starting the
        // day before alarmTime, the expected result is the day after alarmTime, which skips days
        // outside the mask.
        int fridayBit = 1 << (int)DayOfWeek.Friday;
        if (NextAlarmTime(alarmTime.AddDays(-1), 450, fridayBit) != alarmTime.AddDays(1))
            throw new InvalidOperationException("The scheduler did not skip unselected weekdays.");
        LoadAlarms(null);
        if (useAlarmScheduler)
            throw new InvalidOperationException("Scheduled alarms should be off by default.");
        alarms[0] = new AlarmPreset(AlarmRepeat.Once, 450, 5, "clock.mp3",
            AllAlarmWeekdays, alarmTime.Date, 0);
        // The Thursday and Friday bits give 16 | 32 = 48, which the round-trip check expects back.
        alarms[1] = new AlarmPreset(AlarmRepeat.Daily, 450, 3600, "",
            fridayBit | (1 << (int)DayOfWeek.Thursday), default(DateTime), 0);
        alarms[2] = new AlarmPreset(AlarmRepeat.Disabled, 450,
            10, "", AllAlarmWeekdays, default(DateTime), 0);
        string saved = SerializeAlarms(alarms);
        LoadAlarms(saved);
        if (alarms[0].AudioName != "clock.mp3" ||
            alarms[1].Duration != 3600 ||
            alarms[0].OnceDate != alarmTime.Date || alarms[1].Weekdays != 48)
            throw new InvalidOperationException("Alarm preferences did not round-trip.");
        string[] soundPaths = new[]
        {
            "C:\\Clock\\Alarm Sounds\\chime.wav",
            "C:\\Clock\\Alarm Sounds\\Clock.mp3"
        };
        // A bare file name matches a listed path by name, ignoring case, so "clock.mp3" finds
        // index 1. A full path in a different folder finds nothing.
        if (FindAlarmSound(soundPaths, "clock.mp3") != 1 ||
            FindAlarmSound(soundPaths, "C:\\Other\\Clock.mp3") != -1)
            throw new InvalidOperationException("Alarm sound selection must match a name within Alarm Sounds.");
        // The day before alarmTime is outside the daily alarm's mask and is not the one-time date,
        // so nothing may be queued.
        lastAlarmMinute = DateTime.MinValue;
        if (CheckAlarmSchedule(alarmTime.AddDays(-1)) || pendingAlarms.Count != 0)
            throw new InvalidOperationException("An alarm fired on an unselected day or on the wrong one-time date.");
        // With lastAlarmMinute already at the alarm's minute, a check ten seconds into that minute
        // must not fire, as happens at startup.
        lastAlarmMinute = alarmTime;
        if (CheckAlarmSchedule(alarmTime.AddSeconds(10)) || pendingAlarms.Count != 0)
            throw new InvalidOperationException("An alarm fired on startup within its minute.");
        // From the minute before, the one-time and daily alarms both queue, giving 2. The one-time
        // alarm turns Disabled, the daily one stays Daily, and the disabled third alarm never
        // queues.
        lastAlarmMinute = alarmTime.AddMinutes(-1);
        if (!CheckAlarmSchedule(alarmTime) || pendingAlarms.Count != 2 ||
            alarms[0].Repeat != AlarmRepeat.Disabled || alarms[1].Repeat != AlarmRepeat.Daily)
            throw new InvalidOperationException("Daily, one-time, and disabled alarms were not handled correctly.");
        if (CheckAlarmSchedule(alarmTime.AddSeconds(20)) || pendingAlarms.Count != 2)
            throw new InvalidOperationException("Alarm fired twice in the same minute.");
        DateTime nextBusinessDay = alarmTime.AddDays(1);
        // On the next day only the daily alarm is in its mask, so the queue grows to 3. Two days
        // later no selected weekday matches and the queue stays at 3.
        if (CheckAlarmSchedule(nextBusinessDay) || pendingAlarms.Count != 3)
            throw new InvalidOperationException("Only the daily alarm should ring on the next day.");
        DateTime saturday = alarmTime.AddDays(2);
        if (CheckAlarmSchedule(saturday) || pendingAlarms.Count != 3)
            throw new InvalidOperationException("The recurring alarm fired on an unselected day.");
        // The scheduler's notice starts the first queued alarm as it loads, before its timer ticks.
        System.Windows.Threading.DispatcherTimer noticeTimer = new System.Windows.Threading.DispatcherTimer();
        // The notice's Loaded handler is called directly, with null arguments. Its timer is
        // stopped right after, so no tick runs later. Starting the first queued alarm leaves 2 in
        // the queue.
        new AlarmNotificationScope { notification = new Window(), playbackTimer = noticeTimer, clock = this }.NotificationLoaded(null, null);
        noticeTimer.Stop();
        if (ringingAlarm == null || pendingAlarms.Count != 2)
            throw new InvalidOperationException("The scheduled alarm notice must start the queued alarm.");
        // StopAlarms must empty the queue and collapse the stop button.
        StopAlarms();
        if (pendingAlarms.Count != 0 || alarmStop.Visibility != Visibility.Collapsed)
            throw new InvalidOperationException("Stopping alarms did not clear the queue.");
        LoadAlarms(null);
    }

    /// <summary>
    /// The clock's tick and background drag, the alarm editor's Save state, rules and draft, and
    /// the settings window's favorites, city picker, date display and seasonal palettes.
    /// </summary>
    private void CheckWindowAlarmEditorAndSettings()
    {
        // Update(true) must start the tick timer and mark the current minute as handled. The timer
        // is stopped at once so the check leaves nothing ticking.
        DateTime startMinute = AlarmMinute(DateTime.Now);
        Update(true);
        bool ticking = timer.IsEnabled;
        timer.Stop();
        if (!ticking || lastAlarmMinute < startMinute)
            throw new InvalidOperationException("The clock did not start ticking with its minute handled.");
        // A drag of 200 pixels meets the edge after 100; turning back 50 pixels moves at once.
        double overflow = 0;
        // With 200 pixels of travel starting from the middle, dragging 200 pixels reaches the edge
        // at 0 and keeps 100 pixels as overflow. Turning back 50 pixels gives 0.25. With zero
        // travel, any drag returns the starting 0.5.
        if (DragPanAxis(600, 400, 200, 800, 0.5, ref overflow) != 0 ||
            DragPanAxis(550, 400, 200, 800, 0.5, ref overflow) != 0.25 ||
            DragPanAxis(900, 400, 0, 800, 0.5, ref overflow) != 0.5)
            throw new InvalidOperationException("Dragging the background must follow the pointer.");

        ContentControl host = new ContentControl();
        BuildAlarmEditor(host);
        StackPanel editor = (StackPanel)host.Content;
        // The warning is editor child 1, and Save is the second control in child 2.
        TextBlock warning = (TextBlock)editor.Children[1];
        Button save = (Button)((Panel)editor.Children[2]).Children[1];
        if (save.IsEnabled)
            throw new InvalidOperationException("Save must stay dimmed until the alarms change.");
        // captureAlarmDraft returns an action that puts back the editor state as it is now.
        Action savedDraft = captureAlarmDraft();
        int monday = 1 << (int)DayOfWeek.Monday, tuesday = 1 << (int)DayOfWeek.Tuesday;
        // In each row, the third value follows AlarmRepeat (1 Daily, 2 Once) and the last is a
        // weekday bit mask. The third row is a disabled alarm with every weekday set.
        Func<int[], int[], AlarmEditorDraft> draft = (first, second) => new AlarmEditorDraft
        {
            Rows = new[] { first, second, new[] { 7, 30, 0, 0, 0, AllAlarmWeekdays } },
            Sounds = new[] { "", "", "" }
        };
        // A daily alarm with an empty mask must dim Save and show the warning, even though the
        // other row is valid.
        restoreAlarmDraft(draft(new[] { 7, 30, 1, 0, 0, 0 }, new[] { 7, 30, 0, 0, 0, monday }));
        if (save.IsEnabled || warning.Visibility != Visibility.Visible)
            throw new InvalidOperationException("A daily alarm needs a weekday.");
        restoreAlarmDraft(draft(new[] { 7, 30, 1, 0, 0, monday }, new[] { 7, 30, 1, 0, 0, tuesday }));
        if (!save.IsEnabled || warning.Visibility == Visibility.Visible)
            throw new InvalidOperationException("Daily alarms on other weekdays must not clash.");
        // A one-time alarm at 00:00 can never be later today, so it must be rejected.
        restoreAlarmDraft(draft(new[] { 0, 0, 2, 0, 0, monday }, new[] { 7, 30, 0, 0, 0, monday }));
        if (save.IsEnabled || warning.Visibility != Visibility.Visible)
            throw new InvalidOperationException("A one-time alarm must be later today.");
        // After the captured state is restored, the editor matches the saved alarms again, so Save
        // must dim.
        savedDraft();
        if (save.IsEnabled)
            throw new InvalidOperationException("The alarm draft did not restore the saved state.");
        closeAlarmEditor();

        // A fresh clock gives a settings window with an untouched favorites list, which must show
        // FavoriteCount captions with the first one selected.
        DesktopClock settingsClock = new DesktopClock(false);
        TabControl tabs = settingsClock.BuildSettingsTabs();
        if (settingsClock.favoritePicker.Items.Count != FavoriteCount || settingsClock.favoritePicker.SelectedIndex != 0)
            throw new InvalidOperationException("The favorites list must show its ten slots.");
        Panel modeContent = (Panel)((ScrollViewer)((TabItem)tabs.Items[0]).Content).Content;
        // The city ComboBox is the second child of a Grid inside a Border, inside Mode child 4.
        ComboBox cities = (ComboBox)((Grid)((Border)((Panel)((Panel)modeContent.Children[4])
            .Children[1]).Children[0]).Child).Children[1];
        // Category headers sit among the rows, so the last row is not the last region index.
        cities.SelectedIndex = cities.Items.Count - 1;
        if (settingsClock.worldRegionIndex != (int)((ComboBoxItem)cities.SelectedItem).Tag)
            throw new InvalidOperationException("The city picker must choose the region of its row.");
        // Choosing date option 2 must set hideDate on appearances[0] and collapse the panel row at
        // child 1.
        Panel datePanel = (Panel)((Panel)((ScrollViewer)((TabItem)tabs.Items[1]).Content).Content).Children[3];
        ((ComboBox)((Grid)((Border)datePanel.Children[0]).Child).Children[1]).SelectedIndex = 2;
        if (!settingsClock.appearances[0].hideDate || datePanel.Children[1].Visibility != Visibility.Collapsed)
            throw new InvalidOperationException("Hiding the date must reach the analog profile and its settings.");
        Window themed = new Window();
        // The Spring palette must set its own panel brush colour.
        settingsClock.ApplySettingsThemePalette(themed, SettingsTheme.Spring);
        if (((SolidColorBrush)themed.Resources[SettingsPanelBrushKey]).Color != (Color)ColorConverter.ConvertFromString("#FFF3F6"))
            throw new InvalidOperationException("Spring must use its own palette.");
    }
}
