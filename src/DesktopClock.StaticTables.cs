/*
 * Fills the static lookup tables of the clock window once, before the type is first used. The
 * tables are city names for each Windows time zone ID in Japanese and English, a small code list
 * per zone, Japanese option labels for the settings lists, size and alarm-length choices, folders
 * beside the executable, default colours and layout constants, and groups of setting positions for
 * export. Several arrays are parallel and must stay aligned entry for entry: GradientEnds with
 * GradientDirectionValues, FixedDateFormats with the tail of DateFormatValues, and the export
 * field numbers with positions in EditableSettingNames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Media;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using FontStyle = System.Windows.FontStyle;
using Size = System.Windows.Size;
using Path = System.IO.Path;

internal sealed partial class DesktopClock : System.Windows.Window
{
    /// <summary>
    /// The runtime runs a static constructor exactly once, before the first instance is created or
    /// any static member is read. If any statement here throws, the type fails with a
    /// TypeInitializationException and stays unusable for the rest of the process. Every table
    /// below is therefore ready before any instance code runs.
    /// </summary>
    static DesktopClock()
    {
        // Assigned first among the statements here. Nothing else in this constructor reads it, so
        // its position does not affect the other tables.
        WorldRegions = BuildWorldRegions();
        // Keyed by Windows time zone ID, the kind of string TimeZoneInfo uses, with ordinal
        // comparison, so a key only matches with exact case and spelling. Each value holds the
        // Japanese name at index 0 and the English name at index 1; every entry has both. The
        // [key] = value initializer calls the indexer, so a duplicated key would quietly replace
        // the earlier entry instead of throwing. The bare UTC offset entries use a typographic
        // minus or a full-width plus in Japanese and ASCII signs in English, so the two strings
        // differ in characters.
        WorldCityNames = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["Dateline Standard Time"] = new[] { "国際日付変更線の西側", "International Date Line West" },
            ["UTC-11"] = new[] { "ミッドウェー・ニウエ", "Midway / Niue" },
            ["Aleutian Standard Time"] = new[] { "アダック・アリューシャン列島", "Adak / Aleutian Islands" },
            ["Hawaiian Standard Time"] = new[] { "ホノルル・ハワイ", "Honolulu / Hawaii" },
            ["Marquesas Standard Time"] = new[] { "マルキーズ諸島", "Marquesas Islands" },
            ["Alaskan Standard Time"] = new[] { "アンカレッジ・アラスカ", "Anchorage / Alaska" },
            ["UTC-09"] = new[] { "UTC−09:00", "UTC-09:00" },
            ["British Columbia Standard Time"] = new[] { "バンクーバー・ブリティッシュコロンビア", "Vancouver / British Columbia" },
            ["Pacific Standard Time (Mexico)"] = new[] { "ティフアナ・バハカリフォルニア", "Tijuana / Baja California" },
            ["UTC-08"] = new[] { "UTC−08:00", "UTC-08:00" },
            ["Pacific Standard Time"] = new[] { "ロサンゼルス・サンフランシスコ・シアトル", "Los Angeles / San Francisco / Seattle" },
            ["Alberta Standard Time"] = new[] { "カルガリー・エドモントン", "Calgary / Edmonton" },
            ["US Mountain Standard Time"] = new[] { "フェニックス・アリゾナ", "Phoenix / Arizona" },
            ["Mountain Standard Time (Mexico)"] = new[] { "ラパス・マサトラン", "La Paz / Mazatlan" },
            ["Mountain Standard Time"] = new[] { "デンバー・ソルトレイクシティー", "Denver / Salt Lake City" },
            ["Yukon Standard Time"] = new[] { "ホワイトホース・ユーコン", "Whitehorse / Yukon" },
            ["Manitoba Standard Time"] = new[] { "ウィニペグ・マニトバ", "Winnipeg / Manitoba" },
            ["Central America Standard Time"] = new[] { "グアテマラシティー・サンホセ", "Guatemala City / San Jose" },
            ["Central Standard Time"] = new[] { "シカゴ・ダラス・ヒューストン", "Chicago / Dallas / Houston" },
            ["Easter Island Standard Time"] = new[] { "イースター島", "Easter Island" },
            ["Central Standard Time (Mexico)"] = new[] { "メキシコシティー・グアダラハラ・モンテレイ", "Mexico City / Guadalajara / Monterrey" },
            ["Canada Central Standard Time"] = new[] { "レジャイナ・サスカトゥーン", "Regina / Saskatoon" },
            ["SA Pacific Standard Time"] = new[] { "ボゴタ・リマ・キト", "Bogota / Lima / Quito" },
            ["Eastern Standard Time (Mexico)"] = new[] { "カンクン・チェトゥマル", "Cancun / Chetumal" },
            ["Eastern Standard Time"] = new[] { "ニューヨーク・ワシントン・トロント", "New York / Washington / Toronto" },
            ["Haiti Standard Time"] = new[] { "ポルトープランス・ハイチ", "Port-au-Prince / Haiti" },
            ["Cuba Standard Time"] = new[] { "ハバナ", "Havana" },
            ["US Eastern Standard Time"] = new[] { "インディアナポリス", "Indianapolis" },
            ["Turks And Caicos Standard Time"] = new[] { "タークス・カイコス諸島", "Turks and Caicos Islands" },
            ["Atlantic Standard Time"] = new[] { "ハリファクス・カナダ大西洋岸", "Halifax / Atlantic Canada" },
            ["Venezuela Standard Time"] = new[] { "カラカス", "Caracas" },
            ["Central Brazilian Standard Time"] = new[] { "クイアバ", "Cuiaba" },
            ["SA Western Standard Time"] = new[] { "ジョージタウン・ラパス・マナウス・サンフアン", "Georgetown / La Paz / Manaus / San Juan" },
            ["Pacific SA Standard Time"] = new[] { "サンティアゴ", "Santiago" },
            ["Newfoundland Standard Time"] = new[] { "セントジョンズ・ニューファンドランド", "St. John's / Newfoundland" },
            ["Tocantins Standard Time"] = new[] { "アラグァイナ", "Araguaina" },
            ["Paraguay Standard Time"] = new[] { "アスンシオン", "Asuncion" },
            ["E. South America Standard Time"] = new[] { "サンパウロ・リオデジャネイロ・ブラジリア", "Sao Paulo / Rio de Janeiro / Brasilia" },
            ["SA Eastern Standard Time"] = new[] { "カイエンヌ・フォルタレザ", "Cayenne / Fortaleza" },
            ["Argentina Standard Time"] = new[] { "ブエノスアイレス", "Buenos Aires" },
            ["Montevideo Standard Time"] = new[] { "モンテビデオ", "Montevideo" },
            ["Magallanes Standard Time"] = new[] { "プンタアレナス", "Punta Arenas" },
            ["Saint Pierre Standard Time"] = new[] { "サンピエール島・ミクロン島", "Saint Pierre and Miquelon" },
            ["Bahia Standard Time"] = new[] { "サルバドール", "Salvador" },
            ["UTC-02"] = new[] { "UTC−02:00", "UTC-02:00" },
            ["Greenland Standard Time"] = new[] { "ヌーク・グリーンランド", "Nuuk / Greenland" },
            ["Mid-Atlantic Standard Time"] = new[] { "大西洋中央部（旧区分）", "Mid-Atlantic (legacy)" },
            ["Azores Standard Time"] = new[] { "アゾレス諸島", "Azores" },
            ["Cape Verde Standard Time"] = new[] { "プライア・カーボベルデ", "Praia / Cabo Verde" },
            ["UTC"] = new[] { "協定世界時（UTC）", "Coordinated Universal Time (UTC)" },
            ["Morocco Standard Time"] = new[] { "カサブランカ", "Casablanca" },
            ["GMT Standard Time"] = new[] { "ロンドン・ダブリン・リスボン", "London / Dublin / Lisbon" },
            ["Greenwich Standard Time"] = new[] { "レイキャビク・モンロビア", "Reykjavik / Monrovia" },
            ["Sao Tome Standard Time"] = new[] { "サントメ", "Sao Tome" },
            ["W. Europe Standard Time"] = new[] { "ベルリン・ローマ・アムステルダム・ウィーン", "Berlin / Rome / Amsterdam / Vienna" },
            ["Central Europe Standard Time"] = new[] { "プラハ・ブダペスト・ベオグラード", "Prague / Budapest / Belgrade" },
            ["Romance Standard Time"] = new[] { "パリ・マドリード・ブリュッセル・コペンハーゲン", "Paris / Madrid / Brussels / Copenhagen" },
            ["Central European Standard Time"] = new[] { "ワルシャワ・ザグレブ・サラエボ", "Warsaw / Zagreb / Sarajevo" },
            ["W. Central Africa Standard Time"] = new[] { "ラゴス・キンシャサ", "Lagos / Kinshasa" },
            ["GTB Standard Time"] = new[] { "アテネ・ブカレスト", "Athens / Bucharest" },
            ["Middle East Standard Time"] = new[] { "ベイルート", "Beirut" },
            ["Egypt Standard Time"] = new[] { "カイロ", "Cairo" },
            ["E. Europe Standard Time"] = new[] { "キシナウ", "Chisinau" },
            ["West Bank Standard Time"] = new[] { "ガザ・ヘブロン", "Gaza / Hebron" },
            ["South Africa Standard Time"] = new[] { "ヨハネスブルク・プレトリア・ハラレ", "Johannesburg / Pretoria / Harare" },
            ["FLE Standard Time"] = new[] { "ヘルシンキ・キーウ・リガ・ソフィア", "Helsinki / Kyiv / Riga / Sofia" },
            ["Israel Standard Time"] = new[] { "エルサレム・テルアビブ", "Jerusalem / Tel Aviv" },
            ["South Sudan Standard Time"] = new[] { "ジュバ", "Juba" },
            ["Kaliningrad Standard Time"] = new[] { "カリーニングラード", "Kaliningrad" },
            ["Sudan Standard Time"] = new[] { "ハルツーム", "Khartoum" },
            ["Libya Standard Time"] = new[] { "トリポリ", "Tripoli" },
            ["Namibia Standard Time"] = new[] { "ウィントフック", "Windhoek" },
            ["Jordan Standard Time"] = new[] { "アンマン", "Amman" },
            ["Arabic Standard Time"] = new[] { "バグダッド", "Baghdad" },
            ["Syria Standard Time"] = new[] { "ダマスカス", "Damascus" },
            ["Turkey Standard Time"] = new[] { "イスタンブール", "Istanbul" },
            ["Arab Standard Time"] = new[] { "クウェート・リヤド", "Kuwait / Riyadh" },
            ["Belarus Standard Time"] = new[] { "ミンスク", "Minsk" },
            ["Russian Standard Time"] = new[] { "モスクワ・サンクトペテルブルク", "Moscow / St. Petersburg" },
            ["E. Africa Standard Time"] = new[] { "ナイロビ・アディスアベバ", "Nairobi / Addis Ababa" },
            ["Volgograd Standard Time"] = new[] { "ボルゴグラード", "Volgograd" },
            ["Iran Standard Time"] = new[] { "テヘラン", "Tehran" },
            ["Arabian Standard Time"] = new[] { "ドバイ・アブダビ・マスカット", "Dubai / Abu Dhabi / Muscat" },
            ["Astrakhan Standard Time"] = new[] { "アストラハン・ウリヤノフスク", "Astrakhan / Ulyanovsk" },
            ["Azerbaijan Standard Time"] = new[] { "バクー", "Baku" },
            ["Russia Time Zone 3"] = new[] { "イジェフスク・サマラ", "Izhevsk / Samara" },
            ["Mauritius Standard Time"] = new[] { "ポートルイス・モーリシャス", "Port Louis / Mauritius" },
            ["Saratov Standard Time"] = new[] { "サラトフ", "Saratov" },
            ["Georgian Standard Time"] = new[] { "トビリシ", "Tbilisi" },
            ["Caucasus Standard Time"] = new[] { "エレバン", "Yerevan" },
            ["Afghanistan Standard Time"] = new[] { "カブール", "Kabul" },
            ["West Asia Standard Time"] = new[] { "タシケント・アシガバート", "Tashkent / Ashgabat" },
            ["Qyzylorda Standard Time"] = new[] { "アスタナ", "Astana" },
            ["Ekaterinburg Standard Time"] = new[] { "エカテリンブルク", "Yekaterinburg" },
            ["Pakistan Standard Time"] = new[] { "カラチ・イスラマバード", "Karachi / Islamabad" },
            ["India Standard Time"] = new[] { "ニューデリー・ムンバイ・コルカタ・チェンナイ", "New Delhi / Mumbai / Kolkata / Chennai" },
            ["Sri Lanka Standard Time"] = new[] { "コロンボ・スリジャヤワルダナプラコッテ", "Colombo / Sri Jayawardenepura Kotte" },
            ["Nepal Standard Time"] = new[] { "カトマンズ", "Kathmandu" },
            ["Central Asia Standard Time"] = new[] { "ビシュケク", "Bishkek" },
            ["Bangladesh Standard Time"] = new[] { "ダッカ", "Dhaka" },
            ["Omsk Standard Time"] = new[] { "オムスク", "Omsk" },
            ["Myanmar Standard Time"] = new[] { "ヤンゴン", "Yangon" },
            ["SE Asia Standard Time"] = new[] { "バンコク・ハノイ・ジャカルタ", "Bangkok / Hanoi / Jakarta" },
            ["Altai Standard Time"] = new[] { "バルナウル・ゴルノアルタイスク", "Barnaul / Gorno-Altaysk" },
            ["W. Mongolia Standard Time"] = new[] { "ホブド", "Hovd" },
            ["North Asia Standard Time"] = new[] { "クラスノヤルスク", "Krasnoyarsk" },
            ["N. Central Asia Standard Time"] = new[] { "ノボシビルスク", "Novosibirsk" },
            ["Tomsk Standard Time"] = new[] { "トムスク", "Tomsk" },
            ["China Standard Time"] = new[] { "上海・香港・北京", "Shanghai / Hong Kong / Beijing" },
            ["North Asia East Standard Time"] = new[] { "イルクーツク", "Irkutsk" },
            ["Singapore Standard Time"] = new[] { "シンガポール・クアラルンプール", "Singapore / Kuala Lumpur" },
            ["W. Australia Standard Time"] = new[] { "パース", "Perth" },
            ["Taipei Standard Time"] = new[] { "台北", "Taipei" },
            ["Ulaanbaatar Standard Time"] = new[] { "ウランバートル", "Ulaanbaatar" },
            ["Aus Central W. Standard Time"] = new[] { "ユークラ", "Eucla" },
            ["Transbaikal Standard Time"] = new[] { "チタ", "Chita" },
            ["Tokyo Standard Time"] = new[] { "東京・大阪・札幌", "Tokyo / Osaka / Sapporo" },
            ["North Korea Standard Time"] = new[] { "平壌", "Pyongyang" },
            ["Korea Standard Time"] = new[] { "ソウル", "Seoul" },
            ["Yakutsk Standard Time"] = new[] { "ヤクーツク", "Yakutsk" },
            ["Cen. Australia Standard Time"] = new[] { "アデレード", "Adelaide" },
            ["AUS Central Standard Time"] = new[] { "ダーウィン", "Darwin" },
            ["E. Australia Standard Time"] = new[] { "ブリスベン", "Brisbane" },
            ["AUS Eastern Standard Time"] = new[] { "シドニー・メルボルン・キャンベラ", "Sydney / Melbourne / Canberra" },
            ["West Pacific Standard Time"] = new[] { "グアム・ポートモレスビー", "Guam / Port Moresby" },
            ["Tasmania Standard Time"] = new[] { "ホバート", "Hobart" },
            ["Vladivostok Standard Time"] = new[] { "ウラジオストク", "Vladivostok" },
            ["Lord Howe Standard Time"] = new[] { "ロードハウ島", "Lord Howe Island" },
            ["Bougainville Standard Time"] = new[] { "ブーゲンビル島", "Bougainville Island" },
            ["Russia Time Zone 10"] = new[] { "チョクルダフ", "Chokurdakh" },
            ["Magadan Standard Time"] = new[] { "マガダン", "Magadan" },
            ["Norfolk Standard Time"] = new[] { "ノーフォーク島", "Norfolk Island" },
            ["Sakhalin Standard Time"] = new[] { "ユジノサハリンスク・サハリン", "Yuzhno-Sakhalinsk / Sakhalin" },
            ["Central Pacific Standard Time"] = new[] { "ソロモン諸島・ニューカレドニア", "Solomon Islands / New Caledonia" },
            ["Russia Time Zone 11"] = new[] { "アナディリ・ペトロパブロフスクカムチャツキー", "Anadyr / Petropavlovsk-Kamchatsky" },
            ["New Zealand Standard Time"] = new[] { "オークランド・ウェリントン", "Auckland / Wellington" },
            ["UTC+12"] = new[] { "UTC＋12:00", "UTC+12:00" },
            ["Fiji Standard Time"] = new[] { "スバ・フィジー", "Suva / Fiji" },
            ["Kamchatka Standard Time"] = new[] { "ペトロパブロフスクカムチャツキー（旧区分）", "Petropavlovsk-Kamchatsky (legacy)" },
            ["Chatham Islands Standard Time"] = new[] { "チャタム諸島", "Chatham Islands" },
            ["UTC+13"] = new[] { "UTC＋13:00", "UTC+13:00" },
            ["Tonga Standard Time"] = new[] { "ヌクアロファ・トンガ", "Nuku'alofa / Tonga" },
            ["Samoa Standard Time"] = new[] { "アピア・サモア", "Apia / Samoa" },
            ["Line Islands Standard Time"] = new[] { "キリスィマス島", "Kiritimati Island" }
        };
        // Consolas is a monospaced font, so every digit has the same advance width and a digital
        // time set in it keeps its width as the digits change.
        DefaultTimeFont = new FontFamily("Consolas");
        // Twelve numerals in order, so the numeral for hour h sits at index h − 1. For example, 4
        // maps to index 3, "IV", and 12 maps to index 11, "XII".
        RomanNumbers = new[] { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X", "XI", "XII" };
        // Japanese labels for the three dial marker choices: Arabic numerals, Roman numerals, and
        // bars only. A stored choice is a position in this array, so reordering it changes what
        // saved settings mean.
        DialMarkerValues = new[] { "数字", "ローマ数字", "バーのみ" };
        // Fifteen ascending lengths from 5 to 3600. The smallest gaps come first, 5 to 20 in steps
        // of 5, and the gaps widen towards the top: 600, 1200, then steps of 600 up to 3600.
        AlarmDurations = new[] { 5, 10, 15, 20, 30, 60, 120, 180, 300, 600, 1200, 1800, 2400, 3000, 3600 };
        // This and the two folder paths below are built from the application's base directory, not
        // the current working directory, so they point beside the executable wherever the process
        // was started from. Path.Combine only joins strings; it neither checks nor creates the
        // folder.
        PresetFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Presets");
        BackgroundImagesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Background Images");
        AlarmSoundsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Alarm Sounds");
        // Twenty-two ascending sizes, mostly in steps of 8 from 8 to 160, with 36 and 60 inserted
        // between the regular steps.
        DateSizes = new[] { 8, 16, 24, 32, 36, 40, 48, 56, 60, 64, 72, 80, 88, 96, 104, 112, 120, 128, 136, 144, 152, 160 };
        // Holds the same values as DateSizes but is a separate array, so editing one list leaves
        // the other unchanged.
        TimeSizes = new[] { 8, 16, 24, 32, 36, 40, 48, 56, 60, 64, 72, 80, 88, 96, 104, 112, 120, 128, 136, 144, 152, 160 };
        // Color.FromRgb sets alpha to 255, so this default background is fully opaque, a dark
        // blue.
        DefaultBackground = Color.FromRgb(23, 34, 56);
        // One value, so all four corners get the same 12-unit radius.
        ClockCornerRadius = new CornerRadius(12);
        // Japanese labels for a 3 × 3 grid of positions, read row by row from top to bottom and
        // left to right within each row. The index is therefore row × 3 + column. For example, 4
        // is the centre, 5 is the right middle, and 8 is the bottom right.
        FullscreenPlacementValues = new[] { "左上", "中央上", "右上", "左中央", "中央中央", "右中央", "左下", "中央下", "右下" };
        // WPF lengths are device-independent units of 1/96 inch. The top margin 10 + 2/3 ≈ 10.667
        // is exactly 8 typographic points, since one point is 96/72 ≈ 1.333 units. Only the top
        // side is non-zero, so the gap sits above the element it is applied to.
        DateGap = new Thickness(0, 10 + 2.0 / 3.0, 0, 0);
        // These seven patterns equal entries 3 to 9 of DateFormatValues, in the same order, so
        // DateFormatValues index i (for i ≥ 3) matches FixedDateFormats[i − 3]. For example, index
        // 7, "MM/dd/yyyy", is FixedDateFormats[4]. The MMM and MMMM patterns give month names, so
        // their output depends on the culture used for formatting.
        FixedDateFormats = new[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "dd/MM/yyyy", "MM/dd/yyyy", "d MMM yyyy", "MMMM d, yyyy" };
        // Opaque like DefaultBackground, and a lighter blue. Paired with it, the two give a
        // dark-to-light default gradient.
        DefaultGradientEnd = Color.FromRgb(56, 90, 126);
        // Eight end points in a brush's relative 0–1 box, where y = 0 is the top edge, going
        // clockwise from straight up. This array is parallel to GradientDirectionValues. For
        // example, index 0 pairs (0.5, 0), the top centre, with "↑", and index 3 pairs (1, 1), the
        // bottom right, with "↘". Both arrays must keep the same length and order.
        GradientEnds = new[] { new Point(0.5, 0), new Point(1, 0), new Point(1, 0.5), new Point(1, 1), new Point(0.5, 1), new Point(0, 1), new Point(0, 0.5), new Point(0, 0) };
        // Arrow labels in the same clockwise order as GradientEnds. A chosen index selects both
        // the label and the end point, so the two arrays must change together.
        GradientDirectionValues = new[] { "↑", "↗", "→", "↘", "↓", "↙", "←", "↖" };
        // Ten themes: Automatic first, then three times of day, four seasons, and finally Light
        // and Dark. The array fixes the order the themes are listed or cycled in, independent of
        // how the enum values are declared.
        SettingsThemeOrder = new[]
        {
            SettingsTheme.Automatic, SettingsTheme.Morning, SettingsTheme.Day, SettingsTheme.Night,
            SettingsTheme.Spring, SettingsTheme.Summer, SettingsTheme.Autumn, SettingsTheme.Winter,
            SettingsTheme.Light, SettingsTheme.Dark
        };
        // Resolved beside the executable in the same way as the other folders, so language files
        // are looked up next to the application.
        LanguagesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
        // Starts empty here. This constructor adds no languages, so the list holds nothing until
        // other code fills it.
        availableLanguages = new List<LanguageCatalog>();
        // Computed once, when the type is first used, so the choice between the Japanese and
        // English city names is set before any window exists.
        useJapanese = IsJapanRegion();
        // Uses the same time zone IDs, in the same order, as WorldCityNames, and also uses ordinal
        // matching. Each zone maps to an array of small codes between 0 and 7. Most zones have a
        // single code; "Greenwich Standard Time" has two. The offset-only zones such as "UTC",
        // "UTC-08" and "UTC+13" all share code 7. Like the names table, a duplicated key would
        // overwrite the earlier entry rather than throw.
        WorldGeography = new Dictionary<string, int[]>(StringComparer.Ordinal)
        {
            ["Dateline Standard Time"] = new[] { 6 },
            ["UTC-11"] = new[] { 6 },
            ["Aleutian Standard Time"] = new[] { 0 },
            ["Hawaiian Standard Time"] = new[] { 6 },
            ["Marquesas Standard Time"] = new[] { 6 },
            ["Alaskan Standard Time"] = new[] { 0 },
            ["UTC-09"] = new[] { 7 },
            ["British Columbia Standard Time"] = new[] { 0 },
            ["Pacific Standard Time (Mexico)"] = new[] { 1 },
            ["UTC-08"] = new[] { 7 },
            ["Pacific Standard Time"] = new[] { 0 },
            ["Alberta Standard Time"] = new[] { 0 },
            ["US Mountain Standard Time"] = new[] { 0 },
            ["Mountain Standard Time (Mexico)"] = new[] { 1 },
            ["Mountain Standard Time"] = new[] { 0 },
            ["Yukon Standard Time"] = new[] { 0 },
            ["Manitoba Standard Time"] = new[] { 0 },
            ["Central America Standard Time"] = new[] { 1 },
            ["Central Standard Time"] = new[] { 0 },
            ["Easter Island Standard Time"] = new[] { 6 },
            ["Central Standard Time (Mexico)"] = new[] { 1 },
            ["Canada Central Standard Time"] = new[] { 0 },
            ["SA Pacific Standard Time"] = new[] { 1 },
            ["Eastern Standard Time (Mexico)"] = new[] { 1 },
            ["Eastern Standard Time"] = new[] { 0 },
            ["Haiti Standard Time"] = new[] { 1 },
            ["Cuba Standard Time"] = new[] { 1 },
            ["US Eastern Standard Time"] = new[] { 0 },
            ["Turks And Caicos Standard Time"] = new[] { 1 },
            ["Atlantic Standard Time"] = new[] { 0 },
            ["Venezuela Standard Time"] = new[] { 1 },
            ["Central Brazilian Standard Time"] = new[] { 1 },
            ["SA Western Standard Time"] = new[] { 1 },
            ["Pacific SA Standard Time"] = new[] { 1 },
            ["Newfoundland Standard Time"] = new[] { 0 },
            ["Tocantins Standard Time"] = new[] { 1 },
            ["Paraguay Standard Time"] = new[] { 1 },
            ["E. South America Standard Time"] = new[] { 1 },
            ["SA Eastern Standard Time"] = new[] { 1 },
            ["Argentina Standard Time"] = new[] { 1 },
            ["Montevideo Standard Time"] = new[] { 1 },
            ["Magallanes Standard Time"] = new[] { 1 },
            ["Saint Pierre Standard Time"] = new[] { 0 },
            ["Bahia Standard Time"] = new[] { 1 },
            ["UTC-02"] = new[] { 7 },
            ["Greenland Standard Time"] = new[] { 0 },
            ["Mid-Atlantic Standard Time"] = new[] { 7 },
            ["Azores Standard Time"] = new[] { 2 },
            ["Cape Verde Standard Time"] = new[] { 3 },
            ["UTC"] = new[] { 7 },
            ["Morocco Standard Time"] = new[] { 3 },
            ["GMT Standard Time"] = new[] { 2 },
            ["Greenwich Standard Time"] = new[] { 2, 3 },
            ["Sao Tome Standard Time"] = new[] { 3 },
            ["W. Europe Standard Time"] = new[] { 2 },
            ["Central Europe Standard Time"] = new[] { 2 },
            ["Romance Standard Time"] = new[] { 2 },
            ["Central European Standard Time"] = new[] { 2 },
            ["W. Central Africa Standard Time"] = new[] { 3 },
            ["GTB Standard Time"] = new[] { 2 },
            ["Middle East Standard Time"] = new[] { 4 },
            ["Egypt Standard Time"] = new[] { 3 },
            ["E. Europe Standard Time"] = new[] { 2 },
            ["West Bank Standard Time"] = new[] { 4 },
            ["South Africa Standard Time"] = new[] { 3 },
            ["FLE Standard Time"] = new[] { 2 },
            ["Israel Standard Time"] = new[] { 4 },
            ["South Sudan Standard Time"] = new[] { 3 },
            ["Kaliningrad Standard Time"] = new[] { 2 },
            ["Sudan Standard Time"] = new[] { 3 },
            ["Libya Standard Time"] = new[] { 3 },
            ["Namibia Standard Time"] = new[] { 3 },
            ["Jordan Standard Time"] = new[] { 4 },
            ["Arabic Standard Time"] = new[] { 4 },
            ["Syria Standard Time"] = new[] { 4 },
            ["Turkey Standard Time"] = new[] { 4 },
            ["Arab Standard Time"] = new[] { 4 },
            ["Belarus Standard Time"] = new[] { 2 },
            ["Russian Standard Time"] = new[] { 2 },
            ["E. Africa Standard Time"] = new[] { 3 },
            ["Volgograd Standard Time"] = new[] { 2 },
            ["Iran Standard Time"] = new[] { 4 },
            ["Arabian Standard Time"] = new[] { 4 },
            ["Astrakhan Standard Time"] = new[] { 2 },
            ["Azerbaijan Standard Time"] = new[] { 5 },
            ["Russia Time Zone 3"] = new[] { 2 },
            ["Mauritius Standard Time"] = new[] { 3 },
            ["Saratov Standard Time"] = new[] { 2 },
            ["Georgian Standard Time"] = new[] { 5 },
            ["Caucasus Standard Time"] = new[] { 5 },
            ["Afghanistan Standard Time"] = new[] { 5 },
            ["West Asia Standard Time"] = new[] { 5 },
            ["Qyzylorda Standard Time"] = new[] { 5 },
            ["Ekaterinburg Standard Time"] = new[] { 5 },
            ["Pakistan Standard Time"] = new[] { 5 },
            ["India Standard Time"] = new[] { 5 },
            ["Sri Lanka Standard Time"] = new[] { 5 },
            ["Nepal Standard Time"] = new[] { 5 },
            ["Central Asia Standard Time"] = new[] { 5 },
            ["Bangladesh Standard Time"] = new[] { 5 },
            ["Omsk Standard Time"] = new[] { 5 },
            ["Myanmar Standard Time"] = new[] { 5 },
            ["SE Asia Standard Time"] = new[] { 5 },
            ["Altai Standard Time"] = new[] { 5 },
            ["W. Mongolia Standard Time"] = new[] { 5 },
            ["North Asia Standard Time"] = new[] { 5 },
            ["N. Central Asia Standard Time"] = new[] { 5 },
            ["Tomsk Standard Time"] = new[] { 5 },
            ["China Standard Time"] = new[] { 5 },
            ["North Asia East Standard Time"] = new[] { 5 },
            ["Singapore Standard Time"] = new[] { 5 },
            ["W. Australia Standard Time"] = new[] { 6 },
            ["Taipei Standard Time"] = new[] { 5 },
            ["Ulaanbaatar Standard Time"] = new[] { 5 },
            ["Aus Central W. Standard Time"] = new[] { 6 },
            ["Transbaikal Standard Time"] = new[] { 5 },
            ["Tokyo Standard Time"] = new[] { 5 },
            ["North Korea Standard Time"] = new[] { 5 },
            ["Korea Standard Time"] = new[] { 5 },
            ["Yakutsk Standard Time"] = new[] { 5 },
            ["Cen. Australia Standard Time"] = new[] { 6 },
            ["AUS Central Standard Time"] = new[] { 6 },
            ["E. Australia Standard Time"] = new[] { 6 },
            ["AUS Eastern Standard Time"] = new[] { 6 },
            ["West Pacific Standard Time"] = new[] { 6 },
            ["Tasmania Standard Time"] = new[] { 6 },
            ["Vladivostok Standard Time"] = new[] { 5 },
            ["Lord Howe Standard Time"] = new[] { 6 },
            ["Bougainville Standard Time"] = new[] { 6 },
            ["Russia Time Zone 10"] = new[] { 5 },
            ["Magadan Standard Time"] = new[] { 5 },
            ["Norfolk Standard Time"] = new[] { 6 },
            ["Sakhalin Standard Time"] = new[] { 5 },
            ["Central Pacific Standard Time"] = new[] { 6 },
            ["Russia Time Zone 11"] = new[] { 5 },
            ["New Zealand Standard Time"] = new[] { 6 },
            ["UTC+12"] = new[] { 7 },
            ["Fiji Standard Time"] = new[] { 6 },
            ["Kamchatka Standard Time"] = new[] { 5 },
            ["Chatham Islands Standard Time"] = new[] { 6 },
            ["UTC+13"] = new[] { 7 },
            ["Tonga Standard Time"] = new[] { 6 },
            ["Samoa Standard Time"] = new[] { 6 },
            ["Line Islands Standard Time"] = new[] { 6 }
        };
        // Japanese labels for the three background image fits: show the whole image, fill the
        // screen, and stretch. A stored choice is a position in this array, so the order is part
        // of the saved format.
        ImageFitValues = new[] { "全体を表示", "画面いっぱい", "伸縮" };
        // Read against EditableSettingNames, these positions are display mode (0), always on top
        // (21), compact mode (23), brand name or nickname (44), full-screen mode (45) and
        // placement (53). None of them is specific to the analog or digital face.
        GlobalExportFields = new[] { 0, 21, 23, 44, 45, 53 };
        // These positions in EditableSettingNames are the hour, minute and second hand colours (9,
        // 10, 11), analog AM/PM (16), hand shadow (34), dial markers (35), analog frame shape (36)
        // and dial colour (37). All of them concern the analog face.
        AnalogExportFields = new[] { 9, 10, 11, 16, 34, 35, 36, 37 };
        // These positions in EditableSettingNames are the digital text colour (7), linking that
        // colour to the hands (12), the digital time format (15), the digital shadow (33) and the
        // round digital frame (38). All of them concern the digital face.
        DigitalExportFields = new[] { 7, 12, 15, 33, 38 };
        // Japanese labels for six frame line styles: solid, dashed, dotted, double, thin solid and
        // thick solid. The two solid variants with a stated width come last, so the first four
        // indices keep their meaning if more variants are appended.
        FrameStyleValues = new[] { "実線", "破線", "点線", "二重線", "実線（細線）", "実線（太線）" };
        // Japanese names for 54 settings at positions 0 to 53. The export field arrays above hold
        // numbers from this same range. Positions 4, 5, 13, 14, 29 and 46 are empty strings, and
        // they keep every later name at a fixed position. Removing or inserting an entry would
        // shift every following position and break the match with the export field numbers.
        EditableSettingNames = new[]
        {
            "表示モード", "日付の文字サイズ", "時刻の表示サイズ", "背景", "", "", "背景のカスタム色", "デジタル時刻の文字色", "枠の色", "短針の色",
            "長針の色", "秒針の色", "デジタル時刻の色を針に連動", "", "", "デジタル時刻の表示形式", "アナログの午前・午後を表示", "日付の書式", "日付の文字色", "日付を隠す",
            "枠を隠す", "常に手前に表示", "日付のフォント", "コンパクトモード", "角丸なし", "枠の線種", "枠の影", "グラデーションの開始色",
            "グラデーションの終了色", "", "グラデーションの方向", "グラデーションの開始位置", "秒を隠す", "デジタル時刻の影", "アナログ針の影", "文字盤の目盛り",
            "アナログの枠の形", "文字盤の色", "デジタルの枠を円にする", "太字", "斜体", "背景画像の表示方法", "背景画像の暗さ", "日付を下に表示",
            "ブランド名・ニックネーム", "全画面モード", "", "日付と時計の間隔", "時計のフォント", "日付の透明度", "時刻の透明度", "時計の太字", "時計の斜体", "時計の配置"
        };
        // Japanese labels for five background kinds: custom colour, black, white, transparent and
        // gradient. Gradient is last at index 4, and the gradient colour and direction settings
        // apply to that choice.
        BackgroundValues = new[] { "カスタム", "黒", "白", "透過", "グラデーション" };
        // Ten Japanese labels. The first three defer to other sources: the display language, the
        // Windows short date, and the Windows long date. Entries 3 to 9 are the literal patterns
        // in FixedDateFormats, in the same order. Adding a pattern means changing both arrays so
        // the offset of 3 still holds.
        DateFormatValues = new[] { "表示言語に合わせる", "Windowsの短い日付", "Windowsの長い日付", "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "dd/MM/yyyy", "MM/dd/yyyy", "d MMM yyyy", "MMMM d, yyyy" };
    }
}
