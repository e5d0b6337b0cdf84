/*
 * Enumerates the selectable settings color themes, including seasonal, time-of-day and automatic
 * choices.
 */
using System.Windows;

internal sealed partial class DesktopClock : Window {
    private enum SettingsTheme {
        Light,
        Dark,
        Spring,
        Summer,
        Autumn,
        Winter,
        Morning,
        Day,
        Night,
        Automatic
    }
}
