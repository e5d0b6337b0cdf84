/*
 * Small helper objects carry the controls, the owning DesktopClock and captured values that
 * settings-window event handlers and predicates read, so each field must be assigned before its
 * handler runs. Favorite captions are rebuilt in place while the current selection is kept. World
 * clock rows map back to region indexes and then resync the clock's appearance. The gradient and
 * font dialogs redraw their preview whenever a slider or selection changes, and the dialog helpers
 * close their window by setting DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed partial class DesktopClock : Window {
    private enum AlarmRepeat {
        Disabled,
        Daily,
        Once
    }

    private sealed partial class FavoriteScope {
        // Favorite layout: fixed order, one compact chooser, one paired action.
        public void Refresh() {
            // SelectedIndex is -1 when nothing is selected, so it is clamped to 0 and restored
            // after the captions are rewritten.
            int selected = Math.Max(0, picker.SelectedIndex);
            for (int index = 0; index < FavoriteCount; index++) {
                string caption = L("お気に入り ", "Favorite ") + (index + 1);
                // When settings do not persist, every slot reads as empty.
                string saved = clock.persistentSettings ? ReadFavorite(index + 1) : null;
                string savedName = ReadFavoriteName(saved);
                // Captions come out as, for example, "Favorite 2 (empty)" or "Favorite 2 · name";
                // an empty stored name adds nothing.
                if (saved == null) caption += L("（未登録）", " (empty)");
                else if (savedName.Length != 0) caption += " · " + savedName;
                // Items are added only while the list is shorter than FavoriteCount and replaced
                // only when their text differs, so unchanged captions leave the list untouched.
                if (index >= picker.Items.Count) picker.Items.Add(caption);
                else if (!Equals(picker.Items[index], caption)) picker.Items[index] = caption;
            }
            picker.SelectedIndex = selected;
            // The name field is refreshed only when the selected slot differs from the one it last
            // showed.
            if (namedSlot != slot()) updateName();
            // Load is enabled only when settings persist and the selected slot holds a stored
            // favorite.
            load.IsEnabled = clock.persistentSettings && ReadFavorite(slot()) != null;
        }
    }
    private sealed class DateSizeRange {
        public int visibleTimeSize;
        public DateSizeRange() {
        }
        public bool Accepts(int size) {
            // Accepts sizes from a quarter to a half of visibleTimeSize, inclusive; with 80, sizes
            // 20 through 40 pass.
            return size >= visibleTimeSize / 4.0 && size <= visibleTimeSize / 2.0;
        }
    }
    private sealed class FontNameMatch {
        public DateSizeRange sizeRange;
        public FontFamily font;
        public FontNameMatch() {
        }
        /// <summary>
        /// Ordinal, case-insensitive comparison against the captured font's Source.
        /// </summary>
        public bool Matches(string name) { return string.Equals(name, font.Source, StringComparison.OrdinalIgnoreCase); }
    }
    private sealed class ZoneRulesMatch {
        public System.TimeZoneInfo zone;
        public ZoneRulesMatch() {
        }
        /// <summary>
        /// Matches by identical time-zone rules rather than by Id, so zones with different Ids but
        /// the same rules both match.
        /// </summary>
        public bool Matches(WorldRegion item) { return item.Zone.HasSameRules(zone); }
    }
    private sealed class WorldRegionScope {
        public CheckBox enabled;
        public StackPanel regionControls;
        public ComboBox region;
        public DesktopClock clock;
        public WorldRegionScope() {
        }
        /// <summary>
        /// The world clock toggle is enabled only outside compact mode and only when at least one
        /// region exists.
        /// </summary>
        public void UpdateEnabled() { enabled.IsEnabled = !clock.compactMode && WorldRegions.Count > 0; }
        public int GetRegionRow() { return SelectedWorldRegionRow(region, clock.worldRegionIndex); }
        public void SetRegionRow(int choice) {
            ComboBoxItem item = region.Items[choice] as ComboBoxItem;
            // Rows that are not ComboBoxItem, have no int Tag or are disabled are ignored; the
            // Tag, not the row position, is the index into WorldRegions.
            if (item == null || !(item.Tag is int) || !item.IsEnabled) return;
            clock.worldRegionIndex = (int)item.Tag;
            clock.SyncWorldClockAppearance();
        }
        public void UpdateRegionControls() {
            regionControls.Visibility = clock.worldClockMode ? Visibility.Visible : Visibility.Collapsed;
            // An index past the end of WorldRegions yields an empty tooltip instead of throwing.
            region.ToolTip = clock.worldRegionIndex < WorldRegions.Count ? WorldRegionChoice(WorldRegions[clock.worldRegionIndex]) : "";
        }
    }
    private sealed class ClickActionScope {
        public Action action;
        public ClickActionScope() {
        }
        public void Clicked(object sender, RoutedEventArgs e) {
            action();
        }
    }
    private sealed class ManualTopScrollScope {
        public int request;
        public Expander expander;
        public ScrollViewer scroll;
        public DesktopClock clock;
        public ManualTopScrollScope() {
        }
        public void ScrollToTop() {
            // Scrolls only if no newer help request has replaced this one, this expander is still
            // the manual one and open, and the tab at index 4 is selected.
            if (request != clock.helpNavigationRequest || clock.manualExpander != expander || !expander.IsExpanded || clock.settingsTabs.SelectedIndex != 4) return;
            // Layout is updated first so ScrollToTop works on the expanded content's current
            // extent.
            scroll.UpdateLayout();
            scroll.ScrollToTop();
        }
    }
    private sealed class HelpButtonScope {
        public DesktopClock clock;
        public string topic;
        public HelpButtonScope() {
        }
        public void HelpClicked(object sender, RoutedEventArgs e) {
            // Marking the event handled stops it from bubbling to outer handlers.
            e.Handled = true;
            clock.ShowHelp(topic);
        }
    }
    private sealed class GradientColorsScope {
        /// <summary>
        /// Filled through the two setters below, which serve as color callbacks.
        /// </summary>
        public Color start;
        public Color end;
        public GradientColorsScope() {
        }
        public void SetStart(Color color) { start = color; }
        public void SetEnd(Color color) { end = color; }
    }
    private sealed class GradientDialogScope {
        public ComboBox picker;
        public Border preview;
        public Slider slider;
        public string offsetLabel;
        public Label label;
        public Action updatePreview;
        public Window dialog;
        public Color start;
        public Color end;
        public GradientDialogScope() {
        }
        public void UpdatePreview() {
            // Truncates to a whole percent, e.g. 37.8 becomes 37, and the same value drives both
            // the label and the brush.
            int offset = (int)slider.Value;
            label.Content = offsetLabel + " (" + offset.ToString(CultureInfo.CurrentCulture) + "%)";
            // The picker's index selects the gradient kind passed to MakeGradientBrush.
            preview.Background = MakeGradientBrush(start, end, picker.SelectedIndex, offset);
        }
        public void OffsetChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            updatePreview();
        }
        public void DirectionChanged(object sender, SelectionChangedEventArgs e) {
            updatePreview();
        }
        public void AcceptClicked(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            dialog.DialogResult = true;
        }
        public void DialogLoaded(object sender, RoutedEventArgs e) {
            picker.Focus();
        }
    }
    private sealed class FontDialogScope {
        public List<FontFamily> fontFamilies;
        public ComboBox picker;
        public TextBlock preview;
        public Action updatePreview;
        public Window dialog;
        public DesktopClock clock;
        public bool clockFont;
        public FontDialogScope() {
        }
        /// <summary>
        /// Compares against the time font or the date font depending on clockFont, ignoring case.
        /// </summary>
        public bool IsCurrentFont(FontFamily font) { return string.Equals(font.Source, clockFont ? clock.CurrentAppearance.timeFontName : clock.dateFontName, StringComparison.OrdinalIgnoreCase); }
        public void UpdatePreview() {
            // Row 0 maps to the system message font, so row i shows fontFamilies[i - 1].
            preview.FontFamily = picker.SelectedIndex > 0 ? fontFamilies[picker.SelectedIndex - 1] : SystemFonts.MessageFontFamily;
            // Weight and style copy the live time or date text, so only the family differs in the
            // preview.
            preview.FontWeight = clockFont ? clock.time.FontWeight : clock.date.FontWeight;
            preview.FontStyle = clockFont ? clock.time.FontStyle : clock.date.FontStyle;
        }
        public void PickerChanged(object sender, SelectionChangedEventArgs e) {
            updatePreview();
        }
        public void AcceptClicked(object sender, RoutedEventArgs e) {
            dialog.DialogResult = true;
        }
    }
    private sealed class PresetDialogScope {
        public Window dialog;
        public ListBox picker;
        public PresetDialogScope() {
        }
        public void ImportClicked(object sender, RoutedEventArgs e) {
            dialog.DialogResult = true;
        }
        public void ListDoubleClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // A press closes the dialog only when it lands inside a ListBoxItem, so clicks on
            // blank space or the scrollbar do nothing.
            if (ItemsControl.ContainerFromElement(picker, e.OriginalSource as DependencyObject) is ListBoxItem) dialog.DialogResult = true;
        }
        public void DialogLoaded(object sender, RoutedEventArgs e) {
            // Puts keyboard focus on the list so its selection can be changed with the keyboard at
            // once.
            picker.Focus();
        }
    }
}
