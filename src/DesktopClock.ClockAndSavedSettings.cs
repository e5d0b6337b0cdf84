/*
 * Turns the current time into digital text and analog hand angles, formats dates by culture,
 * applies chosen fonts and colours, and stores settings. Settings are written as one
 * pipe-separated record per appearance, analog first and digital second, joined by a newline.
 * Restoring parses each field with range checks and falls back to a default when a record is too
 * short to hold that field. Some values live on the Appearance being read (CurrentAppearance or
 * appearances[0]/[1]), while others are window-wide fields that every record carries. UpdateClock
 * skips redrawing when the time string is unchanged, so callers that change the layout clear
 * lastTime first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using FontFamily = System.Windows.Media.FontFamily;
using WpfColor = System.Windows.Media.Color;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;
using WpfVector = System.Windows.Vector;
using WpfPanel = System.Windows.Controls.Panel;
using WpfImage = System.Windows.Controls.Image;
using WpfGrid = System.Windows.Controls.Grid;
using WpfBinding = System.Windows.Data.Binding;
using WpfMenu = System.Windows.Controls.ContextMenu;
using WpfMenuItem = System.Windows.Controls.MenuItem;
using FormsTimer = System.Windows.Forms.Timer;
using GraphicsImage = System.Drawing.Image;

sealed partial class DesktopClock : System.Windows.Window {
    /// <summary>
    /// Japanese, Chinese and Arabic get fixed patterns. Other languages start from the culture's
    /// LongDatePattern. The regex turns a standalone "dd" into "d" but leaves "ddd" and "dddd"
    /// alone. If the pattern has no weekday, a full weekday is put in front. For example, "dd MMMM
    /// yyyy" becomes "d MMMM yyyy" and then "dddd d MMMM yyyy". For en, de and es the prefix is
    /// "dddd, " with a comma.
    /// </summary>
    static string FormatStandardDate(DateTime value, CultureInfo culture) {
        // 読み上げ順と助詞を壊さないよう、言語ごとに標準形へ固定する
        if (culture.TwoLetterISOLanguageName == "ja") return value.ToString("yyyy'年'MM'月'dd'日'", CultureInfo.InvariantCulture) + " (" + value.ToString("ddd", culture) + ")";
        if (culture.TwoLetterISOLanguageName == "zh") return value.ToString("yyyy'年'M'月'd'日' dddd", culture);
        if (culture.TwoLetterISOLanguageName == "ar") return value.ToString("dddd، d MMMM yyyy", culture);
        string pattern = Regex.Replace(culture.DateTimeFormat.LongDatePattern, "(?<!d)dd(?!d)", "d");
        if (!pattern.Contains("ddd")) {
            string language = culture.TwoLetterISOLanguageName;
            pattern = (language == "en" || language == "de" || language == "es" ? "dddd, " : "dddd ") + pattern;
        }
        return value.ToString(pattern, culture);
    }
    // 言語リソースとは別に、日付の書式をクロック本体で解釈する
    string FormatDate(DateTime value, int format) {
        // Format 0 is the language-based long form, and it falls back to ja-JP or en-US when no
        // language culture is set. Formats 1 and 2 are the short and long Windows patterns. Format
        // 3 and above index FixedDateFormats from zero, so format 3 uses FixedDateFormats[0].
        // ApplySavedSettings only accepts values below 3 + FixedDateFormats.Length, which keeps
        // this index in range.
        if (format == 0) return FormatStandardDate(value, languageDateCulture ?? CultureInfo.GetCultureInfo(useJapanese ? "ja-JP" : "en-US"));
        if (format == 1) return value.ToString("d", windowsDateCulture);
        if (format == 2) return value.ToString("D", windowsDateCulture);
        return value.ToString(FixedDateFormats[format - 3], CultureInfo.InvariantCulture);
    }
    // 目盛りのアラビア数字とローマ数字を同一要素で切り替える
    void ApplyDialMarkers(int style) {
        // Style 1 shows Roman numerals and style 2 shows bars with the numbers hidden; any other
        // value shows Arabic digits. Slot i holds hour i + 1, so slot 0 is "1" and slot 11 is
        // "12". RomanNumbers and dialBars are indexed with the same i, so they must be at least as
        // long as dialNumbers.
        dialMarkerStyle = style;
        bool bars = style == 2;
        for (int i = 0; i < dialNumbers.Length; i++) {
            dialNumbers[i].Text = style == 1 ? RomanNumbers[i] : (i + 1).ToString(CultureInfo.InvariantCulture);
            dialNumbers[i].Visibility = bars ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            dialBars[i].Visibility = bars ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }

    // 秒の表示有無を秒針とデジタル表示の両方に反映する
    void SetSecondsHidden(bool hidden) {
        // Index 2 of hands is the second hand, and separator 1 is the colon between minutes and
        // seconds.
        hideSeconds = hidden;
        hands[2].Visibility = hidden ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        // 秒だけが消えても誤認しない「時:分」の表記にする
        digitalSeparators[1].Text = hidden ? "" : ":";
        // Clearing the cached string makes UpdateClock pass its early return and rewrite the digit
        // parts, so the seconds slot is blanked or restored at once instead of on the next change.
        lastTime = null;
        RefreshClock();
    }

    /// <summary>
    /// The timer's tick. The first call, on Loaded, counts the current minute as handled, so an
    /// alarm of that minute does not ring at startup, and starts the timer. Every call redraws the
    /// time, lets the automatic settings theme follow the hour, checks the alarms and plays them.
    /// </summary>
    void Update(bool starting) {
        DateTime now = DateTime.Now;
        if (starting) {
            lastAlarmMinute = AlarmMinute(now);
            timer.Start();
        }
        UpdateClock(now);
        RefreshAutomaticTheme(now);
        CheckAndPlayAlarms(now);
    }

    /// <summary>
    /// The scheduler path handles alarms through ProcessScheduledAlarms. Otherwise
    /// CheckAlarmSchedule runs, and when it returns true the alarms are written again, without the
    /// scheduler prefix. Playback then takes up any alarm that became due.
    /// </summary>
    void CheckAndPlayAlarms(DateTime now) {
        if (useAlarmScheduler) ProcessScheduledAlarms(now);
        else if (CheckAlarmSchedule(now)) WriteStoredSettings(AlarmSettingsValue, SerializeAlarms(alarms));
        UpdateAlarmPlayback();
    }

    /// <summary>
    /// Each text is compared before it is assigned, so a tick that changes nothing writes no
    /// properties. Period, world clock and date are refreshed on every call; digits and hands only
    /// when the formatted time differs from lastTime.
    /// </summary>
    void UpdateClock(DateTime now) {
        // 午前・午後の表示をアナログとデジタルの両方で更新する
        string marker = now.Hour < 12 ? "AM" : "PM";
        string analogPeriodText = now.Hour < 12 ? L("午前", "AM") : L("午後", "PM");
        if (analogPeriod.Text != analogPeriodText) analogPeriod.Text = analogPeriodText;
        string digitalPeriodText = twelveHour ? " " + marker : "";
        if (digitalPeriod.Text != digitalPeriodText) digitalPeriod.Text = digitalPeriodText;

        if (!worldRenderer && worldClockMode) UpdateWorldClock(DateTime.UtcNow);
        string dateText = FormatDate(now, dateFormat);
        string timeText = now.ToString(twelveHour ? "hh:mm:ss" : "HH:mm:ss", CultureInfo.InvariantCulture);
        // Right-to-left flow is used only for format 0 with a language culture whose script runs
        // right to left. Fixed and Windows formats always flow left to right.
        FlowDirection dateFlow = dateFormat == 0 && languageDateCulture != null && languageDateCulture.TextInfo.IsRightToLeft ?
            System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        if (date.FlowDirection != dateFlow) date.FlowDirection = dateFlow;
        if (date.Text != dateText) date.Text = dateText;
        if (lastTime == timeText) return;
        lastTime = timeText;
        // timeText is always eight characters in the form "HH:mm:ss", so Substring(i * 3, 2) gives
        // hours, minutes and seconds for i = 0, 1 and 2.
        for (int i = 0; i < digitalParts.Length; i++) digitalParts[i].Text = hideSeconds && i == 2 ? "" : timeText.Substring(i * 3, 2);
        // With the circular digital frame, the border is resized whenever the digits change,
        // because their width can change with them.
        if (digital && circularDigital) UpdateDigitalBorderSize();
        // The hour hand moves 30° per hour plus 0.5° per minute, so 15:40 gives 3 * 30 + 20 =
        // 110°. The minute hand moves 6° per minute plus 0.1° per second, so 40:30 gives 243°.
        hour.Angle = now.Hour % 12 * 30 + now.Minute / 2.0;
        minute.Angle = now.Minute * 6 + now.Second / 10.0;
        second.Angle = now.Second * 6;
    }

    // カラーダイアログをメニューの裏に出さない
    bool ChooseColor(WpfColor initial, Action<WpfColor> apply) {
        // The dialog gets SettingsOwner's window handle as its owner. Alpha is dropped both ways,
        // so colours always come back opaque. On cancel, apply is not called and the method
        // returns false.
        using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog()) {
            dialog.FullOpen = true;
            dialog.Color = System.Drawing.Color.FromArgb(initial.R, initial.G, initial.B);
            DialogOwner owner = new DialogOwner(new WindowInteropHelper(SettingsOwner).Handle);
            if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK) return false;
            apply(WpfColor.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
            return true;
        }
    }

    /// <summary>
    /// Works only for solid brushes; any other brush type makes the cast throw.
    /// </summary>
    static WpfColor BrushColor(System.Windows.Media.Brush brush) => ((System.Windows.Media.SolidColorBrush)brush).Color;
    static string EncodeOptionalColor(WpfColor? color) => color.HasValue ? EncodeColor(color.Value) : "";
    /// <summary>
    /// Packs RGB into six uppercase hex digits, for example R=255, G=128, B=0 gives "FF8000". Alpha
    /// is not stored.
    /// </summary>
    static string EncodeColor(WpfColor color) => (color.R << 16 | color.G << 8 | color.B).ToString("X6", CultureInfo.InvariantCulture);
    /// <summary>
    /// Accepts exactly six hex characters, so an empty string from EncodeOptionalColor decodes back
    /// to null. The byte casts keep the low eight bits of each shift: "FF8000" gives 0xFF, 0x80 and
    /// 0x00.
    /// </summary>
    static WpfColor? DecodeColor(string value) {
        int rgb;
        return value.Length != 6 || !int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb)
            ? null : (WpfColor?)WpfColor.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
    }

    /// <summary>
    /// Returns null when the value is absent, is not a string, or cannot be read because of
    /// permission or I/O errors, so start-up never fails on a bad registry read.
    /// </summary>
    static string ReadStoredSettings(string name) {
        try {
            return Microsoft.Win32.Registry.GetValue(SettingsKey, name, null) as string;
        } catch (System.Security.SecurityException) {
            return null;
        } catch (UnauthorizedAccessException) {
            return null;
        } catch (IOException) {
            return null;
        }
    }

    // 再起動後も前回の表示状態と表示位置を復元する
    bool RestoreSettings() {
        // When the two-profile value exists but fails to parse, the method returns false and does
        // not fall back to the single-profile value.
        string saved = ReadStoredSettings("LastSettings2");
        if (saved != null) return ApplyProfiles(saved, true);
        // 以前の版が作った単一プロファイル設定があれば、両方の見た目へ移す
        string old = ReadStoredSettings("LastSettings");
        return old != null && ApplyProfiles(old, true);
    }

    /// <summary>
    /// Defaults are set first, and then any installed family whose Source matches the stored name
    /// case-insensitively replaces them. An empty or uninstalled name therefore leaves the default
    /// font. The analog AM/PM label copies the time font so that both match.
    /// </summary>
    void ApplyDateFont() {
        date.FontWeight = CurrentAppearance.fontBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
        date.FontStyle = CurrentAppearance.fontItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
        time.FontWeight = CurrentAppearance.timeFontBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
        time.FontStyle = CurrentAppearance.timeFontItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
        date.ClearValue(System.Windows.Controls.TextBlock.FontFamilyProperty);
        time.FontFamily = DefaultTimeFont;
        foreach (FontFamily font in System.Windows.Media.Fonts.SystemFontFamilies) {
            if (string.Equals(font.Source, dateFontName, StringComparison.OrdinalIgnoreCase)) date.FontFamily = font;
            if (string.Equals(font.Source, CurrentAppearance.timeFontName, StringComparison.OrdinalIgnoreCase)) time.FontFamily = font;
        }
        analogPeriod.FontFamily = time.FontFamily;
        analogPeriod.FontWeight = time.FontWeight;
        analogPeriod.FontStyle = time.FontStyle;
    }

    // 表示言語でのフォント族名を使う
    static string FontDisplayName(FontFamily font) {
        string name;
        XmlLanguage language = XmlLanguage.GetLanguage(activeLanguage == null ? (useJapanese ? "ja-JP" : "en-US") : ActiveLanguageCode);
        if (font.FamilyNames.TryGetValue(language, out name)) return name;
        if (useJapanese) foreach (KeyValuePair<XmlLanguage, string> item in font.FamilyNames) if (item.Key.IetfLanguageTag.StartsWith("ja", StringComparison.OrdinalIgnoreCase)) return item.Value;
        return font.Source;
    }

    // 名前だけでは見た目が分からないため、選んだ文字で確かめてから決める
    void ChooseFont(bool clockFont) {
        // The list is sorted by localized name. Picker entry 0 is "default", so picker index k
        // maps to fontFamilies[k - 1].
        List<FontFamily> fontFamilies = new List<FontFamily>(System.Windows.Media.Fonts.SystemFontFamilies);
        fontFamilies.Sort((left, right) => StringComparer.CurrentCultureIgnoreCase.Compare(FontDisplayName(left), FontDisplayName(right)));
        ComboBox picker = new ComboBox { MinWidth = 295, MaxDropDownHeight = 260 };
        picker.Items.Add(L("既定のフォント", "Default font"));
        foreach (FontFamily font in fontFamilies) picker.Items.Add(FontDisplayName(font));
        // When the stored name is not installed, FindIndex returns -1 and the picker selects entry
        // 0, the default.
        int selected = fontFamilies.FindIndex(font => string.Equals(font.Source, clockFont ? CurrentAppearance.timeFontName : dateFontName, StringComparison.OrdinalIgnoreCase));
        picker.SelectedIndex = selected + 1;

        TextBlock preview = new TextBlock { Margin = new Thickness(0, 12, 0, 12), FontSize = 20,
            Text = FormatDate(DateTime.Now, dateFormat) + "\n12  3  6  9\n12:34:56" };
        Action updatePreview = () => {
            // The preview shows the date, dial numerals and a time in the chosen family, with the
            // bold and italic flags of whichever text is being edited.
            FontFamily selectedFont = picker.SelectedIndex > 0 ? fontFamilies[picker.SelectedIndex - 1] : null;
            preview.FontFamily = selectedFont ?? DefaultTimeFont;
            preview.FontWeight = clockFont ? CurrentAppearance.timeFontBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal : CurrentAppearance.fontBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            preview.FontStyle = clockFont ? CurrentAppearance.timeFontItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal : CurrentAppearance.fontItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
        };
        picker.SelectionChanged += (sender, e) => updatePreview();
        updatePreview();

        Window dialog = new Window { Owner = SettingsOwner, Title = clockFont ? L("時計のフォント", "Clock font") : L("日付のフォント", "Date font"), WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false };
        StackPanel body = new StackPanel { Margin = new Thickness(14) };
        body.Children.Add(picker);
        body.Children.Add(preview);
        StackPanel buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 72 };
        ok.Click += (sender, e) => dialog.DialogResult = true;
        buttons.Children.Add(ok);
        buttons.Children.Add(new Button { Content = L("キャンセル", "Cancel"), IsCancel = true, MinWidth = 82, Margin = new Thickness(8, 0, 0, 0) });
        body.Children.Add(buttons);
        dialog.Content = body;
        // Cancelling leaves both font names untouched. The stored value is the family Source, or
        // an empty string for the default, which ApplyDateFont then matches to nothing.
        if (dialog.ShowDialog() != true) return;
        string selectedName = picker.SelectedIndex > 0 ? fontFamilies[picker.SelectedIndex - 1].Source : "";
        if (clockFont) CurrentAppearance.timeFontName = selectedName; else dateFontName = selectedName;
        ApplyDateFont();
    }

    /// <summary>
    /// Decodes base64 into strict UTF-8 text of at most maxLength UTF-16 units. The length check is
    /// the base64 size of maxLength * 4 bytes, the UTF-8 worst case: for 255 it is (1020 + 2) / 3 *
    /// 4 = 1360 characters. Invalid base64 or invalid UTF-8 returns false. NUL, CR and LF are
    /// rejected so that a decoded value cannot split a stored record or an exported line. Null
    /// input fails, and an empty string succeeds as "".
    /// </summary>
    static bool TryDecodeText(string encoded, out string text, int maxLength = 255) {
        text = ""; if (encoded == null || encoded.Length > ((long)maxLength * 4 + 2) / 3 * 4) return false;
        try { text = new UTF8Encoding(false, true).GetString(Convert.FromBase64String(encoded)); return text.Length <= maxLength && text.IndexOfAny(new[] { '\0', '\r', '\n' }) < 0; } catch (FormatException) { return false; } catch (DecoderFallbackException) { return false; }
    }

    /// <summary>
    /// Parses one pipe-separated record into target, or into the profile chosen by field 0 ("True"
    /// selects appearances[1]). The accepted field counts are the record lengths this parser
    /// understands. Any other count is rejected before any state changes. Fields past the end of a
    /// shorter record take defaults, so reading a short record resets newer options. Window-wide
    /// values such as twelveHour, compactMode and Topmost are also set here, so when two records
    /// are applied in turn, the second one's values remain.
    /// </summary>
    bool ApplySavedSettings(string saved, bool includePosition = true, Appearance target = null) {
        string[] values = saved.Split('|');
        target = target ?? appearances[string.Equals(values[0], bool.TrueString, StringComparison.OrdinalIgnoreCase) ? 1 : 0];
        if (values.Length != 6 && values.Length != 8 && values.Length != 15 && values.Length != 17 && values.Length != 19 && values.Length != 21 &&
            values.Length != 22 && values.Length != 23 && values.Length != 27 && values.Length != 30 && values.Length != 31 && values.Length != 32 &&
            values.Length != 33 && values.Length != 35 && values.Length != 36 && values.Length != 37 && values.Length != 38 && values.Length != 39 &&
            values.Length != 41 && values.Length != 42 && values.Length != 43 && values.Length != 45 && values.Length != 46 && values.Length != 48 &&
            values.Length != 53 && values.Length != 54) return false;
        // An undecodable background keeps the previous colour, while an undecodable time colour
        // becomes null, meaning no custom colour.
        if (values.Length >= 8) {
            target.customBackground = DecodeColor(values[6]) ?? target.customBackground;
            customTimeColor = DecodeColor(values[7]);
        }
        // Fields 9–11 are the three hand colours and fields 12–14 are digital colour tokens.
        // Linking stays on only if every token starts with "linked:". The first token that decodes
        // to a colour overrides field 7. For example, "linked:FF0000", "linked:", "linked:" turns
        // linking on and sets the time colour to FF0000. SerializeSettings writes only "linked:"
        // or "", so for its records field 7 is kept.
        if (values.Length >= 15) {
            target.customFrameColor = DecodeColor(values[8]);
            linkDigitalColors = true;
            WpfColor? legacy = null;
            for (int i = 0; i < hands.Length; i++) {
                handColors[i] = DecodeColor(values[9 + i]);
                string token = values[12 + i];
                bool linked = token.StartsWith("linked:", StringComparison.Ordinal);
                linkDigitalColors &= linked;
                legacy = legacy ?? DecodeColor(linked ? token.Substring("linked:".Length) : token);
            }
            customTimeColor = legacy ?? customTimeColor;
        } else linkDigitalColors = false;
        if (values.Length >= 17) {
            bool twelveHourValue;
            if (bool.TryParse(values[15], out twelveHourValue)) twelveHour = twelveHourValue;
            bool showAnalogPeriodValue;
            if (bool.TryParse(values[16], out showAnalogPeriodValue)) showAnalogPeriod = showAnalogPeriodValue;
        }
        if (values.Length >= 19) {
            int parsedFormat;
            if (int.TryParse(values[17], out parsedFormat) && parsedFormat >= 0 && parsedFormat < 3 + FixedDateFormats.Length) target.dateFormat = parsedFormat;
            target.customDateColor = DecodeColor(values[18]);
        }
        if (values.Length >= 21) {
            // bool.TryParse writes false to its out argument when parsing fails, so an unreadable
            // value turns the option off.
            bool.TryParse(values[19], out target.hideDate);
            bool.TryParse(values[20], out target.hideFrame);
        }
        int parsedSpacing;
        // Only multiples of 8 from -160 to 640 are kept. "24" is accepted, while "20" or a missing
        // field gives 8.
        target.dateSpacing = values.Length >= 48 && int.TryParse(values[47], out parsedSpacing) && parsedSpacing >= -160 && parsedSpacing <= 640 && parsedSpacing % 8 == 0
            ? parsedSpacing : 8;
        string parsedFontName;
        target.dateFontName = values.Length >= 23 && TryDecodeText(values[22], out parsedFontName) ? parsedFontName : "";
        bool compact;
        compactMode = values.Length >= 27 && bool.TryParse(values[23], out compact) ? compact : false;
        bool squared;
        target.squareCorners = values.Length >= 27 && bool.TryParse(values[24], out squared) ? squared : false;
        int frame;
        target.frameStyle = values.Length >= 27 && int.TryParse(values[25], out frame) && frame >= 0 && frame < FrameStyleValues.Length ? frame : 0;
        bool frameShadow;
        target.frameShadow = values.Length >= 27 && bool.TryParse(values[26], out frameShadow) ? frameShadow : false;
        bool savedTopmost;
        // A record without field 21 leaves the window topmost.
        Topmost = values.Length >= 22 && bool.TryParse(values[21], out savedTopmost) ? savedTopmost : true;

        CultureInfo culture = CultureInfo.InvariantCulture;
        bool digitalValue;
        // Field 0 sets the window-wide digital flag; an unparsable value means analog.
        bool.TryParse(values[0], out digitalValue);
        digital = digitalValue;
        int parsedDateSize;
        // Sizes must be members of DateSizes or TimeSizes, and anything else keeps the profile's
        // current size. The background must be 0 to 5, where 5 means an image.
        if (int.TryParse(values[1], out parsedDateSize) && Array.IndexOf(DateSizes, parsedDateSize) >= 0) target.dateSize = parsedDateSize;
        int parsedTimeSize;
        if (int.TryParse(values[2], out parsedTimeSize) && Array.IndexOf(TimeSizes, parsedTimeSize) >= 0) target.timeSize = parsedTimeSize;
        int parsedBackground;
        if (int.TryParse(values[3], out parsedBackground) && parsedBackground >= 0 && parsedBackground <= 5) target.backgroundIndex = parsedBackground;
        bool parsedHideSeconds;
        target.hideSeconds = values.Length >= 33 && bool.TryParse(values[32], out parsedHideSeconds) ? parsedHideSeconds : false;
        bool parsedDigitalShadow;
        digitalShadow = values.Length >= 35 && bool.TryParse(values[33], out parsedDigitalShadow) ? parsedDigitalShadow : false;
        bool parsedHandsShadow;
        handsShadow = values.Length >= 35 && bool.TryParse(values[34], out parsedHandsShadow) ? parsedHandsShadow : false;
        int parsedDialStyle;
        dialMarkerStyle = values.Length >= 36 && TryParseDialMarkerStyle(values[35], out parsedDialStyle) ? parsedDialStyle : 0;
        bool parsedRectangularDial;
        target.rectangularDial = values.Length >= 37 && bool.TryParse(values[36], out parsedRectangularDial) ? parsedRectangularDial : false;
        target.dialMarkerColor = values.Length >= 38 ? DecodeColor(values[37]) : null;
        bool parsedCircularDigital;
        target.circularDigital = values.Length >= 39 && bool.TryParse(values[38], out parsedCircularDigital) ? parsedCircularDigital : false;
        bool parsedFontBold;
        target.fontBold = values.Length >= 41 && bool.TryParse(values[39], out parsedFontBold) ? parsedFontBold : false;
        bool parsedFontItalic;
        target.fontItalic = values.Length >= 41 && bool.TryParse(values[40], out parsedFontItalic) ? parsedFontItalic : false;
        string parsedTimeFont;
        // Records shorter than 53 fields have no separate time font, so the time text takes the
        // date's font name, bold and italic.
        target.timeFontName = values.Length >= 53 && TryDecodeText(values[48], out parsedTimeFont) ? parsedTimeFont : target.dateFontName;
        target.timeFontBold = values.Length >= 53 ? (bool.TryParse(values[51], out parsedFontBold) ? parsedFontBold : false) : target.fontBold;
        target.timeFontItalic = values.Length >= 53 ? (bool.TryParse(values[52], out parsedFontItalic) ? parsedFontItalic : false) : target.fontItalic;
        int parsedDateTransparency;
        // Transparency must be 0 to 100 in steps of 10, otherwise it is 0.
        target.dateTransparency = values.Length >= 53 && int.TryParse(values[49], out parsedDateTransparency) && parsedDateTransparency >= 0 && parsedDateTransparency <= 100 && parsedDateTransparency % 10 == 0 ? parsedDateTransparency : 0;
        int parsedTimeTransparency;
        target.timeTransparency = values.Length >= 53 && int.TryParse(values[50], out parsedTimeTransparency) && parsedTimeTransparency >= 0 && parsedTimeTransparency <= 100 && parsedTimeTransparency % 10 == 0 ? parsedTimeTransparency : 0;
        bool parsedFullscreen;
        // Null means the record holds no value. Field 45 is written from wallpaperMode by
        // SerializeSettings and read here as requestedFullscreen; field 46 is not read.
        requestedFullscreen = values.Length >= 46 && bool.TryParse(values[45], out parsedFullscreen) ? parsedFullscreen : (bool?)null;
        int parsedFsPlacement;
        // Placement must be 0 to 8, and anything else gives 4.
        fullscreenPlacement = values.Length >= 54 && int.TryParse(values[53], out parsedFsPlacement)
            && parsedFsPlacement >= 0 && parsedFsPlacement < 9 ? parsedFsPlacement : 4;
        target.dateBelow = values.Length >= 45 && bool.TryParse(values[43], out bool dateBelow) && dateBelow;
        // The brand text is limited to 30 characters.
        brandName = values.Length >= 45 && TryDecodeText(values[44], out string brand, 30) ? brand : "";
        target.imageDarkness = values.Length >= 43 && int.TryParse(values[42], out int savedDarkness) && savedDarkness >= 0 && savedDarkness <= 100 && savedDarkness % 10 == 0 ? savedDarkness : 60;
        target.imageFit = values.Length >= 42 && int.TryParse(values[41], out int savedImageFit) && savedImageFit >= 0 && savedImageFit < ImageFitValues.Length ? savedImageFit : 0;
        // Gradient colours fall back to DefaultBackground and DefaultGradientEnd, and the
        // direction falls back to DefaultGradientDirection when it is out of GradientEnds' range.
        target.gradientStart = values.Length >= 30 ? DecodeColor(values[27]) ?? DefaultBackground : DefaultBackground;
        target.gradientEnd = values.Length >= 30 ? DecodeColor(values[28]) ?? DefaultGradientEnd : DefaultGradientEnd;
        target.gradientDirection = values.Length >= 31 && int.TryParse(values[30], out int savedDirection) && savedDirection >= 0 && savedDirection < GradientEnds.Length ? savedDirection : DefaultGradientDirection;
        target.gradientOffset = values.Length >= 32 && TryParseGradientOffset(values[31], out int savedGradientOffset) ? savedGradientOffset : 0;
        // The image path may be up to 32767 characters. The image is loaded only when background 5
        // is selected.
        target.backgroundImagePath = values.Length >= 30 && TryDecodeText(values[29], out string imagePath, 32767) ? imagePath : "";
        target.backgroundImage = null;
        if (target.backgroundIndex == ImageBackground) {
            target.backgroundImage = LoadBackgroundImage(target.backgroundImagePath);
            // 保存されたファイルがなくなった場合は通常背景へ戻す
            if (target.backgroundImage == null) target.backgroundIndex = 0;
        }
        // Export records leave fields 4 and 5 empty, so they are applied with includePosition
        // false and return here.
        if (!includePosition) return true;
        double parsedLeft;
        double parsedTop;
        // Position is parsed with the invariant culture, and NaN or infinite values are refused. A
        // refusal returns false after all the fields above have already been applied.
        if (!double.TryParse(values[4], NumberStyles.Float, culture, out parsedLeft)
            || !double.TryParse(values[5], NumberStyles.Float, culture, out parsedTop)
            || double.IsNaN(parsedLeft) || double.IsNaN(parsedTop) || double.IsInfinity(parsedLeft) || double.IsInfinity(parsedTop))
            return false;
        Left = parsedLeft;
        Top = parsedTop;
        return true;
    }

    // 保存した表示位置が別ディスプレイの設定などで画面外に出たら再表示する
    void KeepWindowVisible() {
        // Only a strip of the window's width and 30 DIPs high at the top is tested. PointToScreen
        // gives device pixels. The window stays where it is if at least 48×16 pixels of that strip
        // lie inside some screen's working area; for example, a strip showing only 40 pixels wide
        // on every screen makes the window recentre.
        WpfPoint topLeft = PointToScreen(new WpfPoint(0, 0));
        WpfPoint bottomRight = PointToScreen(new WpfPoint(ActualWidth, 30));
        Rectangle bounds = Rectangle.FromLTRB((int)topLeft.X, (int)topLeft.Y, (int)bottomRight.X, (int)bottomRight.Y);
        foreach (var screen in System.Windows.Forms.Screen.AllScreens) {
            Rectangle visible = Rectangle.Intersect(bounds, screen.WorkingArea);
            if (visible.Width >= 48 && visible.Height >= 16) return;
        }
        CenterWindow();
    }

    void CenterWindow() {
        // 主ディスプレイの作業領域の中央へ移す
        var workArea = SystemParameters.WorkArea;
        // Math.Max(0, …) pins the top-left corner to the work area when the window is larger than
        // it.
        Left = workArea.Left + Math.Max(0, (workArea.Width - ActualWidth) / 2);
        Top = workArea.Top + Math.Max(0, (workArea.Height - ActualHeight) / 2);
    }

    // 固定調整値と表示位置を 1 つの文字列にする
    string SerializeSettings(bool includePosition = true, bool includeLocalImage = false, Appearance profile = null) {
        profile = profile ?? CurrentAppearance;
        CultureInfo culture = CultureInfo.InvariantCulture;
        // In wallpaper mode the saved position is normalPosition rather than the current Left and
        // Top. "R" round-trips the exact double. Without position and without the local image, an
        // image background is stored as background 0 and its path is left empty.
        return string.Format(culture, "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}",
            digital, profile.dateSize, profile.timeSize,
            // 画像を含めない書き出しでは、画像背景を通常背景として保存する
            profile.backgroundIndex == ImageBackground && !includePosition && !includeLocalImage ? 0 : profile.backgroundIndex,
            includePosition ? (wallpaperMode ? normalPosition.X : Left).ToString("R", CultureInfo.InvariantCulture) : "", includePosition ? (wallpaperMode ? normalPosition.Y : Top).ToString("R", CultureInfo.InvariantCulture) : "",
            EncodeColor(profile.customBackground), EncodeOptionalColor(customTimeColor), EncodeOptionalColor(profile.customFrameColor))
            + string.Concat(Array.ConvertAll(handColors, color => "|" + EncodeOptionalColor(color)))
            + string.Concat(Array.ConvertAll(hands, _ => linkDigitalColors ? "|linked:" : "|"))
            + "|" + twelveHour + "|" + showAnalogPeriod + "|" + profile.dateFormat.ToString(CultureInfo.InvariantCulture) + "|" + EncodeOptionalColor(profile.customDateColor) + "|" + profile.hideDate + "|" + profile.hideFrame + "|" + Topmost + "|" + Convert.ToBase64String(Encoding.UTF8.GetBytes(profile.dateFontName))
            + "|" + compactMode + "|" + profile.squareCorners + "|" + profile.frameStyle.ToString(CultureInfo.InvariantCulture) + "|" + profile.frameShadow
            + "|" + EncodeColor(profile.gradientStart) + "|" + EncodeColor(profile.gradientEnd) + "|" +
            (includePosition || includeLocalImage ? Convert.ToBase64String(Encoding.UTF8.GetBytes(profile.backgroundImagePath)) : "")
            + "|" + profile.gradientDirection.ToString(CultureInfo.InvariantCulture) + "|" + profile.gradientOffset.ToString(CultureInfo.InvariantCulture) + "|" + profile.hideSeconds + "|" + digitalShadow + "|" + handsShadow + "|" + dialMarkerStyle.ToString(CultureInfo.InvariantCulture) + "|" + profile.rectangularDial
            + "|" + EncodeOptionalColor(profile.dialMarkerColor) + "|" + profile.circularDigital
            + "|" + profile.fontBold + "|" + profile.fontItalic + "|" + profile.imageFit + "|" + profile.imageDarkness + "|" + profile.dateBelow
            + "|" + Convert.ToBase64String(Encoding.UTF8.GetBytes(brandName))
            + "|" + wallpaperMode + "|" + bool.FalseString + "|" + profile.dateSpacing.ToString(CultureInfo.InvariantCulture)
            + "|" + Convert.ToBase64String(Encoding.UTF8.GetBytes(profile.timeFontName)) + "|" + profile.dateTransparency + "|" + profile.timeTransparency
            + "|" + profile.timeFontBold + "|" + profile.timeFontItalic + "|" + fullscreenPlacement.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The analog record comes first and the digital one second, the order ApplyProfiles expects.
    /// </summary>
    string SerializeProfiles(bool includePosition, bool includeLocalImage = false) => SerializeSettings(includePosition, includeLocalImage, appearances[0]) + "\n" + SerializeSettings(includePosition, includeLocalImage, appearances[1]);

    /// <summary>
    /// A single record is applied to both appearances. Position is applied only with the second,
    /// digital, record. Anything other than one or two lines fails. Because of short-circuiting, a
    /// failed analog record leaves the digital appearance unchanged.
    /// </summary>
    bool ApplyProfiles(string saved, bool includePosition) {
        string[] parts = saved.Split('\n');
        if (parts.Length == 1) return ApplySavedSettings(saved, false, appearances[0]) && ApplySavedSettings(saved, includePosition, appearances[1]);
        return parts.Length == 2 && ApplySavedSettings(parts[0], false, appearances[0]) && ApplySavedSettings(parts[1], includePosition, appearances[1]);
    }

    // 表示を変えずに見た目だけを編集しやすい INI 風の text にする
    string ExportSettingsText() {
        StringBuilder text = new StringBuilder();
        text.AppendLine(ProfileExportHeader);
        text.AppendLine("# 色は #RRGGBB で指定します。表示の切り替えにはオン・オフを使います。");
        // Both records are built without position or image and split into fields. Global fields
        // are taken from the analog record only, because both records carry the same window-wide
        // values.
        string[] analog = SerializeSettings(false, false, appearances[0]).Split('|');
        string[] digital = SerializeSettings(false, false, appearances[1]).Split('|');
        // 全プロファイル共通の項目は表示モードによらず同じ値を参照する
        text.AppendLine().AppendLine(GlobalSection);
        foreach (int field in GlobalExportFields) AppendEditableSetting(text, field, analog[field]);

        // 端末固有の画面位置は保存するが、編集用の共有ファイルには含めない
        text.AppendLine().AppendLine(AnalogSection);
        AppendAppearanceSection(text, analog, false);
        text.AppendLine().AppendLine(DigitalSection);
        AppendAppearanceSection(text, digital, true);
        return text.ToString();
    }

    /// <summary>
    /// Skips fields with an empty name, fields already written in the global section, and fields
    /// that belong to the other mode, so each section lists only its own editable options.
    /// </summary>
    void AppendAppearanceSection(StringBuilder text, string[] fields, bool isDigital) {
        for (int field = 0; field < EditableSettingNames.Length; field++) {
            if (EditableSettingNames[field].Length == 0 || Array.IndexOf(GlobalExportFields, field) >= 0 ||
                Array.IndexOf(isDigital ? AnalogExportFields : DigitalExportFields, field) >= 0) continue;
            AppendEditableSetting(text, field, fields[field]);
        }
    }

    /// <summary>
    /// Writes two lines: a "# name = options" hint, then "name = value", with the value converted
    /// by FormatEditableValue.
    /// </summary>
    void AppendEditableSetting(StringBuilder text, int field, string value) {
        text.Append("# ").Append(EditableSettingNames[field]).Append(" = ").AppendLine(EditableSettingOptions(field));
        text.Append(EditableSettingNames[field]).Append(" = ").AppendLine(FormatEditableValue(field, value));
    }
}
