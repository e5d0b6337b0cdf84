/*
 * Rings scheduled alarms and builds the clock's settings window. A background run opens the
 * per-user named mutex and rings only when no clock instance holds it. It loads the stored alarms
 * and queues any that are due through CheckAlarmSchedule. UpdateAlarmPlayback takes queued alarms
 * one at a time, plays a sound with file fallbacks and blinks the face until the alarm's duration
 * has passed. One-time alarms are disabled once they fire and are saved together with the last
 * processed minute. The settings window exists at most once, and a language switch rebuilds it
 * while keeping the tab, scroll position, favorite and alarm draft.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Globalization;
using System.IO;
using System.Text;
using System.Security.Principal;
using System.Windows.Input;
using System.Threading;
using System.Windows.Media.Animation;
using Microsoft.Win32;

internal sealed partial class DesktopClock : Window {
    /// <summary>
    /// The name is in the Local namespace and includes the current user's SID, so each signed-in
    /// user gets a separate marker; RunScheduledAlarm reads the existence of this mutex as a
    /// running clock.
    /// </summary>
    static string RunningClockName(){using(WindowsIdentity user=WindowsIdentity.GetCurrent())return @"Local\DesktopClock-Running-"+user.User.Value;}
    void RunScheduledAlarm(System.Windows.Application app){
        // When a clock is already running, the scheduler leaves everything to it and exits without
        // touching settings; only existence matters, so the opened handle is disposed at once.
        Mutex running;if(Mutex.TryOpenExisting(RunningClockName(),out running)){running.Dispose();return;}
        LoadAlarms(ReadStoredSettings(AlarmSettingsValue));
        if(!useAlarmScheduler)return;
        DateTime now=DateTime.Now,minute=AlarmMinute(now);
        // ProcessScheduledAlarms stores this minute as invariant-culture ticks, so two scheduler
        // launches at 07:30 ring only once.
        if(ReadStoredSettings("ScheduledAlarmMinute")==minute.Ticks.ToString(CultureInfo.InvariantCulture))return;
        // When nothing became due, no window is created and the process returns without running
        // the application.
        ProcessScheduledAlarms(now);if(pendingAlarms.Count==0)return;
        Button stop=new Button {Content=alarmStop.Content,IsDefault=true,MinWidth=140,Margin=new Thickness(14),Padding=new Thickness(10,6,10,6)};
        Window notification=new Window {Title=L("DesktopClock アラーム","DesktopClock alarm"),Content=stop,WindowStartupLocation=WindowStartupLocation.CenterScreen,SizeToContent=SizeToContent.WidthAndHeight,Topmost=true,ResizeMode=ResizeMode.NoResize};
        DispatcherTimer playbackTimer=new DispatcherTimer {Interval=TimeSpan.FromMilliseconds(150)};
        AlarmNotificationScope scope=new AlarmNotificationScope {notification=notification,playbackTimer=playbackTimer,clock=this};
        stop.Click+=scope.CloseClicked;
        notification.PreviewKeyDown+=scope.NotificationKeyDown;
        // Every 150 ms the tick plays and blinks the alarm, and closes the notification as soon
        // as nothing rings or waits, whether the duration ran out or it was stopped.
        playbackTimer.Tick+=scope.PlaybackTick;
        notification.Loaded+=scope.NotificationLoaded;
        // Any way of closing the window, whether the button, Escape or the title bar, clears the
        // queue, silences the sound and ends the application, which would otherwise wait for the
        // hidden clock window.
        notification.Closed+=scope.NotificationClosed;
        notification.Closed+=delegate{app.Shutdown();};
        app.Run(notification);
    }
    void ProcessScheduledAlarms(DateTime now){
        // Nothing is written unless the queue grew. changed is true only when a one-time alarm was
        // consumed, so the alarm list is rewritten only in that case.
        int before=pendingAlarms.Count;bool changed=CheckAlarmSchedule(now);if(pendingAlarms.Count==before)return;
        WriteStoredSettings("ScheduledAlarmMinute",lastAlarmMinute.Ticks.ToString(CultureInfo.InvariantCulture));
        if(changed)WriteStoredSettings(AlarmSettingsValue,ScheduledAlarmPrefix+SerializeAlarms(alarms));
    }
    /// <summary>
    /// Each preset becomes one line of pipe-separated fields: repeat as an integer, minutes,
    /// duration, the audio name as UTF-8 Base64 so that pipes or newlines in a name cannot break
    /// the format, an empty fifth field, weekdays, the once date as yyyy-MM-dd or empty for
    /// MinValue, and blink. A 07:30 alarm stores 450 as its minutes.
    /// </summary>
    static string SerializeAlarms(AlarmPreset[] presets){
        StringBuilder result=new StringBuilder();
        for(int i=0;i<presets.Length;i++){
            AlarmPreset item=presets[i];if(i>0)result.Append('\n');
            result.AppendFormat(CultureInfo.InvariantCulture,"{0}|{1}|{2}|{3}||{4}|{5}|{6}",(int)item.Repeat,item.Minutes,item.Duration,Convert.ToBase64String(Encoding.UTF8.GetBytes(item.AudioName)),item.Weekdays,item.OnceDate==DateTime.MinValue?"":item.OnceDate.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture),item.Blink);
        }
        return result.ToString();
    }
    /// <summary>
    /// At 07:30:10 with minutes 450, today plus 450 minutes is 07:30:00, which is not after now, so
    /// the current minute already counts as past.
    /// </summary>
    static bool IsFutureAlarmTime(DateTime now,int minutes){
        return now.Date.AddMinutes(minutes)>now;
    }
    /// <summary>
    /// Truncates to the start of the minute, for example 07:30:45 becomes 07:30:00.
    /// </summary>
    static DateTime AlarmMinute(DateTime now){
        return now.Date.AddMinutes(now.Hour*60+now.Minute);
    }
    /// <summary>
    /// Queues every preset due in the current minute and returns true when a one-time preset was
    /// consumed. lastAlarmMinute limits this to one scan per minute, and alarmLastDates stops a
    /// preset from firing twice on the same date.
    /// </summary>
    bool CheckAlarmSchedule(DateTime now){
        DateTime minute=AlarmMinute(now);
        // A repeat call within the same minute returns before scanning, so it cannot queue the
        // same alarms twice.
        if(minute==lastAlarmMinute)return false;
        lastAlarmMinute=minute;bool changed=false;
        for(int i=0;i<alarms.Length;i++){
            AlarmPreset alarm=alarms[i];
            // Skipped presets are disabled ones, those whose minute of day differs (07:30 is 450),
            // and those that already fired today.
            if(alarm.Repeat==AlarmRepeat.Disabled||alarm.Minutes!=now.Hour*60+now.Minute||alarmLastDates[i]==now.Date)continue;
            if(alarm.Repeat==AlarmRepeat.Daily&&!IncludesAlarmWeekday(alarm.Weekdays,now))continue;
            // A once alarm with no date (MinValue) fires on whatever day its minute comes next; a
            // dated one fires only on that date.
            if(alarm.Repeat==AlarmRepeat.Once&&alarm.OnceDate!=DateTime.MinValue&&alarm.OnceDate!=now.Date)continue;
            alarmLastDates[i]=now.Date;
            pendingAlarms.Enqueue(alarm);
            if(alarm.Repeat==AlarmRepeat.Once){
                // The fired preset is replaced by a disabled copy with its date cleared, and the
                // subscriber receives its index so it can update its view of the list.
                alarms[i]=new AlarmPreset(AlarmRepeat.Disabled,alarm.Minutes,alarm.Duration,alarm.AudioName,alarm.Weekdays,
                    DateTime.MinValue,alarm.Blink);
                changed=true;
                if(oneTimeAlarmConsumed!=null)oneTimeAlarmConsumed(i);
            }
        }
        return changed;
    }
    void ToggleAlarmPreview(Button button,ComboBox soundPicker){
        // Captured before StopAlarmPreview clears alarmPreviewButton, so a second click on the
        // playing button only stops the preview.
        bool wasPlaying=alarmPreviewButton==button;
        StopAlarmPreview();if(wasPlaying||ringingAlarm!=null)return;
        string[] files=GetAlarmSoundFiles(null)??new string[0];
        // Picker index 0, or an empty sound folder, plays the looping system exclamation sound; if
        // PlaySoundW reports failure, the button keeps its label.
        if(files.Length==0 || soundPicker.SelectedIndex==0){
            playingPreviewSystemSound=DesktopClock.PlaySoundW("SystemExclamation",IntPtr.Zero,LoopSystemSoundFlags);
            if(!playingPreviewSystemSound)return;
            alarmPreviewButton=button;button.Content=L("停止","Stop");alarmPreviewTimer.Start();return;
        }
        int index=FindAlarmSound(files,(string)soundPicker.SelectedItem);
        // When the chosen name is not among the current files, the choices are refilled from disk
        // and the lookup is tried again before giving up.
        if(index<0){PopulateAlarmSoundChoices(soundPicker,(string)soundPicker.SelectedItem);index=FindAlarmSound(files,(string)soundPicker.SelectedItem);if(index<0)return;}
        Uri uri;if(!Uri.TryCreate(files[index],UriKind.Absolute,out uri)||!uri.IsFile)return;
        MediaPlayer player=new MediaPlayer();alarmPreviewPlayer=player;alarmPreviewButton=button;button.Content=L("停止","Stop");
        PreviewPlayerScope scope=new PreviewPlayerScope {player=player,clock=this};
        player.MediaOpened+=scope.MediaOpened;
        player.MediaFailed+=scope.MediaFailed;
        // A file preview plays once, then the button returns to Preview.
        player.MediaEnded+=scope.MediaEnded;
        player.Open(uri);
    }
    void StopAlarmPreview(){
        alarmPreviewTimer.Stop();
        // A null sound name stops the looping system sound; the flag is cleared even when no
        // system sound was playing.
        if(playingPreviewSystemSound)DesktopClock.PlaySoundW(null,IntPtr.Zero,0);playingPreviewSystemSound=false;
        MediaPlayer player=alarmPreviewPlayer;alarmPreviewPlayer=null;
        if(player!=null)player.Close();
        if(alarmPreviewButton!=null)alarmPreviewButton.Content=L("試聴","Preview");
        alarmPreviewButton=null;
    }
    /// <summary>
    /// While an alarm rings, the face blinks until Duration seconds have elapsed and then the alarm
    /// ends. An idle state with a non-empty queue then starts the next alarm in the same call, so
    /// queued alarms ring one after another.
    /// </summary>
    void UpdateAlarmPlayback(){
        if(ringingAlarm!=null){
            if(alarmElapsed.Elapsed.TotalSeconds<ringingAlarm.Duration){UpdateAlarmBlink();}
            else EndAlarmSound();
        }
        if(ringingAlarm==null && pendingAlarms.Count>0){
            // Any running preview is stopped so it never plays over the alarm.
            StopAlarmPreview();
            ringingAlarm=pendingAlarms.Dequeue();alarmStop.Visibility=Visibility.Visible;
            alarmElapsed.Restart();
            if(resetAlarmSaveState!=null)resetAlarmSaveState();
            UpdateAlarmBlink();
            string[] files=GetAlarmSoundFiles(null)??new string[0];
            if(files.Length==0 || ringingAlarm.AudioName.Length==0){
                playingSystemSound=DesktopClock.PlaySoundW("SystemExclamation",IntPtr.Zero,LoopSystemSoundFlags);
            }else{
                int preferred=FindAlarmSound(files,ringingAlarm.AudioName);
                // The preferred file goes first and every other file follows in folder order. When
                // preferred is -1, all files are tried from the first, so a missing or failing
                // file falls back to the next one.
                Queue<string> candidates=new Queue<string>();if(preferred>=0)candidates.Enqueue(files[preferred]);
                for(int i=0;i<files.Length;i++)if(i!=preferred)candidates.Enqueue(files[i]);
                PlayNextAlarmFile(candidates);
            }
        }
    }
    /// <summary>
    /// Skips entries that are not existing absolute file paths and opens the first usable one.
    /// A failure or a file without audio recurses with the same queue, so each file is tried at
    /// most once; the end of playback loops the file. The loop also stops once ringingAlarm has
    /// been cleared.
    /// </summary>
    void PlayNextAlarmFile(Queue<string> candidates){
        CloseAlarmPlayer();
        while(ringingAlarm!=null && candidates.Count>0){
            string sound=candidates.Dequeue();Uri uri;
            if(!Uri.TryCreate(sound,UriKind.Absolute,out uri)||!uri.IsFile||!File.Exists(sound))continue;
            MediaPlayer current=new MediaPlayer();alarmPlayer=current;
            AlarmPlayerScope scope=new AlarmPlayerScope {queueScope=new AlarmQueueScope {clock=this,candidates=candidates},player=current};
            current.MediaOpened+=scope.MediaOpened;
            current.MediaFailed+=scope.MediaFailed;
            current.MediaEnded+=scope.MediaEnded;
            current.Open(uri);return;
        }
    }
    void CloseAlarmPlayer(){
        MediaPlayer player=alarmPlayer;alarmPlayer=null;
        if(player!=null)player.Close();
    }
    /// <summary>
    /// Blink 0 keeps full opacity, blink 1 uses a 2-second period and other values a 1-second
    /// period, bright for the first half. With blink 1 at 2.7 s, 2.7 % 2 = 0.7 &lt; 1 gives 1.0; at
    /// 3.2 s the remainder 1.2 gives 0.15.
    /// </summary>
    static double AlarmBlinkOpacity(int blink,double seconds){
        if(blink==0)return 1;
        double period=blink==1?2.0:1.0;
        return seconds%period<(period/2.0)?1.0:0.15;
    }
    void UpdateAlarmBlink(){
        // The blink level is scaled by the time transparency: in the dim phase with
        // timeTransparency 20, the result is 0.15 × 0.8 = 0.12, and the hands copy it.
        double alarmOpacity=ringingAlarm==null?1.0:AlarmBlinkOpacity(ringingAlarm.Blink,alarmElapsed.Elapsed.TotalSeconds);
        time.Opacity=alarmOpacity*(1-CurrentAppearance.timeTransparency/100.0); // テキスト背景枠線以下は点滅しない
        foreach(Line hand in hands)hand.Opacity=time.Opacity;
    }
    void EndAlarmSound(){
        if(resetAlarmSaveState!=null)resetAlarmSaveState();
        // ringingAlarm is cleared before UpdateAlarmBlink so opacity returns to the steady level;
        // clearing it also stops a pending PlayNextAlarmFile chain.
        ringingAlarm=null;UpdateAlarmBlink();alarmElapsed.Reset();
        CloseAlarmPlayer();
        if(playingSystemSound)DesktopClock.PlaySoundW(null,IntPtr.Zero,0);playingSystemSound=false;
        alarmStop.Visibility=Visibility.Collapsed;
    }
    /// <summary>
    /// The queue is cleared first so that ending the current sound cannot start another alarm.
    /// </summary>
    void StopAlarms(){pendingAlarms.Clear();EndAlarmSound();}
    Window SettingsOwner{get{return settingsWindow??this;}}
    /// <summary>
    /// A second request only restores and activates the existing window. The new window is created
    /// while settingsWindow is still null, so its owner is always the clock.
    /// </summary>
    void ShowSettings(){
        if(settingsWindow!=null){
            if(settingsWindow.WindowState==WindowState.Minimized)settingsWindow.WindowState=WindowState.Normal;
            settingsWindow.Activate();return;
        }
        // The size is capped by the work area so the window fits on small screens.
        Window dialog=new Window {Owner=SettingsOwner,Title=L("DesktopClock の設定","DesktopClock settings"),
            Width=Math.Min(650,SystemParameters.WorkArea.Width),
            Height=Math.Min(690,SystemParameters.WorkArea.Height),MinWidth=320,MinHeight=280,ShowInTaskbar=false,
            Background=SystemColors.ControlBrush,WindowStartupLocation=WindowStartupLocation.Manual};
        settingsWindow=dialog;BuildSettingsContent(dialog);ApplySettingsTheme(dialog);
        PlaceSettingsBesideClock(dialog);
        dialog.PreviewKeyDown+=(s,e)=>{if(e.Key==Key.Escape&&wallpaperMode){e.Handled=true;ExitWallpaper();}};
        // Every reference into the old visual tree is dropped so later refreshes and help lookups
        // never touch closed controls.
        dialog.Closed+=delegate{
            if(closeAlarmEditor!=null)closeAlarmEditor();settingsWindow=null;refreshSettingsControls.Clear();ClearHelpHighlight();helpTargets.Clear();settingsTabs=null;manualExpander=null;manualIndex=null;helpNavigationRequest++;supportScroll=null;
            languagePicker=null;favoritePicker=null;favoriteName=null;
        };
        dialog.Show();
    }
    /// <summary>
    /// Builds a bottom command bar with Close docked right and the theme picker beside it, then
    /// adds the tabs as the last child to fill the rest. SwitchLanguage depends on the tabs being
    /// that last child. Brushes are set as resource references so ApplySettingsTheme can restyle
    /// without a rebuild.
    /// </summary>
    void BuildSettingsContent(Window dialog){
        DockPanel panel=new DockPanel {Margin=new Thickness(16)};
        panel.FlowDirection=languageDateCulture!=null&&languageDateCulture.TextInfo.IsRightToLeft?FlowDirection.RightToLeft:FlowDirection.LeftToRight;
        panel.SetResourceReference(TextElement.ForegroundProperty,SettingsTextBrushKey);
        dialog.SetResourceReference(Control.BackgroundProperty,SettingsPanelBrushKey);
        DockPanel commands=new DockPanel {Margin=new Thickness(0,10,0,0)};
        Button close=new Button {Content=L("閉じる","Close"),MinWidth=90,MinHeight=32,Margin=new Thickness(12,0,0,0)};
        close.Click+=delegate{dialog.Close();};
        DockPanel.SetDock(close,Dock.Right);commands.Children.Add(close);
        close.VerticalAlignment=VerticalAlignment.Stretch;
        StackPanel languageBox=new StackPanel {HorizontalAlignment=HorizontalAlignment.Left,VerticalAlignment=VerticalAlignment.Center};
        ComboBox themePicker=AddThemePicker(languageBox);
        // This assumes the picker's row is a Border holding a Grid, and compacts it to fit the
        // command bar.
        Border themeBorder=(Border)languageBox.Children[0];themeBorder.Margin=new Thickness(0);
        Grid themeGrid=(Grid)themeBorder.Child;themeGrid.Margin=new Thickness(8,5,4,5);
        foreach(ColumnDefinition column in themeGrid.ColumnDefinitions)column.Width=GridLength.Auto;themePicker.Width=88;themePicker.Margin=new Thickness(6,0,0,0);
        commands.Children.Add(languageBox);DockPanel.SetDock(commands,Dock.Bottom);panel.Children.Add(commands);panel.Children.Add(BuildSettingsTabs());
        dialog.Content=panel;
    }
    void AddLanguagePicker(Panel panel){
        SettingsHeading(panel,L("言語","Language"),null);
        // The language change is queued through BeginInvoke so the selection event finishes before
        // SwitchLanguage replaces the panel that holds this picker.
        languagePicker=SettingsChoice(panel,L("表示言語","Display language"),
            availableLanguages.ConvertAll(item=>item.Name+" ("+item.Code+")").ToArray(),
            ()=>availableLanguages.IndexOf(activeLanguage),
            choice=>{string code=availableLanguages[choice].Code;Dispatcher.BeginInvoke(new Action(()=>SwitchLanguage(code)));},null);
        panel.Children.Add(new TextBlock {Text=L("起動時はWindowsの地域設定から選択します。対応する言語ファイルがなければ英語になります。","At each launch, the Windows region selects the language. English is used if no matching language file is available."),TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,4,0,8)});
    }
    /// <summary>
    /// Does nothing when the code matches ignoring case. During an alarm save, it only refreshes
    /// the controls, which puts the picker back. Otherwise it records the tab, expander, scroll
    /// offset, favorite and alarm draft, switches the language, rebuilds the content and restores
    /// them.
    /// </summary>
    void SwitchLanguage(string code){
        if(String.Equals(ActiveLanguageCode,code,StringComparison.OrdinalIgnoreCase))return;
        if(alarmSaveInProgress){RefreshSettingsControls();return;}
        Window dialog=settingsWindow;DockPanel panel=dialog==null?null:dialog.Content as DockPanel;
        TabControl tabs=panel==null?null:panel.Children[panel.Children.Count-1] as TabControl;
        int selectedTab=tabs==null?0:tabs.SelectedIndex;bool manualExpanded=manualExpander!=null&&manualExpander.IsExpanded;
        double manualScroll=tabs==null?0:((ScrollViewer)((TabItem)tabs.SelectedItem).Content).VerticalOffset;
        int selectedFavorite=favoritePicker==null?0:favoritePicker.SelectedIndex;
        string typedFavoriteName=favoriteName==null?null:favoriteName.Text;
        // captureAlarmDraft returns an action that writes the unsaved editor values back once the
        // new editor exists.
        Action alarmDraft=captureAlarmDraft==null?null:captureAlarmDraft();
        if(closeAlarmEditor!=null)closeAlarmEditor();refreshSettingsControls.Clear();
        ActivateLanguage(code);
        closeButton.ToolTip=L("閉じる","Close");minimizeButton.ToolTip=L("最小化","Minimize");menuButton.ToolTip=L("設定","Settings");
        AutomationProperties.SetName(closeButton,(string)closeButton.ToolTip);AutomationProperties.SetName(minimizeButton,(string)minimizeButton.ToolTip);AutomationProperties.SetName(menuButton,(string)menuButton.ToolTip);
        alarmStop.Content=L("アラームを停止","Stop alarm");
        lastTime=null;UpdateClock(DateTime.Now);SyncWorldClockAppearance();
        if(dialog==null)return;
        dialog.Title=L("DesktopClock の設定","DesktopClock settings");BuildSettingsContent(dialog);
        DockPanel fresh=(DockPanel)dialog.Content;TabControl freshTabs=(TabControl)fresh.Children[fresh.Children.Count-1];
        manualExpander.IsExpanded=manualExpanded;freshTabs.SelectedIndex=selectedTab;
        if(favoritePicker!=null)favoritePicker.SelectedIndex=selectedFavorite;
        if(favoriteName!=null && typedFavoriteName!=null)favoriteName.Text=typedFavoriteName;
        if(alarmDraft!=null){
            // The alarm tab is index 3 and its editor host is the second child of its panel; the
            // editor is built first if it is still empty.
            Panel alarmPanel=(Panel)((ScrollViewer)((TabItem)freshTabs.Items[3]).Content).Content;
            ContentControl editor=(ContentControl)alarmPanel.Children[1];
            if(editor.Content==null)BuildAlarmEditor(editor);
            alarmDraft();
        }
        // Layout is updated before scrolling so the restored offset applies to measured content.
        ApplySettingsTheme(dialog);dialog.UpdateLayout();((ScrollViewer)((TabItem)freshTabs.SelectedItem).Content).ScrollToVerticalOffset(manualScroll);
    }
    ComboBox AddThemePicker(Panel panel){
        // The choice index maps into SettingsThemeOrder, and the theme is written to storage only
        // when persistentSettings is set.
        return SettingsChoice(panel,L("設定画面のテーマ","Settings theme"),new[]{
            L(AutomaticValue,"Automatic"),L("朝","Morning"),L("昼","Day"),L("夜","Night"),L("春","Spring"),L("夏","Summer"),L("秋","Autumn"),L("冬","Winter"),L("ライト","Light"),L("ダーク","Dark")},
            ()=>Array.IndexOf(SettingsThemeOrder,settingsTheme),choice=>{settingsTheme=SettingsThemeOrder[choice];if(settingsWindow!=null)ApplySettingsTheme(settingsWindow);if(persistentSettings)WriteStoredSettings("SettingsTheme",settingsTheme.ToString());},null);
    }
}
