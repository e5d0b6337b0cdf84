/*
 * Builds the user guide inside the settings window and handles a few window-placement and display
 * helpers for the clock. AddManualSections creates the guide top to bottom through AddManualGroup
 * and AddManualSection, which fill two shared pieces of state: the manualIndex panel of jump
 * buttons and the helpTargets map from topic keys to the elements that jump or help navigation
 * scrolls to. ReturnToManualTop and the group buttons read that state later, after layout, so the
 * guide must be built before any navigation runs. The other methods position the settings window
 * next to the clock, apply the date colour, and enter or leave full-screen wallpaper mode on the
 * monitor the clock is on.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

sealed partial class DesktopClock: Window {
	/// <summary>
	/// Fills the guide panel in call order, so the order of these calls is the order the reader
	/// sees. Each title and text pair is passed through L as a Japanese/English pair. Only groups
	/// and sections given a topic key are registered in helpTargets, so only those can be reached
	/// by an index button or a heading's help button.
	/// </summary>
	private void AddManualSections(Panel sections) {
		AddManualGroup(sections, L("基本操作", "Basic controls"), "guide");
		// The index is created after the first group header and before any other group, so the
		// "guide" group gets no index button, and every later group with a topic adds its button
		// here. If this line moved above the first AddManualGroup call, nothing would change for
		// "guide", because that topic skips index buttons anyway. If it moved below a later group,
		// that group would be left out of the index.
		manualIndex = new WrapPanel { Margin = new Thickness(0d, 0d, 0d, 10d) };
		AutomationProperties.SetName(manualIndex, L("操作方法の索引", "Guide index"));
		sections.Children.Add(manualIndex);
		AddManualSection(sections, L("時計の移動", "Move the clock"), L("表示部分を左ドラッグして、好きな位置へ移動します。", "Drag the clock with the left mouse button to move it."));
		AddManualSection(sections, L("歯車（設定）", "Gear (settings)"), L("設定画面を開きます。全画面では大きく表示します。", "Open settings; the gear is larger in full screen."));
		AddManualSection(sections, L("最小化（－）", "Minimize (-)"), L("タスクバーへ最小化します。時計は終了しません。", "Minimize to the taskbar without quitting the clock."));
		AddManualSection(sections, L("閉じる（×）", "Close (x)"), L("現在の時計設定を保存して、アプリを終了します。", "Save the current clock settings and quit the app."));
		AddManualSection(sections, L("操作部分の自動非表示", "Auto-hide controls"), L("約5秒の無操作で隠れ、時計上のマウス操作で再表示します。", "Controls hide after five idle seconds; move over the clock to reveal them."));
		AddManualSection(sections, L("設定の即時反映", "Live changes"), L("外観は即時反映されます。アラームは保存が必要です。", "Appearance changes apply immediately; alarms require Save."));
		AddManualSection(sections, L("Windowsの時刻", "Windows time"), L("Windowsの日時とタイムゾーンを使用します。", "The clock uses the Windows date, time and time zone."));
		AddManualSection(sections, L("操作方法の開閉", "Expand or collapse the guide"), L("「サポート」の「操作方法」を押すと、説明を開閉できます。", "Click User guide in Support to expand or collapse the instructions."));
		AddManualSection(sections, L("見出しの「？」", "Heading help (?)"), L("見出しの右の「？」で対応する操作説明を開きます。", "Click ? beside a heading to open the matching guide section."));
		AddManualSection(sections, L("操作方法の索引", "Guide index"), L("索引の見出しを押すと、その大見出しの説明へ移動します。", "Select a heading in the index to jump to its guide section."));
		AddManualSection(sections, L("先頭に戻る", "Back to top"), L("大見出しの「↑」を押すと操作方法の先頭へ戻ります。", "Click ↑ beside a major heading to return to the top of the guide."));
		AddManualGroup(sections, L("モード", "Mode"), "mode");
		AddManualSection(sections, L("時計の表示", "Clock display"), L("アナログとデジタルを切り替えます。", "Switch between analog and digital clocks."));
		AddManualSection(sections, L("全画面モード", "Full screen"), L("画面全体に表示します。オフまたはESCで元に戻ります。", "Fill the screen; turn off or press Esc to exit full screen."));
		AddManualSection(sections, L("時計の配置", "Clock alignment"), L("全画面で9方向へ寄せます。中央（標準）が初期値です。", "Choose one of nine full-screen alignments; Center is the default."));
		AddManualSection(sections, L("コンパクトモード", "Compact mode"), L("小さく表示します。全画面とは同時に使用できません。", "Use a compact layout; full screen cannot be enabled at the same time."));
		AddManualSection(sections, L("ランダムモード", "Random mode"), L("外観を自動生成します。配置は毎回中央に戻します。", "Generate a random design and reset full-screen alignment to Center."));
		AddManualSection(sections, L("世界時計モード", "World clock mode"), L("手元の時計を残し、選択地域の日付と時刻を下に表示します。", "Keep the local clock and show the selected region's date and time below it."));
		AddManualSection(sections, L("都市・地域", "City / region"), L("1地域を選びます。時刻はWindowsのタイムゾーン規則に従います。", "Choose one region. Its time follows Windows time-zone rules."));
		AddManualSection(sections, L("時差表示", "Time difference"), L("都市名の直下に、時差と現地の時間帯を表示します。", "Below the city heading, see the time difference and the local time of day."));
		AddManualSection(sections, L("世界時計と他モード", "World clock and other modes"), L("コンパクトではオフ。全画面では中央。プリセットには保存しません。", "Off in compact mode, centered in full screen, and never saved in presets."));
		AddManualSection(sections, L("元に戻す", "Undo"), L("ランダム生成前の設定・配置へ、最大10回戻せます。", "Undo up to ten random designs, including the previous alignment."));
		AddManualSection(sections, L("常に手前に表示", "Always on top"), L("ほかの通常ウィンドウより手前に時計を表示します。", "Keep the clock in front of other ordinary windows."));
		AddManualGroup(sections, L("時計の外観（アナログ・デジタル）", "Clock appearance (analog and digital)"), "appearance");
		AddManualSection(sections, L("アナログ設定／デジタル設定", "Analog settings / Digital settings"), L("タブを開くと時計も切り替わり、外観を個別に設定できます。", "Opening a tab switches the clock; each mode has its own appearance."));
		AddManualSection(sections, L("時刻の表示形式（デジタル）", "Time format (digital)"), L("12時間表示（AM/PM付き）と24時間表示を選びます。", "Choose 12-hour time with AM/PM or 24-hour time."));
		AddManualSection(sections, L("日付と時計の間隔", "Date and clock spacing"), L("8pt刻みで、最大文字サイズの－1倍～＋4倍を調整します。", "Adjust in 8pt steps, from -1 to +4 times the larger text size."));
		AddManualSection(sections, L("背景", "Background"), L("カスタム色・黒・白・透過・グラデーション・画像を選びます。", "Choose custom color, black, white, transparent, gradient or image."));
		AddManualSection(sections, L("背景色を選ぶ…", "Choose background color…"), L("パレットで色を選び、カスタム色の背景にします。", "Choose a color from the palette for a custom background."));
		AddManualSection(sections, L("グラデーション", "Gradient"), L("開始色と終了色を選び、方向と開始位置を設定します。", "Choose two colors, then a direction and transition start."));
		AddManualSection(sections, L("グラデーションの方向", "Gradient direction"), L("上下・左右・斜めの8方向から選びます。", "Choose one of eight vertical, horizontal or diagonal directions."));
		AddManualSection(sections, L("色の変化を始める位置", "Start of color transition"), L("0～95%を5%刻みで調整し、プレビューで確認します。", "Adjust the transition start from 0 to 95% in 5% steps."));
		AddManualSection(sections, L("背景画像を選ぶ…", "Choose background image…"), L("Background Imagesや任意の場所からPNG・JPG・JPEG・BMPを選びます。", "Choose a PNG, JPG, JPEG or BMP from Background Images or another folder."));
		AddManualSection(sections, L("背景画像をコピー：OK／キャンセル", "Copy background image: OK / Cancel"), L("OKでBackground Imagesへコピー、キャンセルで元の場所を使います。", "OK copies to Background Images; Cancel uses the image at its original location."));
		AddManualSection(sections, L("背景画像の表示方法", "Background image fit"), L("全体表示・縦横比維持の切り取り・伸縮から選びます。", "Choose entire image, fill and crop, or stretch to the window."));
		AddManualSection(sections, L("背景画像の暗さ", "Background image darkness"), L("0～100%を10%刻みで調整します。0%は暗くしません。", "Adjust darkness in 10% steps; 0% keeps the original brightness."));
		AddManualSection(sections, L("全画面の背景ドラッグ", "Drag a full-screen background"), L("縦横比維持の切り取り時、見える範囲を移動できます。", "With Fill and crop in full screen, drag to move the visible area."));
		AddManualSection(sections, L("枠を表示しない", "Hide border"), L("枠を隠します。枠の色・形・線種・影の設定も隠れます。", "Hide the border and its color, shape, line style and shadow controls."));
		AddManualSection(sections, L("枠の色を選ぶ…", "Choose border color…"), L("カラーパレットで枠線の色を選びます。", "Choose the border color from the palette."));
		AddManualSection(sections, L("枠の形", "Border shape"), L("円・四角（角丸）・四角（角丸なし）から選びます。", "Choose a circle, rounded square or sharp-cornered square."));
		AddManualSection(sections, L("線種", "Line style"), L("細線・標準・太線の実線、破線、点線、二重線を選びます。", "Choose thin, standard or thick solid, dashed, dotted or double lines."));
		AddManualSection(sections, L("枠に影を付ける", "Show frame shadow"), L("枠に影を付けます。背景の明暗で影色を自動調整します。", "Add a border shadow whose color follows background brightness."));
		AddManualGroup(sections, L("日付（アナログ・デジタル）", "Date (analog and digital)"), "date");
		AddManualSection(sections, L("日付の表示", "Date display"), L("時計の上・下・非表示を選びます。非表示で関連設定も隠れます。", "Place the date above, below or hide it along with its controls."));
		AddManualSection(sections, L("日付の書式", "Date format"), L("Windowsの書式など10種類から、今日の日付を見て選びます。", "Choose from ten formats, previewed with today's date."));
		AddManualSection(sections, L("日付の文字サイズ", "Date text size"), L("8～160ptを8pt刻みで変更します。コンパクト中は操作不可です。", "Adjust from 8 to 160pt in 8pt steps; disabled in compact mode."));
		AddManualSection(sections, L("日付の文字色", "Date text color"), L("背景に合わせる「自動」または任意の色を選びます。", "Use automatic contrast with the background or choose a color."));
		AddManualSection(sections, L("日付のフォント…", "Date font…"), L("日付用のフォントを選びます。時計用とは別に設定できます。", "Choose the date font independently of the clock font."));
		AddManualSection(sections, L("太字（日付）", "Bold (date)"), L("日付を太字にします。時計側の太字には影響しません。", "Make the date bold without changing the clock."));
		AddManualSection(sections, L("斜体（日付）", "Italic (date)"), L("日付を斜体にします。時計側の斜体には影響しません。", "Make the date italic without changing the clock."));
		AddManualSection(sections, L("日付の透明度", "Date transparency"), L("10%刻みで変更します。0%は不透明、100%は見えません。", "Adjust in 10% steps; 0% is opaque and 100% is invisible."));
		AddManualGroup(sections, L("時刻（アナログ・デジタル共通）", "Time (shared control types)"), "time");
		AddManualSection(sections, L("時刻の表示サイズ", "Clock size"), L("8～160ptで文字や文字盤を拡縮します。コンパクト中は操作不可です。", "Resize the text or dial from 8 to 160pt; disabled in compact mode."));
		AddManualSection(sections, L("時刻の透明度", "Clock transparency"), L("時刻や針・目盛りを10%刻みで透過します。枠は変わりません。", "Change time, hands and marker transparency in 10% steps; not the border."));
		AddManualSection(sections, L("時計のフォント…", "Clock font…"), L("時刻・文字盤用のフォントを選びます。日付には影響しません。", "Choose the time and dial font without changing the date."));
		AddManualSection(sections, L("太字（時計）", "Bold (clock)"), L("時刻や文字盤の数字を太字にします。", "Make the time and dial numbers bold."));
		AddManualSection(sections, L("斜体（時計）", "Italic (clock)"), L("時刻や文字盤の数字を斜体にします。", "Make the time and dial numbers italic."));
		AddManualSection(sections, L("フォント選択：OK／キャンセル", "Font selection: OK / Cancel"), L("一覧とプレビューで確認し、OKで適用、キャンセルで取り消します。", "Use the list and preview; OK applies the font and Cancel discards it."));
		AddManualSection(sections, L("色選択：OK／キャンセル", "Color selection: OK / Cancel"), L("パレットで選び、OKで適用、キャンセルで取り消します。", "Choose a palette color; OK applies it and Cancel discards it."));
		AddManualGroup(sections, L("時刻（アナログ専用）", "Time (analog only)"), "analog-time");
		AddManualSection(sections, L("午前・午後を表示", "Show AM/PM indicator"), L("文字盤の下に午前・午後を表示します。オフで隠します。", "Show or hide the AM/PM indicator below the dial."));
		AddManualSection(sections, L("文字盤の目盛り", "Dial markers"), L("数字・ローマ数字・バーのみの3種類から選びます。", "Choose numbers, Roman numerals or bars only."));
		AddManualSection(sections, L("短針の色…", "Hour hand color…"), L("時を示す短針の色を選びます。", "Choose the color of the hour hand."));
		AddManualSection(sections, L("長針の色…", "Minute hand color…"), L("分を示す長針の色を選びます。", "Choose the color of the minute hand."));
		AddManualSection(sections, L("秒針の色…", "Second hand color…"), L("秒を示す秒針の色を選びます。", "Choose the color of the second hand."));
		AddManualSection(sections, L("針に影を付ける", "Show hand shadows"), L("針に控えめな影を付けます。影色は背景に合わせます。", "Add subtle hand shadows with color adapted to the background."));
		AddManualSection(sections, L("秒針を表示しない", "Hide second hand"), L("秒針だけを隠します。短針と長針は表示します。", "Hide the second hand while keeping the hour and minute hands."));
		AddManualSection(sections, L("文字盤の色", "Dial marker color"), L("数字・バーの色を、自動・黒・白・パレットから選びます。", "Choose automatic, black, white or a custom color for dial markers."));
		AddManualGroup(sections, L("時刻（デジタル専用）", "Time (digital only)"), "digital-time");
		AddManualSection(sections, L("時刻の文字色", "Time text color"), L("単色を選ぶか、時・分・秒をアナログの針の色に連動します。", "Use one color or match hours, minutes and seconds to analog hands."));
		AddManualSection(sections, L("一括で色を選ぶ…", "Choose one color…"), L("時・分・秒とコロンの色をまとめて変更します。", "Choose one color for all time digits and colons."));
		AddManualSection(sections, L("時刻の文字に影を付ける", "Show time text shadow"), L("時刻の文字に控えめな影を付けます。", "Add a subtle shadow to the time text."));
		AddManualSection(sections, L("秒を表示しない", "Hide seconds"), L("秒と直前のコロンを隠し、時・分だけにします。", "Hide seconds and their colon, leaving hours and minutes."));
		AddManualGroup(sections, L("設定：アラーム", "Settings: alarms"), "alarms");
		AddManualSection(sections, L("アラーム1～3", "Alarms 1-3"), L("最大3件の時刻・音・曜日を設定し、保存で確定します。", "Configure up to three alarms, then press Save."));
		AddManualSection(sections, L("時計を終了していても鳴らす", "Ring even when the clock is closed"), L("オンでタスク登録します。PC起動・サインイン中に動作します。", "Enable Task Scheduler alarms while the PC is awake and signed in."));
		AddManualSection(sections, L("繰り返し", "Repeat"), L("無効・毎日（曜日指定）・1回だけから選びます。", "Choose Disabled, Daily with selected weekdays, or Once."));
		AddManualSection(sections, L("繰り返し：1回だけ", "Repeat: Once"), L("今日の次の分以降を指定します。開始済みの分は保存不可です。", "Choose the next minute or later today; a minute already started is invalid."));
		AddManualSection(sections, L("時／分", "Hour / Minute"), L("24時間制で、時00～23・分00～59の一覧から選びます。", "Select hours 00-23 and minutes 00-59 in 24-hour time."));
		AddManualSection(sections, L("再生時間", "Playback time"), L("5秒～60分の候補から、鳴らし続ける長さを選びます。", "Choose how long to play, from 5 seconds to 60 minutes."));
		AddManualSection(sections, L("時刻の点滅", "Time blinking"), L("なし・ゆっくり（約2秒周期）・早い（約1秒周期）を選びます。", "Choose no blinking, slow (2-second cycle) or fast (1-second cycle)."));
		AddManualSection(sections, L("月・火・水・木・金・土・日", "Mon / Tue / Wed / Thu / Fri / Sat / Sun"), L("毎日のときだけ表示します。鳴らす曜日を1日以上選びます。", "Shown for Daily only; select at least one day to ring."));
		AddManualSection(sections, L("アラーム音", "Alarm sound"), L("Windows標準音か、Alarm Soundsフォルダー内のMP3・WAV・WMAを選びます。", "Choose Windows system sound or MP3, WAV or WMA from the Alarm Sounds folder."));
		AddManualSection(sections, L("試聴／停止", "Preview / Stop"), L("選んだ音を試聴します。再度押すと停止します。", "Preview the selected sound; press again to stop."));
		AddManualSection(sections, L("保存（アラーム）", "Save (alarms)"), L("3件をまとめて保存し、変更がなければグレーアウトします。", "Save all three alarms; the button dims until the settings change."));
		AddManualSection(sections, L("キャンセル（アラーム）", "Cancel (alarms)"), L("未保存の編集を取り消し、保存済みの内容に戻します。", "Discard unsaved alarm edits and reload the saved values."));
		AddManualSection(sections, L("アラームを停止", "Stop alarm"), L("鳴動と点滅を止めます。時計の左クリックでも停止できます。", "Stop sound and blinking; left-clicking the clock also stops the alarm."));
		AddManualGroup(sections, L("設定：プリセット・お気に入り", "Settings: presets and favorites"), "presets-favorites");
		// The trailing "presets" key registers this section itself, rather than a group header, as
		// the jump target for that topic. The same applies to "favorites", "name" and "reset"
		// below.
		AddManualSection(sections, L("現在の設定を保存", "Save current settings"), L("外観などを任意の名前の.clocksettingsへ書き出します。", "Export appearance and display settings to a .clocksettings file."), "presets");
		AddManualSection(sections, L("保存した設定を読み込む", "Load saved settings"), L("Presetsフォルダーのファイルを選び、読み込むかダブルクリックで適用します。", "Choose a file from the Presets folder, then Import or double-click to apply it."));
		AddManualSection(sections, L("プリセット：読み込む／キャンセル", "Preset: Import / Cancel"), L("読み込むで適用し、キャンセルで変更せずに閉じます。", "Import applies the chosen preset; Cancel closes without changes."));
		AddManualSection(sections, L("お気に入りの保存先・読み込み元", "Favorite slot to save or load"), L("登録・読み込みに使う枠を1～10から選びます。", "Choose one of ten favorite slots to save or load."), "favorites");
		AddManualSection(sections, L("お気に入りの名前", "Favorite name"), L("登録する設定の名前を80文字まで入力します。", "Enter a name of up to 80 characters for the favorite."));
		AddManualSection(sections, L("現在の設定をお気に入りに登録する", "Save current settings to favorite"), L("選んだ枠へ登録します。登録済みなら上書きを確認します。", "Save to the chosen slot; existing favorites require overwrite confirmation."));
		AddManualSection(sections, L("お気に入りの設定を読み込む", "Load favorite settings"), L("登録済みの枠の設定を適用します。未登録なら操作不可です。", "Apply the selected favorite; empty slots cannot be loaded."));
		AddManualGroup(sections, L("設定：名前・初期化", "Settings: name and reset"), "name-reset");
		AddManualSection(sections, L("ブランド名・ニックネーム（30文字まで）", "Brand or nickname (up to 30 characters)"), L("名前のバーを表示します。空欄で隠れ、文字は日付に合わせます。", "Show a name bar using the date font and color; leave empty to hide it."), "name");
		AddManualSection(sections, L("すべての設定を初期値に戻す", "Reset all settings to factory defaults"), L("時計を初期化します。テーマ・アラーム・お気に入りは残します。", "Reset the clock; keep the settings theme, alarms and favorites."), "reset");
		AddManualGroup(sections, L("設定画面の下部", "Settings window footer"), "footer");
		AddManualSection(sections, L("設定画面のテーマ", "Settings theme"), L("自動・朝昼夜・四季・ライト・ダークの配色を選びます。", "Choose Automatic, a time of day, a season, Light or Dark."));
		AddManualSection(sections, L("自動テーマ", "Automatic theme"), L("朝5～9時・昼10～16時・夜17～翌4時で自動選択します。", "Morning 05:00-09:59, Day 10:00-16:59, Night 17:00-04:59."));
		AddManualSection(sections, L("自動テーマの切り替え", "Automatic theme switching"), L("起動中も切り替わります。手動で選んだテーマは固定です。", "Switches while running; manually selected themes stay fixed."));
		AddManualSection(sections, L("閉じる（設定画面）", "Close (settings window)"), L("設定画面だけを閉じます。時計は動作を続けます。", "Close settings only; the clock keeps running."));
		AddManualGroup(sections, L("表示言語", "Display language"), "language");
		AddManualSection(sections, L("表示言語", "Display language"), L("設定タブでLanguagesフォルダー内の言語を選び、すぐ切り替えます。", "Choose a language from the Languages folder in Settings; it applies immediately."));
		AddManualSection(sections, L("起動時の言語", "Startup language"), L("毎回Windowsの地域から選び、対応ファイルがなければ英語にします。", "Each launch selects by Windows region, falling back to English if no file matches."));
		AddManualSection(sections, L("言語ファイルの編集", "Edit language files"), L("Languages内の.resxをPoeditなどで編集し、再起動すると反映します。", "Edit .resx files in Languages with Poedit or another editor, then restart to reload."));
		// The last group still gets a back-to-top button and an index entry like the others,
		// because only the "guide" topic is left out.
		AddManualGroup(sections, L("サポート", "Support"), "support");
		AddManualSection(sections, L("DesktopClock バージョン表示", "DesktopClock version"), L("サポートタブの先頭で、起動中のバージョンを確認できます。", "Check the running version at the top of the Support tab."));
		AddManualSection(sections, L("Webサイト", "Website"), L("既定のブラウザーで紹介ページを開きます。", "Open the app website in your default browser."));
		AddManualSection(sections, L("サポートへメールする", "Email support"), L("support@desktopclock.example宛てのメール作成画面を開きます。", "Compose an email to support@desktopclock.example; it is not sent automatically."));
		AddManualSection(sections, L("時計を終了", "Quit DesktopClock"), L("設定を保存して時計アプリを終了します。", "Save the clock settings and quit DesktopClock."));
	}

	/// <summary>
	/// Adds a 1-pixel horizontal rule with 12 units of space above and below. The brush is set by
	/// resource reference rather than copied, so the line follows the current settings theme when
	/// the resource under SettingsBorderBrushKey is replaced.
	/// </summary>
	private static void AddSettingsDivider(Panel panel) {
		Border divider = new Border { Height = 1d, Margin = new Thickness(0d, 12d, 0d, 12d) };
		divider.SetResourceReference(Border.BackgroundProperty, SettingsBorderBrushKey);
		panel.Children.Add(divider);
	}

	/// <summary>
	/// Creates a support button whose label wraps and is centered, adds it to the panel and returns
	/// it so the caller can adjust it further. The action is called with no arguments on every
	/// click. MinHeight keeps even a one-line label at least 44 units tall.
	/// </summary>
	private static Button AddSupportButton(Panel panel, string text, Action action) {
		Button button = new Button {
			Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center },
			Padding = new Thickness(4d),
			Margin = new Thickness(2d),
			MinHeight = 44d
		};
		// The content is a TextBlock rather than a string, so the accessible name is set from the
		// text explicitly.
		AutomationProperties.SetName(button, text);
		button.Click += (sender, e) => action();
		panel.Children.Add(button);
		return button;
	}

	/// <summary>
	/// Places the dialog next to the clock on the clock's monitor, on whichever side has more free
	/// space, then keeps it inside that monitor's working area. The working-area corners are
	/// converted into clock-local units, so 0 is the clock's own left and top edge. Example: clock
	/// width 300, work area from -100 to 1500 locally, dialog 500 wide: spaceLeft 100 and
	/// spaceRight 1200 pick the right side, so offsetX is 312; Min(312, 1000) is 312 and Max(-100,
	/// 312) is 312, giving dialog.Left = Left + 312.
	/// </summary>
	private void PlaceSettingsBesideClock(Window dialog) {
		Point origin = PointToScreen(new Point(0d, 0d));
		// The monitor is chosen by the clock's top-left corner, so a clock straddling two monitors
		// uses the one containing that corner.
		System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)origin.X, (int)origin.Y));
		System.Drawing.Rectangle workArea = screen.WorkingArea;
		Point topLeft = PointFromScreen(new Point(workArea.Left, workArea.Top));
		Point bottomRight = PointFromScreen(new Point(workArea.Right, workArea.Bottom));
		double spaceLeft = -topLeft.X;
		double spaceRight = bottomRight.X - ActualWidth;
		// The 12-unit gap separates the dialog from the clock on either side. When placed on the
		// left, the dialog's own width is subtracted so its right edge ends 12 units before the
		// clock.
		double offsetX = spaceRight >= spaceLeft ? ActualWidth + 12d : -dialog.Width - 12d;
		dialog.Left = Left + Math.Max(topLeft.X, Math.Min(offsetX, bottomRight.X - dialog.Width));
		// The dialog's top lines up with the clock's top (0) unless that would push its bottom
		// past the work area. In that case it moves up just enough, but never above the work
		// area's top. Example: bottom at 500 and dialog height 600 give Min(0, -100) = -100, so it
		// is raised by 100.
		dialog.Top = Top + Math.Max(topLeft.Y, Math.Min(0d, bottomRight.Y - dialog.Height));
	}

	/// <summary>
	/// Opens the guide and scrolls the support scroll viewer so the guide's expander is at the top.
	/// Nothing happens unless all three controls already exist.
	/// </summary>
	private void ReturnToManualTop() {
		if (manualExpander == null || settingsTabs == null || supportScroll == null) return;
		manualExpander.IsExpanded = true;
		// Switches the settings tabs to index 4 before scrolling, because the expander's position
		// can only be measured against supportScroll once that content is shown.
		settingsTabs.SelectedIndex = 4;
		ClearHelpHighlight();
		// Each call takes a new request number. A deferred scroll from an earlier call sees a
		// newer number and does nothing, so rapid clicks scroll only once, to the latest target.
		int request = ++helpNavigationRequest;
		Expander expander = manualExpander;
		ScrollViewer scroll = supportScroll;
		// The scroll is deferred to Loaded priority so expanding the expander and switching tabs
		// are laid out first. Measuring before that could use stale positions. The expander and
		// scroll viewer are captured in locals, so the callback uses the instances that existed
		// when the request was made.
		Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
			if (request != helpNavigationRequest) return;
			Point top = expander.TranslatePoint(new Point(0d, 0d), scroll);
			// TranslatePoint gives the expander's offset relative to the visible viewport. Adding
			// it to the current offset moves the expander to the top, for example offset 400 plus
			// top.Y 250 scrolls to 650.
			scroll.ScrollToVerticalOffset(scroll.VerticalOffset + top.Y);
		}));
	}

	/// <summary>
	/// Adds a bold group heading and, for every topic except "guide", a back-to-top button plus an
	/// index entry. The heading is tagged with the topic and stored in helpTargets, so a later
	/// group with the same topic key replaces the earlier target.
	/// </summary>
	private void AddManualGroup(Panel panel, string title, string topic = null) {
		StackPanel header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0d, 16d, 0d, 8d), Tag = topic };
		header.Children.Add(new TextBlock {
			Text = title,
			FontSize = 15d,
			FontWeight = FontWeights.Bold,
			TextWrapping = TextWrapping.NoWrap,
			TextTrimming = TextTrimming.CharacterEllipsis,
			VerticalAlignment = VerticalAlignment.Center
		});
		if (topic != "guide") {
			string backToTop = L("先頭に戻る", "Back to top");
			// The back-to-top button reuses closeButton's template, so closeButton must already be
			// created when the guide is built.
			Button topButton = new Button {
				Content = "↑",
				FontSize = 18.666666666666668,
				FontFamily = new FontFamily("Segoe UI Symbol"),
				Width = 28d,
				Height = 28d,
				MinWidth = 28d,
				MinHeight = 28d,
				Padding = new Thickness(0d),
				Margin = new Thickness(6d, 0d, 0d, 0d),
				VerticalAlignment = VerticalAlignment.Center,
				Background = Brushes.Transparent,
				BorderThickness = new Thickness(0d),
				Cursor = Cursors.Hand,
				ToolTip = backToTop,
				Tag = "manual-top",
				Template = closeButton.Template
			};
			topButton.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
			// The accessible name includes the group title, so screen readers can tell apart the
			// many identical arrow buttons.
			AutomationProperties.SetName(topButton, backToTop + ": " + title);
			topButton.Click += (sender, e) => {
				// Marking the click handled stops it from bubbling to parent elements.
				e.Handled = true;
				ReturnToManualTop();
			};
			header.Children.Add(topButton);
			// Index entries are added only once manualIndex exists and the group has a topic.
			// Groups built before the index panel is created, or without a topic, appear only as
			// headings.
			if (manualIndex != null && topic != null) {
				Button indexButton = new Button {
					Content = title,
					FontSize = 12.5,
					MinHeight = 30d,
					Padding = new Thickness(8d, 4d, 8d, 4d),
					Margin = new Thickness(0d, 0d, 6d, 6d),
					Tag = topic
				};
				AutomationProperties.SetName(indexButton, title);
				indexButton.Click += (sender, e) => {
					e.Handled = true;
					FrameworkElement target;
					// The target is looked up at click time, not when the button is made. So the
					// button jumps to whatever element holds the topic key when clicked, including
					// a section registered later under the same key.
					if (supportScroll != null && helpTargets.TryGetValue(topic, out target)) target.BringIntoView();
				};
				manualIndex.Children.Add(indexButton);
			}
		}
		panel.Children.Add(header);
		if (topic != null) helpTargets[topic] = header;
	}

	/// <summary>
	/// Adds one guide entry as a semibold title over an indented instruction line. Both lines stay
	/// on a single line and are cut off with an ellipsis when the panel is narrower than the text.
	/// A topic key, when given, makes this section the help target for that key and replaces any
	/// earlier element stored under it.
	/// </summary>
	private void AddManualSection(Panel panel, string title, string instructions, string topic = null) {
		StackPanel section = new StackPanel { Margin = new Thickness(0d, 0d, 0d, 12d) };
		section.Children.Add(new TextBlock {
			Text = title,
			FontSize = 13d,
			FontWeight = FontWeights.SemiBold,
			TextWrapping = TextWrapping.NoWrap,
			TextTrimming = TextTrimming.CharacterEllipsis,
			Margin = new Thickness(0d, 0d, 0d, 3d)
		});
		section.Children.Add(new TextBlock {
			Text = instructions,
			FontSize = 12d,
			TextWrapping = TextWrapping.NoWrap,
			TextTrimming = TextTrimming.CharacterEllipsis,
			Margin = new Thickness(12d, 0d, 0d, 0d)
		});
		panel.Children.Add(section);
		if (topic != null) helpTargets[topic] = section;
	}

	/// <summary>
	/// Passes the address to the shell, which opens it with the user's default handler, for example
	/// a browser for a web address or a mail client for a mail address.
	/// </summary>
	private void OpenSupportLink(string address, string errorMessage) {
		try {
			Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
		} catch (Win32Exception) {
			MessageBox.Show(SettingsOwner, errorMessage, L("サポート", "Support"), MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}

	/// <summary>
	/// Uses the custom date colour when one is set, and otherwise the window's Foreground brush at
	/// the time of the call. That brush is assigned, not bound, so the method must be called again
	/// after Foreground changes for the date to follow it.
	/// </summary>
	private void ApplyDateColor() {
		date.Foreground = customDateColor.HasValue ? new SolidColorBrush(customDateColor.Value) : Foreground;
	}

	/// <summary>
	/// Toggles full-screen wallpaper mode. Turning it off always works, while turning it on is
	/// ignored in compact mode, so the two modes are never active together from this path.
	/// </summary>
	private void ToggleWallpaper() {
		if (wallpaperMode) {
			ExitWallpaper();
		} else {
			if (compactMode) return;
			// A window without a presentation source cannot convert points to screen coordinates,
			// so before the window is shown the primary screen's size is used instead.
			if (PresentationSource.FromVisual(this) == null) {
				EnterWallpaper(new Rect(0d, 0d, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));
			} else {
				// The monitor is picked from the clock's centre point, so a clock spanning two
				// monitors goes full screen on the one holding most of its middle.
				Point center = PointToScreen(new Point(ActualWidth / 2d, ActualHeight / 2d));
				System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)center.X, (int)center.Y));
				Point topLeft = PointFromScreen(new Point(screen.Bounds.Left, screen.Bounds.Top));
				Point bottomRight = PointFromScreen(new Point(screen.Bounds.Right, screen.Bounds.Bottom));
				// The monitor bounds are converted to clock-local units and shifted by the
				// window's Left and Top, giving a rectangle in the same units used to position the
				// window. Example: local corners (-200, -50) and (1720, 1030) with Left 200 and
				// Top 50 give a rectangle at (0, 0) sized 1920 by 1080.
				EnterWallpaper(new Rect(Left + topLeft.X, Top + topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y));
				// The clock is activated only when no settings window is open, so an open settings
				// window keeps focus.
				if (settingsWindow == null) Activate();
			}
		}
	}

	/// <summary>
	/// Applies a stored full-screen request, if there is one, so that the mode matches it. Compact
	/// mode overrides a request for full screen. The mode changes only when the current state
	/// differs, so calling this repeatedly has no further effect. Example: a request for true while
	/// compact is on counts as false, and leaves wallpaper mode if it is active.
	/// </summary>
	private void ApplyRequestedFullscreen() {
		if (!requestedFullscreen.HasValue) return;
		bool fullscreen = requestedFullscreen.Value && !compactMode;
		if (fullscreen && !wallpaperMode) ToggleWallpaper();
		else if (!fullscreen && wallpaperMode) ExitWallpaper();
	}
}
