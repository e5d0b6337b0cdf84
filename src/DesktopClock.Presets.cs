/*
 * Exports the clock's settings to a preset file chosen in a save dialog, imports one picked from
 * the local preset folder, and stores the result in the registry. ApplyImportedSettings picks a
 * parser by the first line, and each parser reduces its input to one or two pipe-separated profile
 * strings joined by a newline. ReadProfileExport splits a sectioned file into an analog and a
 * digital list of labelled lines. ReadEditableSettings turns name = value lines into stored values
 * through ParseEditableValue, and FormatEditableValue maps stored values back to labels. Every
 * profile passes IsValidImportedSettings before ApplyProfiles runs, so a rejected file changes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WpfButton = System.Windows.Controls.Button;
using WpfMessageBox = System.Windows.MessageBox;
using WpfSaveFileDialog = Microsoft.Win32.SaveFileDialog;
using WpfListBox = System.Windows.Controls.ListBox;

internal sealed partial class DesktopClock : Window
{
    /// <summary>
    /// Asks for a target path, then writes ExportSettingsText to it. Cancelling or closing the
    /// dialog returns without writing, and write failures are reported through
    /// ShowSettingsError(false) rather than thrown.
    /// </summary>
    private void ExportSettings()
    {
        WpfSaveFileDialog dialog = new WpfSaveFileDialog();
        dialog.Filter = SettingsFilter;
        dialog.DefaultExt = ".clocksettings";
        dialog.AddExtension = true;
        dialog.FileName = "DesktopClock";
        dialog.OverwritePrompt = true;
        // The dialog starts in the preset folder only when that folder exists or could be created;
        // otherwise it keeps its default location.
        if (EnsureLocalFolder(PresetFolder)) dialog.InitialDirectory = PresetFolder;
        if (dialog.ShowDialog(SettingsOwner) != true) return;
        try
        {
            // UTF8Encoding(true) writes a byte order mark, so readers that detect encodings see
            // UTF-8 and the Japanese labels survive.
            File.WriteAllText(
                dialog.FileName, ExportSettingsText(),
                new UTF8Encoding(true));
        }
        catch (IOException) { ShowSettingsError(false); }
        catch (UnauthorizedAccessException) { ShowSettingsError(false); }
    }

    /// <summary>
    /// Directory.CreateDirectory does nothing when the folder already exists, so this returns true
    /// both for a new and an existing folder and false only when creation or access fails.
    /// </summary>
    private static bool EnsureLocalFolder(string folder)
    {
        try { Directory.CreateDirectory(folder); return true; }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        catch (System.Security.SecurityException) { return false; }
    }

    /// <summary>
    /// Lists preset files in the top level of the folder only, sorted case-insensitively, so the
    /// picker's order and the returned indexes stay stable between calls.
    /// </summary>
    private static string[] GetPresetFiles(string folder = null)
    {
        if (folder == null) folder = PresetFolder;
        string[] files = Array.FindAll(Directory.GetFiles(folder, "*.clocksettings",
            SearchOption.TopDirectoryOnly), delegate(string file) {
            // The extension is compared again exactly, ignoring case, and reparse points such as
            // links and junctions are dropped so only plain files in the folder are offered.
            return string.Equals(Path.GetExtension(file), ".clocksettings",
                StringComparison.OrdinalIgnoreCase) &&
                (File.GetAttributes(file) & FileAttributes.ReparsePoint) == 0;
        });
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);
        return files;
    }

    /// <summary>
    /// Runs the whole import: ensure the folder, list presets, let the user choose, read at most
    /// 16384 bytes, apply, then save. Any I/O, access or security failure along the way ends in the
    /// import error message.
    /// </summary>
    private void ImportSettings()
    {
        if (!EnsureLocalFolder(PresetFolder))
        {
            WpfMessageBox.Show(SettingsOwner,
                L("Presets フォルダーを作成または開けませんでした。", "Could not create or open the Presets folder."),
                Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
        }
        try
        {
            string[] files = GetPresetFiles(null);
            if (files.Length == 0)
            {
                WpfMessageBox.Show(SettingsOwner,
                    L("Presets フォルダーに .clocksettings ファイルを入れてください。", "Put a .clocksettings file in the Presets folder."),
                    Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // A negative index means the user cancelled, which ends the import silently.
            int index = ChoosePresetFile(files);
            if (index < 0) return;
            string file = files[index];
            // The attribute is checked again right before opening, because the file can change
            // between listing and reading.
            if ((File.GetAttributes(file) & FileAttributes.ReparsePoint) != 0)
            {
                ShowSettingsError(true);
                return;
            }
            string text;
            // A file longer than 16384 bytes is not read; the empty text has no known header, so
            // ApplyImportedSettings returns false and the import error is shown. StreamReader
            // detects a byte order mark and otherwise reads UTF-8.
            using (FileStream stream = File.OpenRead(file))
            using (StreamReader reader = new StreamReader(stream))
                text = stream.Length <= 16384 ? reader.ReadToEnd() : "";
            // Settings are saved to the registry only after a successful apply.
            if (ApplyImportedSettings(text, false)) SaveSettings();
            else ShowSettingsError(true);
        }
        catch (IOException) { ShowSettingsError(true); }
        catch (UnauthorizedAccessException) { ShowSettingsError(true); }
        catch (System.Security.SecurityException) { ShowSettingsError(true); }
    }

    /// <summary>
    /// Builds a modal picker window in code and returns the chosen index into files, or -1 when the
    /// dialog is cancelled or closed. The list shows only file names, in the same order as files,
    /// so SelectedIndex maps straight back to a full path.
    /// </summary>
    private int ChoosePresetFile(string[] files)
    {
        Window dialog = new Window();
        dialog.Owner = SettingsOwner;
        dialog.Title = L("Presets から設定を読み込む", "Import settings from Presets");
        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        dialog.Width = 420;
        dialog.Height = 300;
        dialog.MinWidth = 280;
        dialog.MinHeight = 220;
        dialog.ShowInTaskbar = false;
        DockPanel layout = new DockPanel();
        layout.Margin = new Thickness(14);
        TextBlock prompt = new TextBlock();
        prompt.Text = L("読み込む設定ファイルを選んでください。", "Choose the preset to import.");
        prompt.Margin = new Thickness(0, 0, 0, 8);
        prompt.TextWrapping = TextWrapping.Wrap;
        DockPanel.SetDock(prompt, Dock.Top);
        layout.Children.Add(prompt);
        StackPanel buttons = new StackPanel();
        buttons.Orientation = Orientation.Horizontal;
        buttons.HorizontalAlignment = HorizontalAlignment.Right;
        buttons.Margin = new Thickness(0, 9, 0, 0);
        WpfButton importButton = new WpfButton();
        importButton.Content = L("読み込む", "Import");
        importButton.MinWidth = 80;
        importButton.IsDefault = true;
        // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
        importButton.Click += delegate { dialog.DialogResult = true; };
        buttons.Children.Add(importButton);
        WpfButton cancelButton = new WpfButton();
        cancelButton.Content = L("キャンセル", "Cancel");
        cancelButton.MinWidth = 82;
        // IsCancel lets Escape or this button close the dialog with a false result, so no click
        // handler is needed.
        cancelButton.IsCancel = true;
        cancelButton.Margin = new Thickness(8, 0, 0, 0);
        buttons.Children.Add(cancelButton);
        DockPanel.SetDock(buttons, Dock.Bottom);
        layout.Children.Add(buttons);
        WpfListBox picker = new WpfListBox();
        picker.ItemsSource = Array.ConvertAll(files, delegate(string file) { return Path.GetFileName(file); });
        // The first file is preselected, so pressing Enter on the default button imports it
        // without further clicks.
        picker.SelectedIndex = 0;
        // Double-clicking accepts only when an item is selected, so a double-click on empty space
        // leaves the dialog open.
        picker.MouseDoubleClick += delegate { if (picker.SelectedIndex >= 0) dialog.DialogResult = true; };
        layout.Children.Add(picker);
        dialog.Content = layout;
        // Focus goes to the list once loaded, so arrow keys move the selection at once.
        dialog.Loaded += delegate { picker.Focus(); };
        return dialog.ShowDialog() == true ? picker.SelectedIndex : -1;
    }

    private void ShowSettingsError(bool importing)
    {
        string message = importing
            ? L("設定を読み込めませんでした。", "Could not import the settings.")
            : L("設定を書き出せませんでした。", "Could not export the settings.");
        WpfMessageBox.Show(SettingsOwner, message, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    /// <summary>
    /// Registry.SetValue creates the key when it is missing. Security, access and I/O failures
    /// return false instead of throwing.
    /// </summary>
    private static bool WriteStoredSettings(string name, string value)
    {
        try
        {
            Registry.SetValue(SettingsKey, name, value);
            return true;
        }
        catch (System.Security.SecurityException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        catch (IOException) { return false; }
    }

    private void SaveSettings()
    {
        // Stores both profiles under the LastSettings2 value; a failed write is not reported.
        WriteStoredSettings("LastSettings2", SerializeProfiles(true, true));
    }

    /// <summary>
    /// Reads a file whose first line is the profile export header and contains the global, analog
    /// and digital sections, each exactly once. Blank and # lines are skipped. Returns the analog
    /// and digital profile strings joined by a newline, or null on any structural or value error.
    /// </summary>
    private static string ReadProfileExport(string[] lines)
    {
        Dictionary<string, List<string>> sections =
            new Dictionary<string, List<string>>(StringComparer.Ordinal);
        List<string> current = null;
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
            if (line == GlobalSection || line == AnalogSection || line == DigitalSection)
            {
                // A repeated section header rejects the file instead of merging the two sections.
                if (sections.ContainsKey(line)) return null;
                current = new List<string>();
                sections.Add(line, current);
                continue;
            }
            // A setting line before any section header has nowhere to go, so the file is rejected.
            if (current == null) return null;
            current.Add(line);
        }
        if (sections.Count != 3) return null;
        // Each mode is rebuilt as an editable-settings text with its own header so
        // ReadEditableSettings can parse it: global lines first, then that mode's section.
        List<string> analog = new List<string>();
        analog.Add(EditableSettingsHeader);
        List<string> digital = new List<string>();
        digital.Add(EditableSettingsHeader);
        analog.AddRange(sections[GlobalSection]);
        digital.AddRange(sections[GlobalSection]);
        analog.AddRange(sections[AnalogSection]);
        digital.AddRange(sections[DigitalSection]);
        // Keys listed in AnalogExportFields are copied from the analog section into the digital
        // profile, and keys in DigitalExportFields go the other way. If a section also sets a
        // copied key itself, ReadEditableSettings sees a duplicate and the import fails.
        CopyModeKeys(sections[AnalogSection], digital, AnalogExportFields);
        CopyModeKeys(sections[DigitalSection], analog, DigitalExportFields);
        string analogProfile = ReadEditableSettings(analog.ToArray());
        string digitalProfile = ReadEditableSettings(digital.ToArray());
        return analogProfile == null || digitalProfile == null ? null : analogProfile + "\n" + digitalProfile;
    }

    /// <summary>
    /// Copies each name = value line whose name, matched exactly against EditableSettingNames, has
    /// its field index in fields. Lines without = are skipped.
    /// </summary>
    private static void CopyModeKeys(List<string> from, List<string> to, int[] fields)
    {
        foreach (string line in from)
        {
            int equals = line.IndexOf('=');
            if (equals < 0) continue;
            string name = line.Substring(0, equals).TrimEnd();
            if (Array.IndexOf(fields, Array.IndexOf(EditableSettingNames, name)) >= 0)
                to.Add(line);
        }
    }

    /// <summary>
    /// Returns the hint text of accepted values for one field index; any field not listed takes the
    /// on/off hint.
    /// </summary>
    private static string EditableSettingOptions(int field)
    {
        switch (field)
        {
            case 0: return "アナログ / デジタル";
            case 1: return string.Join(" / ", Array.ConvertAll(DateSizes,
                delegate(int size) { return size.ToString(CultureInfo.InvariantCulture); })) +
                "（ptは書かない）";
            case 2: return string.Join(" / ", Array.ConvertAll(TimeSizes,
                delegate(int size) { return size.ToString(CultureInfo.InvariantCulture); })) +
                "（ptは書かない）";
            case 3: return string.Join(" / ", BackgroundValues);
            case 6:
            case 27:
            case 28:
                return "#RRGGBB（例 #FFFFFF）";
            case 7: case 8: case 9: case 10: case 11: case 18: case 37:
                return "自動 / #RRGGBB（例 #FFFFFF）";
            case 15: return "12 / 24";
            case 17: return string.Join(" / ", DateFormatValues);
            case 25: return string.Join(" / ", FrameStyleValues);
            case 30: return string.Join(" / ", GradientDirectionValues);
            case 31: return "0%〜95%（5%刻み。例 35%）";
            case 35: return string.Join(" / ", DialMarkerValues);
            case 36: return "円 / 四角";
            case 41: return string.Join(" / ", ImageFitValues);
            case 42: return "0%〜100%（10%刻み。0%で元の明るさ）";
            case 44: return "30文字以内のテキスト（空欄で非表示）";
            case 49:
            case 50: return "0%〜100%（10%刻み。0%で不透明、100%で非表示）";
            case 53: return string.Join(" / ", FullscreenPlacementValues);
            case 47: return "8pt刻み。大きい方の文字サイズのマイナス1倍〜プラス4倍（ptは書かない。例 8）";
            case 22:
            case 48:
                return "既定 / Windowsにインストール済みのフォント名（例 Consolas）";
            default: return "オン / オフ";
        }
    }
    /// <summary>
    /// Turns a stored value into the label used in the editable text, the inverse of
    /// ParseEditableValue. Fields 0, 12, 15 and 35 read the current instance state instead of
    /// value. Indexed lists expect value to be a valid index, so only values that passed validation
    /// should reach them.
    /// </summary>
    private string FormatEditableValue(int field, string value)
    {
        string text;
        switch (field)
        {
            case 0: return digital ? "デジタル" : "アナログ";
            case 3: return BackgroundValues[int.Parse(value, CultureInfo.InvariantCulture)];
            case 6: case 7: case 8: case 9: case 10: case 11: case 18:
            case 27: case 28: case 37:
                // Colors are stored without #, and an empty value means automatic, e.g. FFFFFF
                // becomes #FFFFFF.
                return value.Length == 0 ? AutomaticValue : "#" + value;
            case 12: return linkDigitalColors ? "オン" : "オフ";
            case 15: return twelveHour ? "12" : "24";
            case 16: case 19: case 20: case 21: case 23: case 24: case 26: case 32:
            case 33: case 34: case 38: case 39: case 40: case 43: case 45: case 46:
            case 51: case 52:
                return value == bool.TrueString ? "オン" : "オフ";
            case 17: return DateFormatValues[int.Parse(value, CultureInfo.InvariantCulture)];
            case 25: return FrameStyleValues[int.Parse(value, CultureInfo.InvariantCulture)];
            case 30: return GradientDirectionValues[int.Parse(value, CultureInfo.InvariantCulture)];
            case 31: case 42: case 49: case 50:
                return value + "%";
            case 35: return DialMarkerValues[dialMarkerStyle];
            case 53: return FullscreenPlacementValues[int.Parse(value, CultureInfo.InvariantCulture)];
            case 41: return ImageFitValues[int.Parse(value, CultureInfo.InvariantCulture)];
            case 36: return value == bool.TrueString ? "四角" : "円";
            case 44:
                // Free text is stored encoded and decoded here with a 30-character limit; text
                // that does not decode is shown as empty.
                return TryDecodeText(value, out text, 30) ? text : "";
            case 22: case 48:
                // Font names decode with a 255-character limit, and an empty or undecodable name
                // is shown as the default label.
                return TryDecodeText(value, out text, 255) && text.Length > 0 ? text : DefaultValue;
            default: return value;
        }
    }
    /// <summary>
    /// Turns one label into its stored form, or null when the label is not accepted. List lookups
    /// return -1 for unknown labels instead of null, and IsValidImportedSettings rejects that -1
    /// later.
    /// </summary>
    private static string ParseEditableValue(int field, string value)
    {
        switch (field)
        {
            case 0: return value == "デジタル" ? bool.TrueString : value == "アナログ" ? bool.FalseString : null;
            case 3: return Array.IndexOf(BackgroundValues, value).ToString(CultureInfo.InvariantCulture);
            case 6: case 7: case 8: case 9: case 10: case 11: case 18:
            case 27: case 28: case 37:
                // Fields 6, 27 and 28 always need a #RRGGBB color; the others also accept the
                // automatic label, stored as an empty string.
                if (field == 6 || field == 27 || field == 28 || value != AutomaticValue)
                    return value.StartsWith("#", StringComparison.Ordinal) && DecodeColor(value.Substring(1)).HasValue ? value.Substring(1) : null;
                return "";
            // On is stored as the linked: prefix with no color, off as empty;
            // IsValidImportedSettings strips the prefix before checking the color.
            case 12: return value == "オン" ? "linked:" : value == "オフ" ? "" : null;
            case 15: return value == "12" ? bool.TrueString : value == "24" ? bool.FalseString : null;
            case 16: case 19: case 20: case 21: case 23: case 24: case 26: case 32:
            case 33: case 34: case 38: case 39: case 40: case 43: case 45: case 46:
            case 51: case 52:
                return value == "オン" ? bool.TrueString : value == "オフ" ? bool.FalseString : null;
            // One extra label is accepted and maps to format 0 alongside the listed names.
            case 17: return value == "日本語（曜日付き）" ? "0" :
                Array.IndexOf(DateFormatValues, value).ToString(CultureInfo.InvariantCulture);
            case 25: return Array.IndexOf(FrameStyleValues, value).ToString(CultureInfo.InvariantCulture);
            case 30: return Array.IndexOf(GradientDirectionValues, value).ToString(CultureInfo.InvariantCulture);
            case 31: case 42: case 49: case 50:
                // A trailing % and the spaces before it are removed, e.g. "35 %" gives 35; range
                // and step are checked later by IsValidImportedSettings.
                return value.EndsWith("%", StringComparison.Ordinal)
                    ? value.Substring(0, value.Length - 1).TrimEnd() : value;
            case 35: return Array.IndexOf(DialMarkerValues, value).ToString(CultureInfo.InvariantCulture);
            case 41: return Array.IndexOf(ImageFitValues, value).ToString(CultureInfo.InvariantCulture);
            case 53:
                return Array.IndexOf(FullscreenPlacementValues, value).ToString(CultureInfo.InvariantCulture);
            case 36: return value == "四角" ? bool.TrueString : value == "円" ? bool.FalseString : null;
            case 44:
                // Text is limited to 30 characters and stored as Base64 of its UTF-8 bytes.
                return value.Length <= 30 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) : null;
            case 22: case 48:
                // The default label is stored as empty; any other font name is stored as Base64 of
                // its UTF-8 bytes.
                return value == DefaultValue ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            default: return value;
        }
    }
    /// <summary>
    /// Parses name = value lines after the header into one pipe-separated profile. Any line without
    /// a name, with an unknown or repeated name, or with an unaccepted value returns null.
    /// </summary>
    private static string ReadEditableSettings(string[] lines)
    {
        string[] values = new string[EditableSettingNames.Length];
        for (int line = 1; line < lines.Length; line++)
        {
            string text = lines[line].Trim();
            if (text.Length == 0 || text.StartsWith("#", StringComparison.Ordinal)) continue;
            int equals = text.IndexOf('=');
            if (equals <= 0) return null;
            string name = text.Substring(0, equals).TrimEnd();
            // Older names map to their current fields, and one retired name is skipped entirely.
            if (name == "日付と時計のフォント") name = "日付のフォント";
            if (name == "日付と時刻のサイズを連動") continue;
            if (name == "全画面の配置") name = "時計の配置";
            int field = Array.IndexOf(EditableSettingNames, name);
            if (name.Length == 0 || field < 0 || values[field] != null) return null;
            string value = text.Substring(equals + 1).Trim();
            bool blankText = field == 22 || field == 44 || field == 48;
            // One trailing comma is dropped from every value except the free-text fields 22, 44
            // and 48, where a comma may belong to the text, e.g. "48," becomes 48.
            bool nextLine = !value.EndsWith(",", StringComparison.Ordinal);
            if (!(blankText || nextLine)) value = value.Substring(0, value.Length - 1).TrimEnd();
            values[field] = ParseEditableValue(field, value);
            if (values[field] == null) return null;
        }
        // Every named field from 0 to 22 must be present; fields with an empty name stay null, and
        // string.Join writes null elements as empty strings.
        for (int field = 0; field < 23; field++)
            if (EditableSettingNames[field].Length > 0 && values[field] == null) return null;
        // Fields 23 and above are optional and get their defaults here when missing.
        values[23] = values[23] ?? bool.FalseString;
        values[24] = values[24] ?? bool.FalseString;
        values[25] = values[25] ?? "0";
        values[26] = values[26] ?? bool.FalseString;
        values[27] = values[27] ?? EncodeColor(DefaultBackground);
        values[28] = values[28] ?? EncodeColor(DefaultGradientEnd);
        values[30] = values[30] ?? DefaultGradientDirection.ToString(CultureInfo.InvariantCulture);
        values[31] = values[31] ?? "0";
        values[32] = values[32] ?? bool.FalseString;
        values[33] = values[33] ?? bool.FalseString;
        values[34] = values[34] ?? bool.FalseString;
        values[35] = values[35] ?? "0";
        values[36] = values[36] ?? bool.FalseString;
        values[37] = values[37] ?? "";
        values[38] = values[38] ?? bool.FalseString;
        values[39] = values[39] ?? bool.FalseString;
        values[40] = values[40] ?? bool.FalseString;
        values[41] = values[41] ?? "0";
        values[42] = values[42] ?? "60";
        values[43] = values[43] ?? bool.FalseString;
        values[44] = values[44] ?? "";
        values[45] = values[45] ?? bool.FalseString;
        values[46] = values[46] ?? bool.FalseString;
        values[47] = values[47] ?? "8";
        // The second font follows field 22, which the loop above has made sure is set.
        values[48] = values[48] ?? values[22];
        values[49] = values[49] ?? "0";
        values[50] = values[50] ?? "0";
        // Fields 51 and 52 follow 39 and 40, which have already received their defaults above, so
        // this order matters.
        values[51] = values[51] ?? values[39];
        values[52] = values[52] ?? values[40];
        values[53] = values[53] ?? "4";
        // Fields 13 and 14 always copy field 12, so the linked setting is written to all three.
        values[13] = values[14] = values[12];
        return string.Join("|", values);
    }
    /// <summary>
    /// Accepts whole numbers from 0 to MaxGradientOffset in steps of 5, e.g. 35 passes but 37
    /// fails.
    /// </summary>
    private static bool TryParseGradientOffset(string value, out int offset)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out offset) &&
            offset >= 0 && offset <= MaxGradientOffset && offset % GradientOffsetStep == 0;
    }
    /// <summary>
    /// Accepts only an index into DialMarkerValues.
    /// </summary>
    private static bool TryParseDialMarkerStyle(string value, out int style)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out style) &&
            style >= 0 && style < DialMarkerValues.Length;
    }
    /// <summary>
    /// Picks a parser from the first line, validates every resulting profile, and only then applies
    /// them and updates the window mode. Text over 262144 characters, an unknown header or any
    /// failed step returns false before anything is applied.
    /// </summary>
    private bool ApplyImportedSettings(string text, bool allowLocalImage = false)
    {
        if (text == null || text.Length > 262144) return false;
        // Trailing line breaks are trimmed before splitting, and each line's own \r is trimmed
        // later, so both Windows and Unix line endings give the same line count.
        string[] lines = text.TrimEnd('\r', '\n').Split('\n');
        string header = lines[0].TrimEnd('\r');
        string normalized;
        // The favourite format is accepted only when allowLocalImage is true and has exactly two
        // profile lines, optionally after one name: line; ImportSettings always passes false.
        if (header == ProfileExportHeader) normalized = ReadProfileExport(lines);
        else if (header == ProfileFavoriteHeader && allowLocalImage == true &&
            (lines.Length == 3 || (lines.Length == 4 && lines[1].StartsWith("name:", StringComparison.Ordinal))))
            normalized = lines[lines.Length - 2].TrimEnd('\r') + "\n" +
                lines[lines.Length - 1].TrimEnd('\r');
        else if (header == EditableSettingsHeader) normalized = ReadEditableSettings(lines);
        else if (header == SettingsHeader && lines.Length == 2) normalized = lines[1].TrimEnd('\r');
        else return false;
        if (normalized == null) return false;
        // The editable-settings format yields one profile and the other formats yield one or two;
        // each one is checked before ApplyProfiles runs.
        string[] profiles = normalized.Split('\n');
        foreach (string saved in profiles)
            if (!IsValidImportedSettings(saved, allowLocalImage)) return false;
        if (!ApplyProfiles(normalized, false)) return false;
        // A window in both compact and wallpaper mode leaves wallpaper mode first, before the
        // fullscreen request and the digital or analog choice are applied.
        if (compactMode && wallpaperMode) ExitWallpaper();
        ApplyRequestedFullscreen();
        SetDigital(digital);
        return true;
    }
    /// <summary>
    /// Checks one pipe-separated profile. Only the listed field counts are accepted, fields 4 and 5
    /// must be empty, and each later field is checked only when the profile is long enough to
    /// contain it.
    /// </summary>
    private static bool IsValidImportedSettings(string saved, bool allowLocalImage)
    {
        string[] values = saved.Split('|');
        if ((values.Length != 22 && values.Length != 23 && values.Length != 27 &&
            values.Length != 30 && values.Length != 31 && values.Length != 32 &&
            values.Length != 33 && values.Length != 35 && values.Length != 36 &&
            values.Length != 37 && values.Length != 38 && values.Length != 39 &&
            values.Length != 41 && values.Length != 42 && values.Length != 43 &&
            values.Length != 45 && values.Length != 46 && values.Length != 48 &&
            values.Length != 53 && values.Length != 54) || values[4] != "" || values[5] != "")
            return false;
        int number;
        string decoded;
        // From 23 fields on, field 22 must decode as text of at most 255 characters.
        if (values.Length >= 23 && !TryDecodeText(values[22], out decoded, 255)) return false;
        bool flag;
        foreach (int field in new int[] { 0, 15, 16, 19, 20, 21 })
            if (!bool.TryParse(values[field], out flag)) return false;
        if (values.Length >= 27)
            if (!bool.TryParse(values[23], out flag) ||
                !bool.TryParse(values[24], out flag) ||
                !int.TryParse(values[25], out number) ||
                number < 0 || number >= FrameStyleValues.Length ||
                !bool.TryParse(values[26], out flag))
                return false;
        // Field 29 must be empty unless allowLocalImage is true. Fields 42, 49 and 50 run 0 to 100
        // in steps of 10, and field 47 runs -160 to 640 in steps of 8, e.g. -8 passes but 12
        // fails. Field 45 may not be true while field 23 is true.
        if ((values.Length >= 30 && (DecodeColor(values[27]) == null ||
            DecodeColor(values[28]) == null || values[29] != "" && !allowLocalImage)) ||
            (values.Length >= 31 && (!int.TryParse(values[30], out number) || number < 0 || number >= GradientEnds.Length)) ||
            (values.Length >= 33 && !bool.TryParse(values[32], out flag)) ||
            (values.Length >= 35 && (!bool.TryParse(values[33], out flag) ||
            !bool.TryParse(values[34], out flag))) ||
            (values.Length >= 36 && !TryParseDialMarkerStyle(values[35], out number)) ||
            (values.Length >= 37 && !bool.TryParse(values[36], out flag)) ||
            (values.Length >= 38 && values[37].Length > 0 &&
            DecodeColor(values[37]) == null) ||
            (values.Length >= 39 && !bool.TryParse(values[38], out flag)) ||
            (values.Length >= 41 && (!bool.TryParse(values[39], out flag) ||
            !bool.TryParse(values[40], out flag))) ||
            (values.Length >= 45 && (!bool.TryParse(values[43], out flag) || !TryDecodeText(values[44], out decoded, 30))) ||
            (values.Length >= 53 && (!TryDecodeText(values[48], out decoded, 255) ||
            !int.TryParse(values[49], out number) || number < 0 || number > 100 || number % 10 != 0 ||
            !int.TryParse(values[50], out number) || number < 0 || number > 100 || number % 10 != 0 ||
            !bool.TryParse(values[51], out flag) || !bool.TryParse(values[52], out flag))) ||
            (values.Length >= 46 && (!bool.TryParse(values[45], out flag) ||
            flag && values[23] == bool.TrueString)) ||
            (values.Length >= 54 && (!int.TryParse(values[53], out number) || number < 0 || number >= 9)) ||
            (values.Length >= 48 && (!bool.TryParse(values[46], out flag) ||
            !int.TryParse(values[47], out number) || number < -160 || number > 640 || number % 8 != 0)) ||
            (values.Length >= 43 && (!int.TryParse(values[42], out number) || number < 0 || number > 100 || number % 10 != 0)) ||
            (values.Length >= 42 && (!int.TryParse(values[41], out number) || number < 0 || number >= ImageFitValues.Length)) ||
            (values.Length >= 32 && !TryParseGradientOffset(values[31], out number)))
            return false;
        int dateSize, timeSize;
        // Sizes must be listed values. Field 3 may reach 5 only when allowLocalImage is true and
        // the profile has 30 or more fields, otherwise at most 4. Field 17 must be below
        // FixedDateFormats.Length plus 3.
        if (!int.TryParse(values[1], out dateSize) || Array.IndexOf(DateSizes, dateSize) < 0 ||
            !int.TryParse(values[2], out timeSize) || Array.IndexOf(TimeSizes, timeSize) < 0 ||
            !int.TryParse(values[3], out number) || number < 0 ||
            number > (allowLocalImage && values.Length >= 30 ? 5 : 4) || !int.TryParse(values[17], out number) || number < 0 || number >= FixedDateFormats.Length + 3 ||
            DecodeColor(values[6]) == null)
            return false;
        // These colors may be empty, meaning automatic; fields 12 to 14 may also carry the linked:
        // prefix, which is removed before the color is decoded.
        foreach (int field in new int[] { 7, 8, 9, 10, 11, 12, 13, 14, 18 })
        {
            string color = values[field];
            if (field >= 12 && field <= 14 && color.StartsWith("linked:", StringComparison.Ordinal))
                color = color.Substring(7);
            if (color.Length > 0 && DecodeColor(color) == null) return false;
        }
        return true;
    }
}
