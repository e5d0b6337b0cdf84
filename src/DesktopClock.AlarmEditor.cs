/*
 * Builds and drives an editor for three alarms, and loads, saves and reconciles the alarm settings
 * behind it. BuildAlarmEditor creates one row of controls per slot through AddAlarmEditorRow and
 * revalidates them on every change and once a second. Its Save button runs
 * AlarmEditorScope.SaveAlarms, which stores the alarms and updates the Task Scheduler task. It
 * also assigns closures over the editor's controls to the delegate fields, which stay null until
 * it has run. LoadAlarms parses the stored string, and NextAlarmTime turns minutes-of-day plus a
 * DayOfWeek bitmask into the next ring time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using WinForms = System.Windows.Forms;

internal sealed partial class DesktopClock : Window {

  private void BuildAlarmEditor(ContentControl editor) {
    // The sounds folder is created only when settings persist.
    if (persistentSettings) EnsureLocalFolder(AlarmSoundsFolder);
    // In scheduler mode, tasks may have changed the stored settings while the clock was closed, so
    // they are reloaded before the rows read the alarms array.
    if (useAlarmScheduler) ReloadScheduledAlarmSettings();
    StackPanel root = new StackPanel { Margin = new Thickness(4, 8, 4, 0) };
    var help = new StackPanel();
    root.Children.Add(help);
    var buttons = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
    var stop = new Button { Content = alarmStop.Content, Margin = new Thickness(0, 0, 8, 0), Padding = new Thickness(6, 3, 6, 3) };
    // The editor's stop button mirrors the main stop button's Visibility through a binding, so it
    // shows only while that one does.
    stop.SetBinding(VisibilityProperty, new Binding("Visibility") { Source = alarmStop });
    stop.Click += delegate { StopAlarms(); };
    buttons.Children.Add(stop);
    Button save = new Button { Content = L("保存", "Save"), MinWidth = 75, MinHeight = 28, Padding = new Thickness(6, 3, 6, 3), IsDefault = true };
    Button cancel = new Button { Content = L("キャンセル", "Cancel"), MinWidth = 85, MinHeight = 28, Padding = new Thickness(6, 3, 6, 3), Margin = new Thickness(8, 0, 0, 0) };
    cancel.Click += delegate { closeAlarmEditor(); BuildAlarmEditor(editor); };
    buttons.Children.Add(save);
    buttons.Children.Add(cancel);
    TextBlock warning = new TextBlock {
      FontWeight = FontWeights.SemiBold,
      TextWrapping = TextWrapping.Wrap,
      Visibility = Visibility.Collapsed
    };
    root.Children.Add(warning);
    root.Children.Add(buttons);
    help.Children.Add(new TextBlock {
      Text = L("アラーム音は、実行ファイルと同じ場所にある Alarm Sounds フォルダーの MP3・WAV・WMA から選べます。対応するファイルがなければWindows標準音が鳴ります。",
               "Choose MP3, WAV, or WMA audio from the Alarm Sounds folder next to the executable. If the folder has no supported audio files, the Windows system sound plays."),
      TextWrapping = TextWrapping.Wrap,
      Margin = new Thickness(0, 0, 0, 5)
    });

    CheckBox scheduled = new CheckBox {
      Content = L("時計を終了していても鳴らす（タスク スケジューラ）",
                  "Ring even when the clock is closed (Task Scheduler)"),
      IsChecked = useAlarmScheduler,
      Margin = new Thickness(0, 3, 0, 4)
    };
    // The string content is swapped for a wrapping TextBlock so the long caption wraps inside the
    // editor width.
    scheduled.Content = new TextBlock { Text = (string)scheduled.Content, TextWrapping = TextWrapping.Wrap };
    help.Children.Add(scheduled);
    help.Children.Add(new TextBlock {
      Text = L("オンにすると、PCが起動していてWindowsにサインイン中なら、時計を終了していても鳴ります。オフにすると時計の起動中だけ鳴ります。",
               "When enabled, alarms ring while Windows is awake and you are signed in, even if the clock is closed. Otherwise the clock must be open."),
      TextWrapping = TextWrapping.Wrap,
      Margin = new Thickness(0, 0, 0, 5)
    });

    // Rows whose alarm is disabled take this moment as their initial hour and minute.
    DateTime openedAt = DateTime.Now;
    AlarmEditorRow[] rows = new AlarmEditorRow[AlarmCount];
    for (int index = 0; index < rows.Length; index++) rows[index] = AddAlarmEditorRow(help, index, alarms[index], openedAt);

    editor.Content = root;
    AlarmEditorScope scope = new AlarmEditorScope { clock = this, save = save, rows = rows, scheduled = scheduled, root = root };
    Func<string> editorState = delegate {
      var state = new StringBuilder();
      state.Append(scheduled.IsChecked == true ? '{' : '}');
      foreach (AlarmEditorRow row in rows) {
        string weekdayState = string.Join(",", Array.ConvertAll(row.Weekdays, value => value.IsChecked == true ? "true" : "false"));
        state.Append('\n').Append(row.Hour.SelectedIndex).Append(',').Append(row.Minute.SelectedIndex)
             .Append(',').Append(row.Repeat.SelectedIndex).Append(',').Append(row.Duration.SelectedIndex)
             .Append(',').Append(row.Blink.SelectedIndex).Append(',').Append(row.Sound.SelectedIndex)
             .Append(',').Append(weekdayState);
      }
      return state.ToString();
    };
    scope.editorState = editorState;
    // Builds the warning text for the current selections. Disabled rows (index 0) are skipped, a
    // Daily row (index 1) with no weekday gets its own message, and so does a Once row (index 2)
    // whose minute has already started. Two Once rows at the same minute report a same-time clash.
    // Two Daily rows whose weekday masks do not overlap are never compared. Any other pair clashes
    // when their next ring times are less than 3 minutes apart. Once a row has a clash, later rows
    // are not compared with it. Save is enabled only with no message and unsaved changes.
    Action<DateTime> validateAlarmEditor = now => {
      var messages = new List<string>();
      for (int first = 0; first < rows.Length; first++) {
        if (rows[first].Repeat.SelectedIndex == 0) continue;
        if (rows[first].Repeat.SelectedIndex == 1 && GetAlarmWeekdays(rows[first]) == 0) { messages.Add(string.Format(L("アラーム {0}: 曜日を1つ以上選んでください。", "Alarm {0}: Select at least one weekday."), first + 1)); continue; }
        if (rows[first].Repeat.SelectedIndex == 2 && !IsFutureAlarmTime(now, GetAlarmMinutes(rows[first]))) { messages.Add(string.Format(L("アラーム {0}: 今日のこれからの時刻を選んでください。", "Alarm {0}: Choose a time later today."), first + 1)); continue; }
        for (int second = first + 1; second < rows.Length; second++) {
          if (rows[second].Repeat.SelectedIndex == 0 || (rows[second].Repeat.SelectedIndex == 1 && GetAlarmWeekdays(rows[second]) == 0)) continue;
          if (rows[second].Repeat.SelectedIndex == 2 && rows[first].Repeat.SelectedIndex == 2) { if (GetAlarmMinutes(rows[first]) == GetAlarmMinutes(rows[second])) { messages.Add(string.Format(L("アラーム {0} と {1} が同じ時刻です。", "Alarms {0} and {1} are at the same time."), first + 1, second + 1)); break; } continue; }
          if (rows[second].Repeat.SelectedIndex == 1 && rows[first].Repeat.SelectedIndex == 1 &&
              (GetAlarmWeekdays(rows[first]) & GetAlarmWeekdays(rows[second])) == 0) continue;
          // Only Daily rows use their weekday mask; every other repeat mode counts as ringing on
          // all seven days.
          DateTime firstTime = NextAlarmTime(now, GetAlarmMinutes(rows[first]), rows[first].Repeat.SelectedIndex == 1 ? GetAlarmWeekdays(rows[first]) : AllAlarmWeekdays);
          DateTime secondTime = NextAlarmTime(now, GetAlarmMinutes(rows[second]), rows[second].Repeat.SelectedIndex == 1 ? GetAlarmWeekdays(rows[second]) : AllAlarmWeekdays);
          // Example: now 06:58, row 1 at 07:00 and row 2 at 07:02 on all days; the next times are
          // 2 minutes apart, so the warning is added.
          if (firstTime >= secondTime ? firstTime - secondTime < TimeSpan.FromMinutes(3) : secondTime - firstTime < TimeSpan.FromMinutes(3)) { messages.Add(string.Format(L("アラーム {0} と {1} は3分以内に鳴ります。", "Alarms {0} and {1} are within 3 minutes of each other."), first + 1, second + 1)); break; }
        }
      }
      warning.Text = messages.Count == 0 ? "" : string.Join(Environment.NewLine, messages);
      // The red brush and Visible state apply only when there is a message, so an empty warning
      // takes no space.
      warning.Foreground = messages.Count == 0 ? Brushes.Transparent : Brushes.Red;
      warning.Visibility = messages.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
      save.IsEnabled = messages.Count == 0 && editorState() != scope.savedEditorState;
    };
    scope.validate = validateAlarmEditor;
    // Every control change restores the Save caption and revalidates, which enables Save only
    // for valid, unsaved changes.
    resetAlarmSaveState = delegate {
      save.Content = L("保存", "Save");
      validateAlarmEditor(DateTime.Now);
    };
    scheduled.Checked += delegate { resetAlarmSaveState(); };
    scheduled.Unchecked += delegate { resetAlarmSaveState(); };
    foreach (AlarmEditorRow row in rows) {
      row.Duration.SelectionChanged += delegate { resetAlarmSaveState(); };
      row.Blink.SelectionChanged += delegate { resetAlarmSaveState(); };
      row.Sound.SelectionChanged += delegate { resetAlarmSaveState(); };
      row.Hour.SelectionChanged += delegate { resetAlarmSaveState(); };
      row.Minute.SelectionChanged += delegate { resetAlarmSaveState(); };
      row.Repeat.SelectionChanged += delegate { resetAlarmSaveState(); };
      foreach (CheckBox weekday in row.Weekdays) { weekday.Checked += delegate { resetAlarmSaveState(); }; weekday.Unchecked += delegate { resetAlarmSaveState(); }; }
    }
    // The 3-minute check depends on the current time, so a one-second timer keeps the warning
    // current while the editor is visible.
    var warningTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    warningTimer.Tick += delegate { validateAlarmEditor(DateTime.Now); };
    scope.savedEditorState = editorState();
    validateAlarmEditor(DateTime.Now);
    if (root.IsVisible) warningTimer.Start();
    // Save validates again, stores the three alarms and updates the Task Scheduler task
    // (AlarmEditorScope.SaveAlarms).
    save.Click += scope.SaveAlarms;
    // Runs when a Once alarm has fired, and only when the slot index is in range and the row still
    // shows Once. The caller has already replaced the slot with its disabled copy in memory and
    // stores it after this returns; this sets the row to Disabled, which through SelectionChanged
    // also revalidates.
    oneTimeAlarmConsumed = remembered => {
      if (remembered < 0 || remembered >= rows.Length || rows[remembered].Repeat.SelectedIndex != 2) return;
      rows[remembered].Repeat.SelectedIndex = 0;
    };
    // The validation timer runs only while the editor is visible.
    root.IsVisibleChanged += delegate { if (root.IsVisible) warningTimer.Start(); else warningTimer.Stop(); };
    // Applies an AlarmEditorDraft's selections, weekday checks and saved state to the rows and the
    // scheduler box. Each row holds hour, minute, repeat, duration and blink indexes, then the
    // weekday mask; the sound is selected by name.
    restoreAlarmDraft = draft => {
      scheduled.IsChecked = draft.Scheduled;
      for (int index = 0; index < rows.Length; index++) {
        rows[index].Hour.SelectedIndex = draft.Rows[index][0];
        rows[index].Minute.SelectedIndex = draft.Rows[index][1];
        rows[index].Repeat.SelectedIndex = draft.Rows[index][2];
        rows[index].Duration.SelectedIndex = draft.Rows[index][3];
        rows[index].Blink.SelectedIndex = draft.Rows[index][4];
        PopulateAlarmSoundChoices(rows[index].Sound, draft.Sounds[index]);
        for (int weekday = 0; weekday < rows[index].Weekdays.Length; weekday++) rows[index].Weekdays[weekday].IsChecked = (draft.Rows[index][5] & (1 << weekday)) != 0;
      }
      scope.savedEditorState = draft.SavedState;
      validateAlarmEditor(DateTime.Now);
    };
    // Snapshots the current selections and returns an Action that later applies them through
    // restoreAlarmDraft as it stands then, which is the rebuilt editor's.
    captureAlarmDraft = delegate {
      var draft = new AlarmEditorDraft { Scheduled = scheduled.IsChecked == true, Rows = new int[rows.Length][], Sounds = new string[rows.Length], SavedState = scope.savedEditorState };
      for (int index = 0; index < rows.Length; index++) {
        draft.Rows[index] = new[] { rows[index].Hour.SelectedIndex, rows[index].Minute.SelectedIndex, rows[index].Repeat.SelectedIndex,
          rows[index].Duration.SelectedIndex, rows[index].Blink.SelectedIndex, GetAlarmWeekdays(rows[index]) };
        draft.Sounds[index] = rows[index].Sound.SelectedIndex > 0 ? (string)rows[index].Sound.SelectedItem : "";
      }
      return delegate { restoreAlarmDraft(draft); };
    };
    // Closing stops this editor's validation timer and any preview, and forgets its draft.
    closeAlarmEditor = delegate {
      warningTimer.Stop();
      StopAlarmPreview();
      captureAlarmDraft = null;
    };
  }

  /// <summary>
  /// Builds one bordered group (repeat, hour, minute, duration, blinking, weekdays, sound) and adds
  /// it to the parent. It returns the row so BuildAlarmEditor can read and wire its controls.
  /// </summary>
  private AlarmEditorRow AddAlarmEditorRow(Panel parent, int slot, AlarmPreset preset, DateTime openedAt) {
    var row = new AlarmEditorRow { Hour = new ComboBox { Width = 51, MaxDropDownHeight = 230 }, Minute = new ComboBox { Width = 51, MaxDropDownHeight = 230 }, Repeat = new ComboBox { Width = 90, ItemsSource = new[] { L("無効", "Disabled"), L("毎日", "Daily"), L("1回だけ", "Once") }, SelectedIndex = (int)preset.Repeat }, Duration = new ComboBox { Width = 87, SelectedIndex = -1 }, Sound = new ComboBox { MinWidth = 85, MinHeight = 28, MaxDropDownHeight = 230 } };
    for (int hour = 0; hour < 24; hour++) row.Hour.Items.Add(hour.ToString("00", CultureInfo.InvariantCulture));
    for (int minute = 0; minute < 60; minute++) row.Minute.Items.Add(minute.ToString("00", CultureInfo.InvariantCulture));
    // A disabled preset shows the time the editor opened instead of its stored minutes. Example:
    // opened at 14:35 gives 875 minutes, so hour index 14 and minute index 35.
    int defaultMinutes = preset.Repeat == AlarmRepeat.Disabled ? openedAt.Hour * 60 + openedAt.Minute : preset.Minutes;
    row.Hour.SelectedIndex = defaultMinutes / 60;
    row.Minute.SelectedIndex = defaultMinutes % 60;
    // Example: 30 shows as seconds; 180 shows as 180/60 = 3 minutes.
    foreach (int duration in AlarmDurations) row.Duration.Items.Add(duration < 60 ? duration + L("秒", " sec") : duration / 60 + L("分", " min"));
    // A preset duration that is not in AlarmDurations gives index -1, which leaves the combo with
    // no selection.
    row.Duration.SelectedIndex = Array.IndexOf(AlarmDurations, preset.Duration);

    var panel = new StackPanel();
    var group = new Border { Child = panel, Margin = new Thickness(0, 5, 0, 0), Padding = new Thickness(6), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4) };
    group.SetResourceReference(Border.BorderBrushProperty, SettingsBorderBrushKey);
    panel.Children.Add(new TextBlock { Text = L("アラーム ", "Alarm ") + (slot + 1), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
    var time = new WrapPanel();
    AddAlarmField(time, L("繰り返し", "Repeat"), row.Repeat);
    AddAlarmField(time, L("時", "Hour"), row.Hour);
    AddAlarmField(time, L("分", "Minute"), row.Minute);
    panel.Children.Add(time);

    var behavior = new WrapPanel();
    // Blink is set after the initializer; its index follows the preset's Blink value.
    row.Blink = new ComboBox { ItemsSource = new[] { L("点滅なし", "No blinking"), L("ゆっくり点滅", "Slow blinking"), L("早い点滅", "Fast blinking") }, SelectedIndex = preset.Blink, MinWidth = 140 };
    AddAlarmField(behavior, L("再生時間", "Playback time"), row.Duration);
    AddAlarmField(behavior, L("時刻の点滅", "Time blinking"), row.Blink);
    panel.Children.Add(behavior);

    var weekdays = new WrapPanel { Margin = new Thickness(0, 3, 0, 0) };
    string[] dayNames = { L("月", "Mon"), L("火", "Tue"), L("水", "Wed"), L("木", "Thu"), L("金", "Fri"), L("土", "Sat"), L("日", "Sun") };
    for (int index = 0; index < dayNames.Length; index++) {
      // Boxes are laid out Monday first, but each is stored at its DayOfWeek index: Monday goes to
      // 1 and Sunday wraps to 0, so the array index equals the mask bit.
      int weekday = (index + 1) % 7;
      var check = new CheckBox { Content = dayNames[index], Margin = new Thickness(0, 0, 10, 3), IsChecked = (preset.Weekdays & (1 << weekday)) != 0 };
      row.Weekdays[weekday] = check;
      weekdays.Children.Add(check);
    }
    // The weekday row shows for Daily only.
    Action updateWeekdaysVisibility = () => weekdays.Visibility = row.Repeat.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
    row.Repeat.SelectionChanged += delegate { updateWeekdaysVisibility(); };
    updateWeekdaysVisibility();
    panel.Children.Add(weekdays);

    var sound = new DockPanel { Margin = new Thickness(0, 5, 0, 0) };
    var label = new Label { Content = L("アラーム音", "Alarm sound"), Target = row.Sound, Padding = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
    DockPanel.SetDock(label, Dock.Top);
    Button preview = new Button { Content = L("試聴", "Preview"), MinWidth = 64, MinHeight = 28, Padding = new Thickness(6, 3, 6, 3), Margin = new Thickness(8, 0, 0, 0) };
    // Preview plays the row's selected sound; pressing again stops it.
    preview.Click += delegate { ToggleAlarmPreview(preview, row.Sound); };
    DockPanel.SetDock(preview, Dock.Right);
    sound.Children.Add(label);
    sound.Children.Add(preview);
    sound.Children.Add(row.Sound);
    PopulateAlarmSoundChoices(row.Sound, preset.AudioName);
    // Reopening the list rereads the folder to pick up added or removed files, keeping the current
    // name selected if it still exists.
    row.Sound.DropDownOpened += delegate { PopulateAlarmSoundChoices(row.Sound, row.Sound.SelectedIndex <= 0 ? "" : (string)row.Sound.SelectedItem); };
    row.Sound.SelectionChanged += delegate {
      if (row.Sound.SelectedIndex <= 0) return;
      string requested = (string)row.Sound.SelectedItem;
      // If the chosen file has disappeared, repopulating falls back to the system-sound entry at
      // index 0.
      if (FindAlarmSound(GetAlarmSoundFiles() ?? new string[0], requested) < 0)
        PopulateAlarmSoundChoices(row.Sound, requested);
    };
    panel.Children.Add(sound);
    parent.Children.Add(group);
    return row;
  }

  /// <summary>
  /// Puts a caption Label targeting the control beside it in a horizontal field, so the label's
  /// access key moves focus to the control.
  /// </summary>
  private static void AddAlarmField(Panel panel, string title, Control control) {
    control.MinHeight = 26;
    var field = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 9, 4) };
    field.Children.Add(new Label { Content = title, Target = control, Padding = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center });
    field.Children.Add(control);
    panel.Children.Add(field);
  }

  /// <summary>
  /// Example: hour index 7 and minute index 30 give 450.
  /// </summary>
  private static int GetAlarmMinutes(AlarmEditorRow row) { return row.Hour.SelectedIndex * 60 + row.Minute.SelectedIndex; }
  /// <summary>
  /// Sets bit n for each checked box at index n, which is a DayOfWeek value. Example: Monday and
  /// Friday give bits 1 and 5, which is 34.
  /// </summary>
  private static int GetAlarmWeekdays(AlarmEditorRow row) {
    int result = 0;
    for (int index = 0; index < row.Weekdays.Length; index++)
      if (row.Weekdays[index].IsChecked == true) result |= 1 << index;
    return result;
  }

  /// <summary>
  /// True when the date's DayOfWeek bit is set in the mask.
  /// </summary>
  private static bool IncludesAlarmWeekday(int weekdays, DateTime date) { return (weekdays & (1 << (int)date.DayOfWeek)) != 0; }

  /// <summary>
  /// Returns the full paths of the .mp3, .wav and .wma files, sorted case-insensitively. A missing
  /// folder gives an empty array, while other I/O, access or security failures give null, so
  /// callers use a null fallback.
  /// </summary>
  private static string[] GetAlarmSoundFiles(string folder = null) {
    try {
      string[] files = Array.FindAll(Directory.GetFiles(folder ?? AlarmSoundsFolder), file => {
        string extension = Path.GetExtension(file);
        return extension.Equals(".mp3", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals(".wav", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals(".wma", StringComparison.OrdinalIgnoreCase);
      });
      Array.Sort(files, StringComparer.OrdinalIgnoreCase);
      return files;
    } catch (DirectoryNotFoundException) {
      return new string[0];
    } catch (IOException) {
      return null;
    } catch (UnauthorizedAccessException) {
      return null;
    } catch (SecurityException) {
      return null;
    }
  }

  /// <summary>
  /// Takes the text after the last slash or backslash. With no separator, LastIndexOfAny gives -1
  /// and the whole string is returned. Example: C:\a\b.mp3 gives b.mp3.
  /// </summary>
  private static string AlarmFileName(string path) { return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1); }
  /// <summary>
  /// Matches file names case-insensitively and returns -1 when nothing matches.
  /// </summary>
  private static int FindAlarmSound(string[] files, string preferred) { return Array.FindIndex(files, file => AlarmFileName(file).Equals(preferred, StringComparison.OrdinalIgnoreCase)); }

  private static void PopulateAlarmSoundChoices(ComboBox picker, string preferred) {
    string[] files = GetAlarmSoundFiles() ?? new string[0];
    var choices = new List<string> { L("Windows標準音", "Windows system sound") };
    choices.AddRange(Array.ConvertAll(files, AlarmFileName));
    picker.IsEnabled = true; picker.ItemsSource = choices;
    // Files sit one place after the system-sound entry, so a match at index k selects k+1. No
    // match gives -1+1 = 0, which selects the system sound.
    picker.SelectedIndex = Math.Max(0, FindAlarmSound(files, preferred) + 1);
  }

  /// <summary>
  /// Reads the scheduler flag from the prefix, then parses up to three lines into the slots. A line
  /// is accepted only with 4, 5, 7 or 8 fields, a repeat of 0 to 2, minutes from 0 to 1439, a
  /// listed duration and decodable audio text. Any other line, including a missing one, gives a
  /// disabled 07:00 default.
  /// </summary>
  private void LoadAlarms(string saved) {
    useAlarmScheduler = saved != null && saved.StartsWith(ScheduledAlarmPrefix, StringComparison.Ordinal);
    if (useAlarmScheduler) saved = saved.Substring(ScheduledAlarmPrefix.Length);
    string[] lines = (saved ?? "").Split('\n');
    for (int index = 0; index < alarms.Length; index++) {
      string[] fields = index < lines.Length ? lines[index].Split('|') : new string[0];
      int repeat;
      int minutes;
      int duration;
      string audioText;
      if ((fields.Length == 4 || fields.Length == 5 || fields.Length == 7 || fields.Length == 8) &&
          int.TryParse(fields[0], out repeat) && repeat >= 0 && repeat <= 2 &&
          int.TryParse(fields[1], out minutes) && minutes >= 0 && minutes < 1440 &&
          int.TryParse(fields[2], out duration) && Array.IndexOf(AlarmDurations, duration) >= 0 &&
          TryDecodeText(fields[3], out audioText, 32767)) {
        int weekdays = AllAlarmWeekdays;
        DateTime lastDate = DateTime.MinValue;
        // Weekday mask and last date are read only from lines with at least 7 fields. A mask
        // outside 0..127 is ignored, as is a zero mask on a Daily alarm; an unparsable date leaves
        // DateTime.MinValue.
        if (fields.Length >= 7) {
          int storedWeekdays;
          if (int.TryParse(fields[5], out storedWeekdays) && storedWeekdays >= 0 && storedWeekdays <= AllAlarmWeekdays &&
              (storedWeekdays != 0 || repeat != 1)) weekdays = storedWeekdays;
          DateTime.TryParseExact(fields[6], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDate);
        }
        int blink;
        // Blink is read only from 8-field lines and must be 0 to 2, otherwise it is 0.
        if (fields.Length < 8 || !int.TryParse(fields[7], out blink) || blink < 0 || blink > 2) blink = 0;
        // Only the file name part of the stored audio text is kept.
        alarms[index] = new AlarmPreset((AlarmRepeat)repeat, minutes, duration, AlarmFileName(audioText), weekdays, lastDate, blink);
      }
      else alarms[index] = new AlarmPreset(AlarmRepeat.Disabled, 7 * 60, 10, "", AllAlarmWeekdays, default(DateTime), 0);
      alarmLastDates[index] = DateTime.MinValue;
    }
  }

  /// <summary>
  /// LoadAlarms clears every per-slot date, so the dates are restored for slots whose minutes and
  /// repeat mode are unchanged.
  /// </summary>
  private void ReloadScheduledAlarmSettings() {
    AlarmPreset[] previous = (AlarmPreset[])alarms.Clone();
    DateTime[] previousDates = (DateTime[])alarmLastDates.Clone();
    LoadAlarms(ReadStoredSettings(AlarmSettingsValue));
    for (int index = 0; index < alarms.Length; index++) {
      if (alarms[index].Minutes == previous[index].Minutes && alarms[index].Repeat == previous[index].Repeat)
        alarmLastDates[index] = previousDates[index];
      // A slot that changed from Once to Disabled at the same minutes counts as fired, and the
      // editor is told, but only once the editor has been built.
      if (oneTimeAlarmConsumed != null && previous[index].Repeat == AlarmRepeat.Once && alarms[index].Repeat == AlarmRepeat.Disabled && previous[index].Minutes == alarms[index].Minutes)
        oneTimeAlarmConsumed(index);
    }
  }

  /// <summary>
  /// Starts at today plus the given minutes and steps one day at a time until the time is strictly
  /// after now and falls on a day in the mask. The mask must have at least one of bits 0 to 6 set,
  /// or the loop never ends. Example: now Monday 08:00, minutes 450, mask 8 (Wednesday) gives
  /// Monday 07:30, then Tuesday 07:30, then Wednesday 07:30.
  /// </summary>
  private static DateTime NextAlarmTime(DateTime now, int minutes, int weekdays = AllAlarmWeekdays) {
    DateTime value = now.Date.AddMinutes(minutes);
    for (; value <= now || !IncludesAlarmWeekday(weekdays, value); value = value.AddDays(1)) { }
    return value;
  }

  /// <summary>
  /// Deletes the named task, ignoring FileNotFoundException and a COMException with the one error
  /// code checked; any other COMException is rethrown.
  /// </summary>
  private static void DeleteAlarmTaskIfPresent(dynamic folder, string name) {
    try { folder.DeleteTask(name, 0); }
    catch (FileNotFoundException) { }
    catch (COMException exception) { if (exception.ErrorCode != unchecked((int)0x80070002)) throw; }
  }
}
