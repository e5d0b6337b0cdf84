/*
 * Prepares the localized strings, then builds and starts the clock window. Language catalogs are
 * read from resource files in the languages folder, and one is chosen from the Windows region and
 * the current cultures; L then looks up text in that catalog. Main either runs a scheduled alarm,
 * runs the self-checks, or shows the clock inside a named mutex. The constructor builds the
 * window's visual tree and wires pointer handlers that pan the background image or drag the
 * window, plus chrome that appears on input and hides after a five-second timer. Saved settings
 * are read and written only when Main passes no arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Shell;
using System.Windows.Interop;
using Drawing = System.Drawing;
using DrawingColor = System.Drawing.Color;

using Binding = System.Windows.Data.Binding;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using Forms = System.Windows.Forms;
using Image = System.Windows.Controls.Image;
using Line = System.Windows.Shapes.Line;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

internal sealed partial class DesktopClock : Window {
	/// <summary>
	/// Rebuilds availableLanguages from scratch. Files are read in case-insensitive name order, and
	/// only the first catalog for each code is kept, so an earlier file wins over a later one with
	/// the same code. An IO, access or security error stops the scan but keeps the catalogs already
	/// added.
	/// </summary>
	private static void DiscoverLanguages(string folder) {
		availableLanguages.Clear();
		try {
			string[] files = Directory.GetFiles(folder, "*.resx", SearchOption.TopDirectoryOnly);
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			foreach (string file in files) {
				LanguageCatalog catalog = ReadLanguageFile(file);
				// A null catalog from ReadLanguageFile is skipped. The duplicate check ignores
				// case, so "EN" and "en" count as the same code.
				if (catalog != null && !availableLanguages.Exists(item => string.Equals(item.Code, catalog.Code, StringComparison.OrdinalIgnoreCase))) availableLanguages.Add(catalog);
			}
		} catch (IOException) {
		} catch (UnauthorizedAccessException) {
		} catch (SecurityException) {
		}
		// A bare English entry is added whenever no catalog has the code "en", so ActivateLanguage
		// always has an English fallback once discovery has run. The final sort orders the list by
		// code, not by file name.
		if (!availableLanguages.Exists(item => item.Code == "en")) availableLanguages.Add(new LanguageCatalog { Code = "en", Name = "English" });
		availableLanguages.Sort((left, right) => StringComparer.OrdinalIgnoreCase.Compare(left.Code, right.Code));
	}

	/// <summary>
	/// Asks Windows for the user's geographic region through GetUserDefaultGeoName, using a
	/// 16-character buffer; a positive return means characters were written. On systems without
	/// that entry point, it falls back to the current RegionInfo. If RegionInfo throws
	/// ArgumentException, the result is "".
	/// </summary>
	private static string WindowsRegionCode() {
		StringBuilder value = new StringBuilder(16);
		try {
			if (GetUserDefaultGeoName(value, value.Capacity) > 0) return value.ToString();
		} catch (EntryPointNotFoundException) {
		}
		try { return global::System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName; } catch (ArgumentException) { return ""; }
	}

	/// <summary>
	/// Walks up the culture's parent chain until it reaches the invariant culture, matching catalog
	/// codes exactly but ignoring case. For example, "fr-CA" is tried first, then "fr". Returns
	/// null when no level has a catalog.
	/// </summary>
	private static LanguageCatalog FindLanguage(global::System.Globalization.CultureInfo culture) {
		while (!culture.Equals(global::System.Globalization.CultureInfo.InvariantCulture)) {
			LanguageCatalog catalog = availableLanguages.Find(item => item.Code.Equals(culture.Name, StringComparison.OrdinalIgnoreCase));
			if (catalog != null) return catalog;
			culture = culture.Parent;
		}
		return null;
	}

	/// <summary>
	/// Neutral cultures such as "fr" have no region, so they never match. Any culture name that
	/// RegionInfo rejects also counts as no match, because the ArgumentException is caught.
	/// </summary>
	private static bool CultureMatchesRegion(global::System.Globalization.CultureInfo culture, string region) {
		try { return !culture.IsNeutralCulture && string.Equals(new global::System.Globalization.RegionInfo(culture.Name).TwoLetterISORegionName, region, StringComparison.OrdinalIgnoreCase); } catch (ArgumentException) { return false; }
	}

	/// <summary>
	/// Picks a language code in this order: the formats culture if it belongs to the region, then
	/// the display culture if it does, then the first specific culture of that region that has a
	/// catalog. If the formats or display culture matches the region but has no catalog, the result
	/// is "en" and the culture scan is skipped.
	/// </summary>
	private static string SelectRegionalLanguage(string region, global::System.Globalization.CultureInfo formats, global::System.Globalization.CultureInfo display) {
		global::System.Globalization.CultureInfo culture = CultureMatchesRegion(formats, region) ? formats : CultureMatchesRegion(display, region) ? display : null;
		if (culture != null) {
			LanguageCatalog catalog = FindLanguage(culture);
			return catalog == null ? "en" : catalog.Code;
		}
		List<global::System.Globalization.CultureInfo> cultures = new List<global::System.Globalization.CultureInfo>(global::System.Globalization.CultureInfo.GetCultures(global::System.Globalization.CultureTypes.SpecificCultures));
		// Ordinal name order makes the result the same on every run when several cultures share
		// one region; the first one by name that has a catalog is chosen.
		cultures.Sort((left, right) => StringComparer.Ordinal.Compare(left.Name, right.Name));
		foreach (global::System.Globalization.CultureInfo candidate in cultures) if (CultureMatchesRegion(candidate, region)) {
			LanguageCatalog catalog = FindLanguage(candidate);
			if (catalog != null) return catalog.Code;
		}
		return "en";
	}

	/// <summary>
	/// An unknown code falls back to the "en" entry. useJapanese is set for "ja" and for any "ja-"
	/// tag, whose prefix is compared ignoring case. The date culture is derived from the chosen
	/// code together with the current culture and the Windows region.
	/// </summary>
	private static void ActivateLanguage(string code) {
		activeLanguage = availableLanguages.Find(item => string.Equals(item.Code, code, StringComparison.OrdinalIgnoreCase));
		if (activeLanguage == null) activeLanguage = availableLanguages.Find(item => item.Code == "en");
		useJapanese = ActiveLanguageCode == "ja" || ActiveLanguageCode.StartsWith("ja-", StringComparison.OrdinalIgnoreCase);
		languageDateCulture = DateCultureForLanguage(ActiveLanguageCode, global::System.Globalization.CultureInfo.CurrentCulture, WindowsRegionCode());
	}

	/// <summary>
	/// The order matters: the folder must exist before discovery, and discovery must fill
	/// availableLanguages before a code can be selected and activated. CurrentCulture serves as the
	/// formats culture and CurrentUICulture as the display culture.
	/// </summary>
	private static void InitializeLanguages() {
		EnsureLocalFolder(LanguagesFolder);
		DiscoverLanguages(LanguagesFolder);
		ActivateLanguage(SelectRegionalLanguage(WindowsRegionCode(), global::System.Globalization.CultureInfo.CurrentCulture, global::System.Globalization.CultureInfo.CurrentUICulture));
	}

	/// <summary>
	/// Uses the same native region lookup as WindowsRegionCode, but compares the result to "JP"
	/// ignoring case. Unlike WindowsRegionCode, its RegionInfo fallback has no catch around it.
	/// </summary>
	private static bool IsJapanRegion() {
		StringBuilder value = new StringBuilder(16);
		try {
			if (GetUserDefaultGeoName(value, value.Capacity) > 0) return string.Equals(value.ToString(), "JP", StringComparison.OrdinalIgnoreCase);
		} catch (EntryPointNotFoundException) {
		}
		return string.Equals(global::System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName, "JP", StringComparison.OrdinalIgnoreCase);
	}

	private static string LanguageStringKey(string text) {
		bool useEscapes = false;
		foreach (char value in text) if (value > 127) {
			useEscapes = true;
			break;
		}
		if (!useEscapes) return text;
		string replaced = text.Replace("…", "...").Replace("↑", "[Up]").Replace("↗", "[UpRight]").Replace("→", "[Right]").Replace("↘", "[DownRight]").Replace("↓", "[Down]").Replace("↙", "[DownLeft]").Replace("←", "[Left]").Replace("↖", "[UpLeft]");
		StringBuilder escaped = new StringBuilder();
		foreach (char value in replaced) {
			if (value <= 127) escaped.Append(value);
			else escaped.Append("\\u").Append(((int)value).ToString("X4", global::System.Globalization.CultureInfo.InvariantCulture));
		}
		return escaped.ToString();
	}

	/// <summary>
	/// Tries the escaped key first and then the raw English text. With no active catalog,
	/// useJapanese chooses between the Japanese and English arguments. When a catalog is active but
	/// lacks the key, the English text is returned even if useJapanese is set.
	/// </summary>
	private static string L(string japaneseText, string englishText) {
		string translated;
		if (activeLanguage != null && (activeLanguage.Strings.TryGetValue(LanguageStringKey(englishText), out translated) || activeLanguage.Strings.TryGetValue(englishText, out translated))) return translated;
		return activeLanguage == null && useJapanese ? japaneseText : englishText;
	}

	/// <summary>
	/// WPF needs the single-threaded apartment for its UI thread.
	/// </summary>
	[STAThread]
	private static void Main(string[] args) {
		// The "--check" run skips language setup, so activeLanguage stays null there and L falls
		// back to useJapanese.
		if (args.Length == 0 || args[0] != "--check") InitializeLanguages();
		Application application = new Application();
		// Saved settings are used only with no arguments, so the scheduled-alarm run, the check
		// run and any run with other arguments all start from defaults. Any argument list other
		// than the two single recognized ones still shows the clock. The mutex is created unowned,
		// kept open while application.Run lasts, and disposed when it returns.
		DesktopClock clock = new DesktopClock(args.Length == 0);
		if (args.Length == 1 && args[0] == ScheduledAlarmArgument) clock.RunScheduledAlarm(application);
		else if (args.Length == 1 && args[0] == "--check") { clock.Check(); CheckLocalizedSettings(); }
		else using (new Mutex(false, RunningClockName())) application.Run(clock);
	}

	/// <summary>
	/// Builds a normal clock, with world clock rendering turned off.
	/// </summary>
	private DesktopClock(bool useSavedSettings) : this(useSavedSettings, false) { }

	/// <summary>
	/// Every field is created before settings are restored, because RestoreSettings and the
	/// handlers below write into these objects.
	/// </summary>
	private DesktopClock(bool useSavedSettings, bool renderWorldClock) {
		worldRegionIndex = DefaultWorldRegion();
		worldCard = new Grid { Margin = new Thickness(0, 12, 0, 0), Visibility = Visibility.Collapsed };
		worldTitle = new TextBlock { TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.NoWrap };
		worldClockDisplay = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
		worldTitleView = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Margin = new Thickness(0) };
		worldDifference = new TextBlock { TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.NoWrap };
		worldDifferenceView = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Margin = new Thickness(0, 4, 0, 8) };
		worldDifferenceSlot = new Border();
		worldDifferenceOverlay = new Canvas { IsHitTestVisible = false };
		worldSeparator = new Border { Height = 1, Margin = new Thickness(0, 0, 0, 12) };
		worldNormalView = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
		layout = new StackPanel { Margin = new Thickness(12) };
		date = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
		time = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, FontFamily = DefaultTimeFont };
		face = new Canvas { Width = 220, Height = 220, HorizontalAlignment = HorizontalAlignment.Center };
		analogPeriod = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
		digitalPeriod = new Run();
		// This five-second timer drives the auto-hide of the title bar and settings button.
		hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
		showAnalogPeriod = true;
		dial = new Viewbox { HorizontalAlignment = HorizontalAlignment.Center };
		// The pivot (110, 110) is the centre of the 220 by 220 face canvas, so the hands turn
		// about the dial's centre.
		hour = new RotateTransform(0, 110, 110);
		minute = new RotateTransform(0, 110, 110);
		second = new RotateTransform(0, 110, 110);
		hands = new Line[3];
		dialNumbers = new TextBlock[12];
		dialBars = new Line[12];
		alarms = new AlarmPreset[AlarmCount];
		alarmLastDates = new DateTime[AlarmCount];
		pendingAlarms = new Queue<AlarmPreset>();
		alarmElapsed = new Stopwatch();
		alarmStop = new Button { Content = L("アラームを停止", "Stop alarm"), Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 5, 0, 0) };
		alarmPreviewTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
		// Each 150 ms tick calls Update(false).
		timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
		imageMatte = new Border();
		windowSurface = new Border { CornerRadius = ClockCornerRadius };
		wallpaperView = new Viewbox { Margin = new Thickness(32), Stretch = Stretch.None };
		fullscreenHost = new Grid();
		fullscreenPlacement = 4;
		// Both pan coordinates start at 0.5, the midpoint of each axis.
		imagePan = new Point(0.5, 0.5);
		pannedImagePath = "";
		// Passing true keeps the user's overrides from Windows regional settings in the date
		// culture.
		windowsDateCulture = new global::System.Globalization.CultureInfo(global::System.Globalization.CultureInfo.CurrentCulture.Name, true);
		handColors = new Color?[3];
		digitalParts = new Run[] { new Run(), new Run(), new Run() };
		digitalSeparators = new Run[] { new Run(":"), new Run(":") };
		dialOutline = new ClockOutline { Width = 220, Height = 220 };
		digitalOutline = new ClockOutline();
		digitalDisplay = new Grid { HorizontalAlignment = HorizontalAlignment.Center };
		// An alpha of 1 keeps the panel practically invisible, yet hit-testable, so presses on
		// empty areas of the transparent window still reach the drag handlers.
		tint = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
		digitalFrame = new Border { BorderThickness = new Thickness(2) };
		brandName = "";
		brandText = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold, TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
		brandBar = new Border { Padding = new Thickness(8, 5, 8, 5), Margin = new Thickness(0, 0, 0, 6), BorderThickness = new Thickness(0, 0, 0, 1), Width = 300, MinHeight = 30 };
		refreshSettingsControls = new List<Action>();
		appearances = new[] { new Appearance(), new Appearance() };
		randomAppearance = new Random();
		randomHistory = new List<string>();
		helpTargets = new Dictionary<string, FrameworkElement>(StringComparer.Ordinal);
		worldRenderer = renderWorldClock;
		if (worldRenderer) ShowInTaskbar = false;
		persistentSettings = useSavedSettings;
		automaticTheme = SelectAutomaticTheme(DateTime.Now);
		if (useSavedSettings) {
			string rawSettingsTheme = ReadStoredSettings("SettingsTheme");
			SettingsTheme restoredSettingsTheme;
			// Enum.TryParse also accepts numeric text such as "99", which IsDefined then rejects.
			// In that case the default theme stays.
			if (Enum.TryParse(rawSettingsTheme, out restoredSettingsTheme) && Enum.IsDefined(typeof(SettingsTheme), restoredSettingsTheme))
				settingsTheme = restoredSettingsTheme;
		}
		Title = "Desktop Clock";
		WindowStyle = WindowStyle.None;
		ResizeMode = ResizeMode.NoResize;
		// WPF allows a transparent window only with WindowStyle.None, which is set just above.
		AllowsTransparency = true;
		Topmost = true;
		SizeToContent = SizeToContent.WidthAndHeight;
		MinWidth = 344;
		// RestoreSettings runs only for saved settings. Its result chooses manual placement;
		// otherwise the window starts centred.
		bool restorePosition = useSavedSettings && RestoreSettings();
		WindowStartupLocation = restorePosition ? WindowStartupLocation.Manual : WindowStartupLocation.CenterScreen;
		Background = Brushes.Transparent;
		windowSurface.Child = layout;
		imageMatte.Child = windowSurface;
		// The visual nesting is imageMatte, then windowSurface, then layout.
		Content = imageMatte;
		layout.Background = tint;

		// Pan state lives in these locals, which the handlers below capture. Each press resets it.
		Point panStart = new Point();
		Point panOrigin = new Point();
		Vector panOverflow = new Vector();
		// Preview events tunnel from the root down, so windowSurface sees a press before layout
		// does. Outside wallpaper mode, layout's handler then takes the mouse capture and the
		// press drags the window. In wallpaper mode the surface keeps the capture and the press
		// pans the image.
		windowSurface.PreviewMouseLeftButtonDown += (sender, e) => {
			panStart = Mouse.GetPosition(windowSurface);
			panOrigin = imagePan;
			panOverflow = new Vector();
			windowSurface.CaptureMouse();
		};
		windowSurface.MouseMove += (sender, e) => {
			if (!windowSurface.IsMouseCaptured) return;
			Point current = Mouse.GetPosition(windowSurface);
			Size travel = PanTravelSize();
			double overflowX = panOverflow.X;
			double overflowY = panOverflow.Y;
			// The overflow values carry the distance dragged past an edge from one move to the
			// next, within the same press.
			double x = DragPanAxis(current.X, panStart.X, travel.Width, windowSurface.ActualWidth, panOrigin.X, ref overflowX);
			double y = DragPanAxis(current.Y, panStart.Y, travel.Height, windowSurface.ActualHeight, panOrigin.Y, ref overflowY);
			panOverflow = new Vector(overflowX, overflowY);
			imagePan = new Point(x, y);
			ApplyImagePan();
			// Marking the move handled keeps it from bubbling further.
			e.Handled = true;
		};
		windowSurface.PreviewMouseLeftButtonUp += (sender, e) => { if (windowSurface.IsMouseCaptured) windowSurface.ReleaseMouseCapture(); };
		windowSurface.SizeChanged += (sender, e) => ApplyImagePan();
		// World clock fitting is queued, not done here, on every resize and move.
		SizeChanged += (sender, e) => QueueWorldClockFit();
		LocationChanged += (sender, e) => QueueWorldClockFit();
		// LayoutUpdated fires after every layout pass, so the fullscreen difference label is
		// repositioned often.
		LayoutUpdated += (sender, e) => PositionFullscreenWorldDifference();
		Point dragOrigin = new Point();
		layout.PreviewMouseLeftButtonDown += (sender, e) => {
			if (wallpaperMode) return;
			// dragOrigin is in window coordinates and is never updated. Each move shifts the
			// window by the pointer's offset, which brings that offset back to zero. For example,
			// from origin (10, 10) a pointer at (15, 12) adds 5 to Left and 2 to Top.
			dragOrigin = Mouse.GetPosition(this);
			layout.CaptureMouse();
		};
		layout.MouseMove += (sender, e) => {
			if (!layout.IsMouseCaptured) return;
			Point current = Mouse.GetPosition(this);
			Left += current.X - dragOrigin.X;
			Top += current.Y - dragOrigin.Y;
		};
		// The world clock is refitted once the drag ends.
		layout.PreviewMouseLeftButtonUp += (sender, e) => { if (layout.IsMouseCaptured) layout.ReleaseMouseCapture(); QueueWorldClockFit(); };

		DockPanel top = new DockPanel();
		clockChrome = top;
		Button close = new Button { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Content = "×", Width = 26, Height = 25, ToolTip = L("閉じる", "Close") };
		closeButton = close;
		// The template is a transparent Border holding a centred ContentPresenter, which removes
		// the default button chrome. Because the brush is Transparent rather than null, the whole
		// button area stays clickable. The minimize and settings buttons reuse this template.
		FrameworkElementFactory closeBackground = new FrameworkElementFactory(typeof(Border));
		closeBackground.SetValue(Border.BackgroundProperty, Brushes.Transparent);
		FrameworkElementFactory closePresenter = new FrameworkElementFactory(typeof(ContentPresenter));
		closePresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
		closePresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
		closeBackground.AppendChild(closePresenter);
		close.Template = new ControlTemplate(typeof(Button)) { VisualTree = closeBackground };
		close.Cursor = Cursors.Arrow;
		// Right-docked children stack inward in the order added, so Close sits at the far right
		// with Minimize to its left. The title is added last, and as the last child it fills the
		// remaining space.
		DockPanel.SetDock(close, Dock.Right);
		close.Click += (sender, e) => Close();
		top.Children.Add(close);
		minimizeButton = new Button {
			Content = "−",
			Width = 26,
			Height = 25,
			BorderThickness = new Thickness(0),
			Background = Brushes.Transparent,
			Template = close.Template,
			ToolTip = L("最小化", "Minimize")
		};
		AutomationProperties.SetName(minimizeButton, L("最小化", "Minimize"));
		DockPanel.SetDock(minimizeButton, Dock.Right);
		minimizeButton.Cursor = Cursors.Arrow;
		minimizeButton.Click += (sender, e) => WindowState = WindowState.Minimized;
		top.Children.Add(minimizeButton);
		TextBlock title = new TextBlock { Text = "Desktop Clock", VerticalAlignment = VerticalAlignment.Center };
		top.Children.Add(title);
		// Layout children end up in this order: title bar, brand bar, date, dial, analog period,
		// digital display, world card, alarm stop button and settings button.
		layout.Children.Add(top);
		// These bindings make the brand text follow the date's font and colour.
		brandText.SetBinding(TextBlock.FontFamilyProperty, new Binding("FontFamily") { Source = date });
		brandText.SetBinding(TextBlock.FontWeightProperty, new Binding("FontWeight") { Source = date });
		brandText.SetBinding(TextBlock.FontStyleProperty, new Binding("FontStyle") { Source = date });
		brandText.SetBinding(TextBlock.ForegroundProperty, new Binding("Foreground") { Source = date });
		brandBar.Child = brandText;
		layout.Children.Add(brandBar);
		// The brand bar follows the layout's width, with a floor of 1 pixel.
		layout.SizeChanged += (sender, e) => brandBar.Width = Math.Max(1, layout.ActualWidth);
		date.TextAlignment = TextAlignment.Center;
		date.HorizontalAlignment = HorizontalAlignment.Stretch;
		layout.Children.Add(date);
		dial.Child = face;
		layout.Children.Add(dial);
		layout.Children.Add(analogPeriod);
		// Builds the digital time as part, separator, part, separator, part, then the period, as
		// in "12:34:56".
		for (int i = 0; i < digitalParts.Length; i++) {
			if (i > 0) time.Inlines.Add(digitalSeparators[i - 1]);
			time.Inlines.Add(digitalParts[i]);
		}
		time.Inlines.Add(digitalPeriod);
		digitalFrame.Child = time;
		// The outline is added before the frame, so it draws underneath it.
		digitalDisplay.Children.Add(digitalOutline);
		digitalDisplay.Children.Add(digitalFrame);
		layout.Children.Add(digitalDisplay);
		BuildFace();
		Button menu = new Button {
			Content = "⚙",
			FontFamily = new FontFamily("Segoe UI Symbol"),
			FontSize = 19,
			Width = 32,
			Height = 28,
			BorderThickness = new Thickness(0),
			Background = Brushes.Transparent,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0, 8, 0, 0),
			ToolTip = L("設定", "Settings"),
			Template = close.Template
		};
		menuButton = menu;
		AutomationProperties.SetName(menu, L("設定", "Settings"));
		menu.Cursor = Cursors.Arrow;
		menu.Click += (sender, e) => ShowSettings();
		alarmStop.Click += (sender, e) => StopAlarms();
		// As a window-level preview handler, this runs before any other press handler. While an
		// alarm rings, marking the press handled stops it, and the press never starts a drag or
		// pan.
		PreviewMouseLeftButtonDown += (sender, e) => { if (ringingAlarm != null) { e.Handled = true; StopAlarms(); } };

		StackPanel world = new StackPanel();
		worldTitleView.Child = worldTitle;
		worldDifferenceView.Child = worldDifference;
		world.Children.Add(worldSeparator);
		world.Children.Add(worldTitleView);
		worldDifferenceSlot.Child = worldDifferenceView;
		world.Children.Add(worldDifferenceSlot);
		world.Children.Add(worldClockDisplay);
		worldCard.Children.Add(world);
		layout.Children.Add(worldCard);
		layout.Children.Add(alarmStop);
		layout.Children.Add(menu);

		// The chrome may hide only while neither a window drag nor an image pan holds the mouse.
		Func<bool> canHideChrome = () => !layout.IsMouseCaptured && !windowSurface.IsMouseCaptured;
		// Restarts the five-second countdown. It is not started while an alarm rings or while a
		// drag is in progress.
		Action startHideCountdown = () => {
			hideTimer.Stop();
			if (ringingAlarm != null || canHideChrome == null || !canHideChrome()) return;
			hideTimer.Start();
		};
		Action hideChrome = () => {
			hideTimer.Stop();
			top.Visibility = Visibility.Collapsed;
			menu.Visibility = Visibility.Collapsed;
			brandChromeHidden = true;
			ApplyBrandVisibility();
		};
		Action showChrome = () => {
			top.Visibility = Visibility.Visible;
			menu.Visibility = Visibility.Visible;
			if (brandChromeHidden) {
				brandChromeHidden = false;
				ApplyBrandVisibility();
			}
			startHideCountdown();
		};
		// Escape first stops a ringing alarm, otherwise leaves wallpaper mode. Any other key,
		// including Escape when neither applies, shows the chrome.
		PreviewKeyDown += (sender, e) => { if (e.Key == Key.Escape && ringingAlarm != null) { e.Handled = true; StopAlarms(); } else if (e.Key == Key.Escape && wallpaperMode) { e.Handled = true; ExitWallpaper(); } else showChrome(); };
		MouseEnter += (sender, e) => showChrome();
		Point? lastPointerPosition = null;
		// Whether a move reveals the chrome depends on the previous position. That position is
		// cleared on MouseLeave, so the first move after re-entering compares against null.
		PreviewMouseMove += (sender, e) => { Point position = e.GetPosition(this); if (ShouldRevealChromeFromPointerMove(lastPointerPosition, position)) showChrome(); lastPointerPosition = position; };
		MouseLeave += (sender, e) => { lastPointerPosition = null; startHideCountdown(); };
		// If hiding is blocked when the timer fires, the countdown starts over, so the chrome
		// waits until the drag ends.
		hideTimer.Tick += (sender, e) => {
			if (canHideChrome != null && canHideChrome()) hideChrome();
			else
				startHideCountdown();
		};
		// Applies the digital or analog mode, which RestoreSettings may already have changed.
		SetDigital(digital);
		alarmPreviewTimer.Tick += (sender, e) => StopAlarmPreview();
		// A null value loads the default alarms.
		LoadAlarms(useSavedSettings ? ReadStoredSettings(AlarmSettingsValue) : null);
		timer.Tick += delegate { Update(false); };
		// After the first full update the title bar starts hidden. A restored window is kept on
		// screen and its fullscreen state is reapplied; a centred one is not.
		Loaded += delegate {
			Update(true);
			top.Visibility = Visibility.Collapsed;
			if (restorePosition) { KeepWindowVisible(); ApplyRequestedFullscreen(); }
			QueueWorldClockFit();
		};
		// Settings are saved on closing only for the instance that loaded them.
		if (useSavedSettings) Closing += (sender, e) => SaveSettings();
		// Closing stops the timers, the preview, the ringing alarms and the world clock.
		Closed += (sender, e) => { timer.Stop(); hideTimer.Stop(); StopAlarmPreview(); StopAlarms(); ClearWorldClock(); };
	}
	/// <summary>
	/// The alarm editor is built lazily on the first visibility change while it has no content.
	/// Later changes in either direction stop any running sound preview.
	/// </summary>
	private void AddAlarmSettings(Panel panel) {
		SettingsHeading(panel, L("アラーム", "Alarms"), null);
		ContentControl editor = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
		editor.IsVisibleChanged += delegate {
			if (editor.Content == null) BuildAlarmEditor(editor); else StopAlarmPreview();
		};
		panel.Children.Add(editor);
	}
}
