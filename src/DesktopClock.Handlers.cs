/*
 * Connects the clock window's UI events to shared helpers and supplies the labels, slider ranges
 * and current display choices used by the settings UI. Mouse-up handlers release any capture held
 * by windowSurface or layout. Size and load events queue a world clock refit, and
 * CanHideForActivation checks the same capture state, so the window is not hidden in the middle of
 * a drag. On close, both timers stop, any alarm preview and ringing alarms stop, and then the
 * world clock is cleared.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

internal sealed partial class DesktopClock : Window
{
    private void OnSurfaceMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) { if (windowSurface.IsMouseCaptured) windowSurface.ReleaseMouseCapture(); }
    private void OnSurfaceSizeChanged(object sender, SizeChangedEventArgs e) { ApplyImagePan(); }
    private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e) { QueueWorldClockFit(); }
    private void OnWindowLoaded(object sender, EventArgs e) { QueueWorldClockFit(); }
    private void OnLayoutUpdated(object sender, EventArgs e) { PositionFullscreenWorldDifference(); }
    /// <summary>
    /// Capture is released before the refit is queued, so the fit runs only after the drag on
    /// layout has ended.
    /// </summary>
    private void OnLayoutMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) { if (layout.IsMouseCaptured) layout.ReleaseMouseCapture(); QueueWorldClockFit(); }
    private void OnCloseClick(object sender, RoutedEventArgs e) { Close(); }
    private void OnMinimizeClick(object sender, RoutedEventArgs e) { WindowState = WindowState.Minimized; }
    /// <summary>
    /// Math.Max keeps the bar at least 1 wide, even when layout reports an ActualWidth of 0 because
    /// it has not been measured yet.
    /// </summary>
    private void OnLayoutSizeChanged(object sender, SizeChangedEventArgs e) { brandBar.Width = Math.Max(1, layout.ActualWidth); }
    private void OnSettingsClick(object sender, RoutedEventArgs e) { ShowSettings(); }
    private void OnStopAlarmClick(object sender, RoutedEventArgs e) { StopAlarms(); }
    /// <summary>
    /// This handler acts only while an alarm is ringing, and it marks the press handled so that no
    /// later routed handler receives it.
    /// </summary>
    private void OnRingAlarmMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { if (ringingAlarm == null) return; e.Handled = true; StopAlarms(); }
    private bool CanHideForActivation() { return !layout.IsMouseCaptured && !windowSurface.IsMouseCaptured; }
    /// <summary>
    /// WPF raises mouse moves when the layout changes under a still pointer, for example when the
    /// controls hide, so only a real move from a known position reveals them.
    /// </summary>
    private static bool ShouldRevealChromeFromPointerMove(System.Windows.Point? previous, System.Windows.Point current) { return previous.HasValue && previous.Value != current; }
    private void OnStopAlarmPreviewFinished(object sender, EventArgs e) { StopAlarmPreview(); }
    private void OnSaveSettingsRequested(object sender, System.ComponentModel.CancelEventArgs e) { SaveSettings(); }
    private void OnClosed(object sender, EventArgs e) { timer.Stop(); hideTimer.Stop(); StopAlarmPreview(); StopAlarms(); ClearWorldClock(); }

    /// <summary>
    /// Choice 0 means twelveHour and choice 1 means the other format, so IsSecondChoice(1) is true
    /// for the non-twelve-hour format.
    /// </summary>
    private int GetTimeFormatChoice() { return this.twelveHour ? 0 : 1; }
    /// <summary>
    /// Choice 1 means linked digital colors, and 0 means independent colors.
    /// </summary>
    private int GetDigitalColorModeChoice() { return linkDigitalColors ? 1 : 0; }
    private bool GetDigitalShadow() { return digitalShadow; }
    private bool GetShowAnalogPeriod() { return showAnalogPeriod; }
    private int GetDialMarkerStyle() { return dialMarkerStyle; }
    private bool GetHandsShadow() { return handsShadow; }
    private static string DateSizeLabel() { return L("日付の文字サイズ", "Date text size"); }
    /// <summary>
    /// Date size and clock size use the same slider range of 8 to 160.
    /// </summary>
    private static int DateSizeMinimum() { return 8; }
    private static int DateSizeMaximum() { return 160; }
    /// <summary>
    /// Choice indexes are zero-based: the second choice is 1, the fourth is 3 and the fifth is 4.
    /// </summary>
    private static bool IsSecondChoice(int choice) { return choice == 1; }
    private static string ClockSizeLabel() { return L("時刻の表示サイズ", "Clock size"); }
    private static int ClockSizeMinimum() { return 8; }
    private static int ClockSizeMaximum() { return 160; }
    private static string DateClockSpacingLabel() { return L("日付と時計の間隔", "Date and clock spacing"); }
    private static string DateOpacityLabel() { return L("日付の透明度", "Date transparency"); }
    /// <summary>
    /// Date and clock opacity sliders both run from 0 to 100.
    /// </summary>
    private static int DateOpacityMinimum() { return 0; }
    private static int DateOpacityMaximum() { return 100; }
    private static string ClockOpacityLabel() { return L("時刻の透明度", "Clock transparency"); }
    private static int ClockOpacityMinimum() { return 0; }
    private static int ClockOpacityMaximum() { return 100; }
    private static bool IsFourthChoice(int choice) { return choice == 3; }
    private static bool IsFifthChoice(int choice) { return choice == 4; }
}
