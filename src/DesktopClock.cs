/*
 * Holds the state of the clock window and loads interface translations. Instance fields cover the
 * analog dial and hands, the digital readout, the world-clock cards, alarm playback and
 * scheduling, background and fullscreen layout, and the settings window. Static fields hold the
 * lookup tables and export layouts that every instance shares. Style settings live in two
 * Appearance objects, one for analog and one for digital, and a block of wrapper properties sends
 * every read and write to whichever one the digital flag selects. ReadLanguageFile turns one XML
 * translation file into a LanguageCatalog of named strings, or returns null when the file cannot
 * be used.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;

sealed partial class DesktopClock : Window
{
    const string SupportAddress = "info@clockmaker.example";
    const string SupportWebsite = "https://clockmaker.example/desktopclock.html";
    readonly bool worldRenderer;
    bool worldClockMode;
    int worldRegionIndex;
    DesktopClock worldClockRenderer;
    readonly Grid worldCard;
    readonly TextBlock worldTitle;
    readonly ContentControl worldClockDisplay;
    readonly Viewbox worldTitleView, worldDifferenceView, worldNormalView;
    readonly TextBlock worldDifference;
    readonly Border worldDifferenceSlot;
    readonly Canvas worldDifferenceOverlay;
    readonly Border worldSeparator;
    bool worldFitQueued;
    /// <summary>
    /// These and the other static readonly fields declared without an initializer can only be
    /// assigned in a static constructor of this class, which runs before any member is first used.
    /// </summary>
    static readonly List<WorldRegion> WorldRegions;
    static readonly Dictionary<string, string[]> WorldCityNames;
    /// <summary>
    /// Windows API call that writes the user's geographic location name into the caller's
    /// StringBuilder. geoNameCount must match the builder's capacity, and the int result is the
    /// length reported by Windows.
    /// </summary>
    [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
    static extern int GetUserDefaultGeoName(StringBuilder geoName, int geoNameCount);

    readonly StackPanel layout;
    readonly TextBlock date;
    static readonly FontFamily DefaultTimeFont;
    readonly TextBlock time;
    readonly Canvas face;
    readonly TextBlock analogPeriod;
    readonly Run digitalPeriod;
    readonly DispatcherTimer hideTimer;
    bool twelveHour, showAnalogPeriod;
    readonly Viewbox dial;
    readonly RotateTransform hour, minute, second;
    readonly Line[] hands;
    readonly TextBlock[] dialNumbers;
    readonly Line[] dialBars;
    static readonly string[] RomanNumbers;
    static readonly string[] DialMarkerValues;
    int dialMarkerStyle;
    /// <summary>
    /// Fixed count of alarm slots, so arrays indexed per alarm are expected to hold this many
    /// entries.
    /// </summary>
    const int AlarmCount = 3;
    bool useAlarmScheduler;
    const string AlarmSettingsValue = "Alarms";
    const string ScheduledAlarmArgument = "--scheduled-alarm";
    /// <summary>
    /// The concatenation ends the prefix with a newline, so the text that follows it starts on its
    /// own line.
    /// </summary>
    const string ScheduledAlarmPrefix = "scheduler" + "\n";
    static readonly int[] AlarmDurations;
    static readonly string PresetFolder, BackgroundImagesFolder, AlarmSoundsFolder;
    readonly AlarmPreset[] alarms;
    /// <summary>
    /// Parallel to alarms by index: entry i belongs to alarm slot i.
    /// </summary>
    readonly DateTime[] alarmLastDates;
    readonly Queue<AlarmPreset> pendingAlarms;
    readonly Stopwatch alarmElapsed;
    readonly Button alarmStop;
    DateTime lastAlarmMinute;
    Action closeAlarmEditor;
    bool alarmSaveInProgress;
    Action resetAlarmSaveState;
    Action<int> oneTimeAlarmConsumed;
    AlarmPreset ringingAlarm;
    MediaPlayer alarmPlayer, alarmPreviewPlayer;
    Button alarmPreviewButton;
    bool playingPreviewSystemSound;
    readonly DispatcherTimer alarmPreviewTimer;
    bool playingSystemSound;
    /// <summary>
    /// Three flag bits ORed together for the winmm PlaySoundW call, giving 0x10009. They are
    /// combined in a const so every looping call passes the same set.
    /// </summary>
    const uint LoopSystemSoundFlags = 0x00000001u | 0x00000008u | 0x00010000u;
    /// <summary>
    /// CharSet.Unicode matches the wide-character W entry point, so .NET strings are marshalled as
    /// UTF-16 without conversion. The bool result reports whether Windows accepted the request.
    /// </summary>
    [DllImport("winmm.dll", CharSet=CharSet.Unicode)]
    static extern bool PlaySoundW(string sound, IntPtr module, uint flags);
    readonly DispatcherTimer timer;
    static readonly int[] DateSizes, TimeSizes;
    bool digitalShadow, handsShadow;
    /// <summary>
    /// 127 is 2^7 − 1, seven low bits all set. A bit mask with one bit per weekday has all seven
    /// days selected at this value.
    /// </summary>
    const int AllAlarmWeekdays = 127;
    /// <summary>
    /// Same RGB as DefaultGradientEnd, so a default gradient ends on the default background colour.
    /// </summary>
    static readonly Color DefaultBackground = Color.FromRgb(0x24, 0x24, 0x24);
    static readonly CornerRadius ClockCornerRadius = new CornerRadius(8);
    readonly Border imageMatte;
    readonly Border windowSurface;
    readonly Viewbox wallpaperView;
    readonly Grid fullscreenHost;
    int fullscreenPlacement;
    /// <summary>
    /// Three names, so a placement index outside 0..2 has no matching entry.
    /// </summary>
    static readonly string[] FullscreenPlacementValues = new string[] { "Window", "Screen", "All" };
    Rect fullscreenBounds;
    bool wallpaperMode;
    bool? requestedFullscreen;
    /// <summary>
    /// normalPosition starts at NaN. Because NaN never compares equal to anything, including
    /// itself, an unset position must be detected with Double.IsNaN rather than with ==.
    /// </summary>
    Point imagePan = new Point(0, 0), normalPosition = new Point(Double.NaN, Double.NaN);
    string pannedImagePath;
    Color? customTimeColor;
    static readonly Thickness DateGap = new Thickness(0, 6, 0, 0);
    readonly CultureInfo windowsDateCulture;
    /// <summary>
    /// The three patterns differ only in separator. In .NET custom formats, "/" is replaced by the
    /// culture's date separator, while "." and "-" are printed literally, so only the first pattern
    /// can change with the culture.
    /// </summary>
    static readonly string[] FixedDateFormats = new string[] { "yyyy/MM/dd", "yyyy.MM.dd", "yyyy-MM-dd" };
    /// <summary>
    /// Four optional colours, all null at construction. A null entry holds no custom colour for
    /// that slot.
    /// </summary>
    readonly Color?[] handColors = new Color?[4];
    bool linkDigitalColors;
    readonly Run[] digitalParts, digitalSeparators;
    bool compactMode;
    readonly ClockOutline dialOutline, digitalOutline;
    readonly Grid digitalDisplay;
    string lastTime;
    readonly Brush tint;
    readonly Border digitalFrame;
    static readonly Color DefaultGradientEnd = Color.FromRgb(0x24, 0x24, 0x24);
    /// <summary>
    /// Sixteen points, the same count as GradientDirectionValues, so an index valid for one array
    /// is valid for the other.
    /// </summary>
    static readonly Point[] GradientEnds = new Point[] {
        new Point(0, 0), new Point(1, 0), new Point(0, 0), new Point(0, 1), new Point(0, 0),
        new Point(1, 0), new Point(1, 1), new Point(0, 1), new Point(0, 0), new Point(0, 1), new Point(1, 1), new Point(0.5, 0.5), new Point(0.5, 0), new Point(0, 1), new Point(1, 0), new Point(0, 0)
    };
    /// <summary>
    /// Index 0 is "SingleColor"; DefaultGradientDirection (3) selects "LeftToRight" in this list.
    /// </summary>
    static readonly string[] GradientDirectionValues = new string[] {
        "SingleColor", "TopToBottom", "TopLeftDown", "LeftToRight", "TopRightDown", "BottomToTopRight",
        "RightToLeft", "TopLeftUp", "BottomToTop", "TopLeftRight", "BottomRightUp", "RadialCenter", "RadialTop", "RadialBottom", "RadialLeft", "RadialRight"
    };
    /// <summary>
    /// Together with GlobalExportFields and DigitalExportFields, this array lists every integer
    /// from 0 to 37 exactly once (10 + 11 + 17 = 38 entries), so each field index belongs to
    /// exactly one section. The entries are deliberately out of numeric order, and a new index must
    /// go into exactly one of the three arrays.
    /// </summary>
    static readonly int[] AnalogExportFields = new int[] { 1, 2, 5, 11, 10, 17, 6, 7, 12, 37 };
    const int DefaultDateSize = 16;
    const int DefaultTimeSize = 48;
    const int GradientBackground = 4;
    const int ImageBackground = 5;
    const int DefaultGradientDirection = 3;
    /// <summary>
    /// An offset moved in steps of 5 reaches the 95 cap after 19 steps.
    /// </summary>
    const int GradientOffsetStep = 5;
    const int MaxGradientOffset = 95;
    bool digital;
    string brandName;
    bool brandChromeHidden;
    FrameworkElement clockChrome;
    readonly TextBlock brandText;
    readonly Border brandBar;
    Button menuButton;
    Window settingsWindow;
    readonly bool persistentSettings;
    readonly List<Action> refreshSettingsControls = new List<Action>();
    bool refreshingSettings;
    const string SettingsPanelBrushKey = "SettingsPanel";
    const string SettingsCardBrushKey = "SettingsCard";
    const string SettingsBorderBrushKey = "SettingsBorder";
    const string SettingsTextBrushKey = "SettingsText";
    /// <summary>
    /// XAML resource dictionary that restyles Button, TabItem, ComboBoxItem and ComboBox, and adds
    /// a keyed "SettingsSwitch" CheckBox template. Every colour comes through DynamicResource
    /// (SettingsPanel, SettingsCard, SettingsBorder, SettingsText, SettingsHover, SettingsAccent,
    /// SettingsSwitchThumbOn), so replacing those brushes retints the controls without reloading
    /// the styles. The ComboBox popup must keep the name PART_Popup, the template part WPF's
    /// ComboBox looks for. Its ToggleButton is bound TwoWay to IsDropDownOpen so clicks open and
    /// close the list.
    /// </summary>
    const string SettingsStyles = "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\r\n xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">\r\n <Style TargetType=\"Button\">\r\n  <Setter Property=\"Foreground\" Value=\"{DynamicResource SettingsText}\"/>\r\n  <Setter Property=\"Template\"><Setter.Value>\r\n   <ControlTemplate TargetType=\"Button\">\r\n    <Border x:Name=\"surface\" Background=\"{DynamicResource SettingsPanel}\" BorderBrush=\"{DynamicResource SettingsBorder}\"\r\n     BorderThickness=\"1\" CornerRadius=\"5\" Padding=\"{TemplateBinding Padding}\">\r\n     <ContentPresenter HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" RecognizesAccessKey=\"True\"/>\r\n    </Border>\r\n    <ControlTemplate.Triggers>\r\n     <Trigger Property=\"IsMouseOver\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsHover}\"/></Trigger>\r\n     <Trigger Property=\"IsKeyboardFocused\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/></Trigger>\r\n     <Trigger Property=\"IsPressed\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/></Trigger>\r\n     <Trigger Property=\"IsEnabled\" Value=\"False\"><Setter TargetName=\"surface\" Property=\"Opacity\" Value=\"0.5\"/></Trigger>\r\n    </ControlTemplate.Triggers>\r\n   </ControlTemplate>\r\n  </Setter.Value></Setter>\r\n </Style>\r\n <Style TargetType=\"TabItem\">\r\n  <Setter Property=\"Template\"><Setter.Value>\r\n   <ControlTemplate TargetType=\"TabItem\">\r\n    <Border x:Name=\"surface\" Background=\"{DynamicResource SettingsPanel}\" BorderBrush=\"{DynamicResource SettingsBorder}\"\r\n     BorderThickness=\"1\" CornerRadius=\"5,5,0,0\" Padding=\"{TemplateBinding Padding}\" Margin=\"0,0,3,0\">\r\n     <ContentPresenter ContentSource=\"Header\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" RecognizesAccessKey=\"True\"/>\r\n    </Border>\r\n    <ControlTemplate.Triggers>\r\n     <Trigger Property=\"IsMouseOver\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsHover}\"/></Trigger>\r\n     <Trigger Property=\"IsSelected\" Value=\"True\">\r\n      <Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsCard}\"/>\r\n      <Setter TargetName=\"surface\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/>\r\n     </Trigger>\r\n     <Trigger Property=\"IsKeyboardFocused\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/></Trigger>\r\n    </ControlTemplate.Triggers>\r\n   </ControlTemplate>\r\n  </Setter.Value></Setter>\r\n </Style>\r\n <Style TargetType=\"ComboBoxItem\">\r\n  <Setter Property=\"Foreground\" Value=\"{DynamicResource SettingsText}\"/>\r\n  <Setter Property=\"Padding\" Value=\"8,4\"/>\r\n  <Setter Property=\"Template\"><Setter.Value>\r\n   <ControlTemplate TargetType=\"ComboBoxItem\">\r\n    <Border x:Name=\"surface\" Background=\"{DynamicResource SettingsCard}\" Padding=\"{TemplateBinding Padding}\">\r\n     <ContentPresenter/>\r\n    </Border>\r\n    <ControlTemplate.Triggers>\r\n     <Trigger Property=\"IsSelected\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsHover}\"/></Trigger>\r\n     <Trigger Property=\"IsHighlighted\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsHover}\"/></Trigger>\r\n    </ControlTemplate.Triggers>\r\n   </ControlTemplate>\r\n  </Setter.Value></Setter>\r\n </Style>\r\n <Style TargetType=\"ComboBox\">\r\n  <Setter Property=\"Foreground\" Value=\"{DynamicResource SettingsText}\"/>\r\n  <Setter Property=\"Template\"><Setter.Value>\r\n   <ControlTemplate TargetType=\"ComboBox\">\r\n    <Grid>\r\n     <ToggleButton Focusable=\"False\" ClickMode=\"Press\"\r\n      IsChecked=\"{Binding IsDropDownOpen, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}\">\r\n      <ToggleButton.Template>\r\n       <ControlTemplate TargetType=\"ToggleButton\">\r\n        <Border x:Name=\"surface\" Background=\"{DynamicResource SettingsCard}\" BorderBrush=\"{DynamicResource SettingsBorder}\"\r\n         BorderThickness=\"1\" CornerRadius=\"4\">\r\n         <Path Data=\"M 0,0 L 4,4 L 8,0\" Stroke=\"{DynamicResource SettingsText}\" StrokeThickness=\"1.3\"\r\n          HorizontalAlignment=\"Right\" VerticalAlignment=\"Center\" Margin=\"0,0,10,0\"/>\r\n        </Border>\r\n        <ControlTemplate.Triggers>\r\n         <Trigger Property=\"IsMouseOver\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsHover}\"/></Trigger>\r\n        </ControlTemplate.Triggers>\r\n       </ControlTemplate>\r\n      </ToggleButton.Template>\r\n     </ToggleButton>\r\n     <ContentPresenter IsHitTestVisible=\"False\" Content=\"{TemplateBinding SelectionBoxItem}\"\r\n      ContentTemplate=\"{TemplateBinding SelectionBoxItemTemplate}\" VerticalAlignment=\"Center\" Margin=\"8,0,24,0\"/>\r\n     <Border x:Name=\"focus\" IsHitTestVisible=\"False\" BorderThickness=\"1\" CornerRadius=\"4\"/>\r\n     <Popup x:Name=\"PART_Popup\" IsOpen=\"{TemplateBinding IsDropDownOpen}\" Placement=\"Bottom\" AllowsTransparency=\"True\">\r\n      <Border Background=\"{DynamicResource SettingsCard}\" BorderBrush=\"{DynamicResource SettingsBorder}\" BorderThickness=\"1\"\r\n       MinWidth=\"{TemplateBinding ActualWidth}\" MaxHeight=\"{TemplateBinding MaxDropDownHeight}\">\r\n       <ScrollViewer VerticalScrollBarVisibility=\"Auto\" CanContentScroll=\"True\">\r\n        <ItemsPresenter KeyboardNavigation.DirectionalNavigation=\"Contained\"/>\r\n       </ScrollViewer>\r\n      </Border>\r\n     </Popup>\r\n    </Grid>\r\n    <ControlTemplate.Triggers>\r\n     <Trigger Property=\"IsKeyboardFocusWithin\" Value=\"True\"><Setter TargetName=\"focus\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/></Trigger>\r\n    </ControlTemplate.Triggers>\r\n   </ControlTemplate>\r\n  </Setter.Value></Setter>\r\n </Style>\r\n <Style x:Key=\"SettingsSwitch\" TargetType=\"CheckBox\">\r\n  <Setter Property=\"Padding\" Value=\"12,8\"/>\r\n  <Setter Property=\"Foreground\" Value=\"{DynamicResource SettingsText}\"/>\r\n  <Setter Property=\"Template\"><Setter.Value>\r\n   <ControlTemplate TargetType=\"CheckBox\">\r\n    <Border x:Name=\"surface\" Background=\"{DynamicResource SettingsPanel}\" BorderBrush=\"{DynamicResource SettingsBorder}\"\r\n     BorderThickness=\"1\" CornerRadius=\"5\" Padding=\"{TemplateBinding Padding}\">\r\n     <DockPanel>\r\n      <Border x:Name=\"track\" DockPanel.Dock=\"Right\" Width=\"42\" Height=\"22\" CornerRadius=\"11\"\r\n       BorderThickness=\"1\" BorderBrush=\"{DynamicResource SettingsBorder}\" Background=\"{DynamicResource SettingsCard}\"\r\n       Margin=\"10,0,0,0\" VerticalAlignment=\"Center\">\r\n       <Ellipse x:Name=\"thumb\" Width=\"14\" Height=\"14\" Margin=\"3,0\" HorizontalAlignment=\"Left\"\r\n        Fill=\"{DynamicResource SettingsText}\"/>\r\n      </Border>\r\n      <ContentPresenter VerticalAlignment=\"Center\" RecognizesAccessKey=\"True\"/>\r\n     </DockPanel>\r\n    </Border>\r\n    <ControlTemplate.Triggers>\r\n     <Trigger Property=\"IsMouseOver\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"Background\" Value=\"{DynamicResource SettingsHover}\"/></Trigger>\r\n     <Trigger Property=\"IsKeyboardFocused\" Value=\"True\"><Setter TargetName=\"surface\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/></Trigger>\r\n     <Trigger Property=\"IsChecked\" Value=\"True\">\r\n      <Setter TargetName=\"track\" Property=\"Background\" Value=\"{DynamicResource SettingsAccent}\"/>\r\n      <Setter TargetName=\"track\" Property=\"BorderBrush\" Value=\"{DynamicResource SettingsAccent}\"/>\r\n      <Setter TargetName=\"thumb\" Property=\"HorizontalAlignment\" Value=\"Right\"/>\r\n      <Setter TargetName=\"thumb\" Property=\"Fill\" Value=\"{DynamicResource SettingsSwitchThumbOn}\"/>\r\n     </Trigger>\r\n     <Trigger Property=\"IsEnabled\" Value=\"False\"><Setter TargetName=\"surface\" Property=\"Opacity\" Value=\"0.55\"/></Trigger>\r\n    </ControlTemplate.Triggers>\r\n   </ControlTemplate>\r\n  </Setter.Value></Setter>\r\n </Style>\r\n</ResourceDictionary>";
    /// <summary>
    /// Windows file-dialog filter syntax: a display label, then "|", then the wildcard pattern.
    /// </summary>
    static readonly string SettingsFilter = "Desktop Clock (*.clocksettings)|*.clocksettings";
    const string CustomDefaultsValue = "CustomDefaults";
    const int FavoriteCount = 10;
    /// <summary>
    /// Header strings for the text formats differ only in their wording and trailing number. A
    /// first line can therefore be matched against each one to tell the formats apart.
    /// </summary>
    const string ProfileFavoriteHeader = "# DesktopClock Favorites 3";
    static readonly string[] ImageFitValues = new string[] { "Fit", "Fill", "Center" };
    const string ProfileExportHeader = "# DesktopClock Settings 3";
    const string GlobalSection = "[全般]";
    const string AnalogSection = "[アナログ]";
    const string DigitalSection = "[デジタル]";
    static readonly int[] GlobalExportFields = new int[] { 4, 28, 29, 31, 9, 30, 33, 34, 35, 36, 26 };
    static readonly int[] DigitalExportFields = new int[] { 3, 16, 18, 14, 13, 19, 20, 21, 27, 15, 22, 8, 23, 24, 25, 32, 0 };
    static readonly string[] FrameStyleValues = new string[] { "Simple", "Double", "Triple", "ThickLine", "Shadow", "Outer", "Both" };
    /// <summary>
    /// Full registry path under the current user's hive, written with the HKEY_CURRENT_USER root
    /// name that Microsoft.Win32.Registry's path-based methods accept.
    /// </summary>
    const string SettingsKey = "HKEY_CURRENT_USER\\Software\\DesktopClock";
    const string SettingsHeader = "DesktopClock Settings 1";
    const string EditableSettingsHeader = "# DesktopClock Settings 2";
    static readonly string[] EditableSettingNames;
    static readonly string[] BackgroundValues;
    static readonly string[] DateFormatValues;

    /// <summary>
    /// Index 0 is the analog appearance and 1 the digital one. Flipping digital changes which
    /// object all the wrapper properties below read and write, with no copying between the two.
    /// </summary>
    Appearance CurrentAppearance { get { return appearances[digital ? 1 : 0]; } }
    /// <summary>
    /// Each wrapper forwards to CurrentAppearance, so a value set while in analog mode is not
    /// visible after switching to digital. Both array slots must hold an Appearance before any
    /// wrapper runs, or the access throws NullReferenceException.
    /// </summary>
    bool hideSeconds { get { return CurrentAppearance.hideSeconds; } set { CurrentAppearance.hideSeconds = value; } }
    Color customBackground { get { return CurrentAppearance.customBackground; } set { CurrentAppearance.customBackground = value; } }
    Color? customDateColor { get { return CurrentAppearance.customDateColor; } set { CurrentAppearance.customDateColor = value; } }
    int dateFormat { get { return CurrentAppearance.dateFormat; } set { CurrentAppearance.dateFormat = value; } }
    string dateFontName { get { return CurrentAppearance.dateFontName; } set { CurrentAppearance.dateFontName = value; } }
    bool hideDate { get { return CurrentAppearance.hideDate; } set { CurrentAppearance.hideDate = value; } }
    bool hideFrame { get { return CurrentAppearance.hideFrame; } set { CurrentAppearance.hideFrame = value; } }
    Color? customFrameColor { get { return CurrentAppearance.customFrameColor; } set { CurrentAppearance.customFrameColor = value; } }
    bool circularDigital { get { return CurrentAppearance.circularDigital; } set { CurrentAppearance.circularDigital = value; } }
    bool squareCorners { get { return CurrentAppearance.squareCorners; } set { CurrentAppearance.squareCorners = value; } }
    int frameStyle { get { return CurrentAppearance.frameStyle; } set { CurrentAppearance.frameStyle = value; } }
    bool frameShadow { get { return CurrentAppearance.frameShadow; } set { CurrentAppearance.frameShadow = value; } }
    int dateSize { get { return CurrentAppearance.dateSize; } set { CurrentAppearance.dateSize = value; } }
    int timeSize { get { return CurrentAppearance.timeSize; } set { CurrentAppearance.timeSize = value; } }
    int gradientDirection { get { return CurrentAppearance.gradientDirection; } set { CurrentAppearance.gradientDirection = value; } }
    int gradientOffset { get { return CurrentAppearance.gradientOffset; } set { CurrentAppearance.gradientOffset = value; } }
    Color gradientStart { get { return CurrentAppearance.gradientStart; } set { CurrentAppearance.gradientStart = value; } }
    Color gradientEnd { get { return CurrentAppearance.gradientEnd; } set { CurrentAppearance.gradientEnd = value; } }
    string backgroundImagePath { get { return CurrentAppearance.backgroundImagePath; } set { CurrentAppearance.backgroundImagePath = value; } }
    Brush backgroundImage { get { return CurrentAppearance.backgroundImage; } set { CurrentAppearance.backgroundImage = value; } }
    int backgroundIndex { get { return CurrentAppearance.backgroundIndex; } set { CurrentAppearance.backgroundIndex = value; } }

    static readonly SettingsTheme[] SettingsThemeOrder;
    SettingsTheme automaticTheme;
    SettingsTheme settingsTheme = SettingsTheme.Automatic;
    const string AutomaticValue = "自動";
    const string DefaultValue = "既定";

    /// <summary>
    /// Two slots that start null. They are not filled here.
    /// </summary>
    readonly Appearance[] appearances = new Appearance[2];
    Button closeButton, minimizeButton;

    readonly Random randomAppearance = new Random();
    readonly List<string> randomHistory = new List<string>();
    static readonly string LanguagesFolder;
    static readonly List<LanguageCatalog> availableLanguages;
    static LanguageCatalog activeLanguage;
    static CultureInfo languageDateCulture;
    static bool useJapanese;
    ComboBox languagePicker;
    Func<Action> captureAlarmDraft;
    Action<AlarmEditorDraft> restoreAlarmDraft;

    ComboBox favoritePicker;
    TextBox favoriteName;
    TabControl settingsTabs;
    Expander manualExpander;
    ScrollViewer supportScroll;
    readonly Dictionary<string, FrameworkElement> helpTargets = new Dictionary<string, FrameworkElement>();
    FrameworkElement highlightedHelpTarget;
    WrapPanel manualIndex;
    int helpNavigationRequest;
    static readonly Dictionary<string, int[]> WorldGeography;

    /// <summary>
    /// Falls back to "en" when no catalog has been activated.
    /// </summary>
    static string ActiveLanguageCode { get { return activeLanguage == null ? "en" : activeLanguage.Code; } }

    /// <summary>
    /// Builds a catalog from one translation file, named by culture, and returns null when the name
    /// is not a real culture, the root is wrong, or reading fails. Exceptions of other types are
    /// not caught and reach the caller.
    /// </summary>
    static LanguageCatalog ReadLanguageFile(string file)
    {
        try
        {
            // The culture comes from the file name without its extension: "de.resx" gives Code
            // "de" and Name "Deutsch" from NativeName. An unknown name throws
            // CultureNotFoundException, which derives from ArgumentException and is caught below.
            CultureInfo culture = CultureInfo.GetCultureInfo(System.IO.Path.GetFileNameWithoutExtension(file));
            // Rejecting the invariant culture means every returned catalog carries a real culture
            // code.
            if (culture.Equals(CultureInfo.InvariantCulture)) return null;
            LanguageCatalog catalog = new LanguageCatalog { Code = culture.Name, Name = culture.NativeName };
            // Prohibit makes any DOCTYPE throw XmlException. A null resolver never fetches
            // external resources, and 0 for entity characters means no expanded entity text is
            // allowed. A document over 4,194,304 characters (4 × 1024 × 1024) also throws
            // XmlException, so every one of these cases ends in the null return.
            XmlReaderSettings readerSettings = new XmlReaderSettings {
                DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null,
                MaxCharactersInDocument = 4194304, MaxCharactersFromEntities = 0
            };
            // FileShare.Read lets other readers open the file at the same time but blocks writers
            // until both using blocks dispose the stream.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader reader = XmlReader.Create(stream, readerSettings))
            {
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.Load(reader);
                // Only a root element named exactly "root" is accepted, and the comparison is
                // case-sensitive.
                if (document.DocumentElement == null || document.DocumentElement.Name != "root") return null;
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    XmlElement entry = node as XmlElement;
                    // Comments, text and whitespace nodes fail the cast and are skipped, as are
                    // elements other than "data" that have a name attribute.
                    if (entry == null || entry.Name != "data" || !entry.HasAttribute("name")) continue;
                    string type = entry.GetAttribute("type");
                    // && binds tighter than ||, so an entry is skipped when it has a mimetype, or
                    // when its type is non-empty and its first comma-separated part is not
                    // System.String. "System.String, mscorlib" passes, "System.Drawing.Bitmap,
                    // System.Drawing" is skipped, and an entry with no type attribute is kept.
                    if (entry.HasAttribute("mimetype") || type.Length != 0 && type.Split(',')[0].Trim() != "System.String") continue;
                    XmlElement value = entry["value"];
                    // Entries with no value child, empty text, or text longer than 32,768
                    // characters are dropped rather than stored.
                    if (value == null || value.InnerText.Length == 0 || value.InnerText.Length > 32768) continue;
                    // Indexer assignment, so a later entry with the same name replaces an earlier
                    // one instead of throwing.
                    catalog.Strings[entry.GetAttribute("name")] = value.InnerText;
                }
            }
            string languageName;
            // The optional "__LanguageName" entry overrides the native culture name as the display
            // name, but only when it is at most 100 characters. It also stays in Strings like any
            // other entry.
            if (catalog.Strings.TryGetValue("__LanguageName", out languageName) && languageName.Length <= 100) catalog.Name = languageName;
            return catalog;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (System.Security.SecurityException) { return null; }
        catch (XmlException) { return null; }
        catch (ArgumentException) { return null; }
    }

}
