/*
 * Runs one long sequence of checks against the live window state, throwing
 * InvalidOperationException with a message on the first mismatch. Each block changes fields or
 * appearances, applies them through the same methods the UI uses, then either reads rendered
 * properties or exports, resets and re-imports to prove the values round-trip. ResetSettings
 * separates most blocks, but several blocks deliberately build on the state left by the previous
 * one, so reordering or inserting steps can change what later checks see. Temporary folders under
 * the system temp path are created and deleted within try/finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed partial class DesktopClock
{
    /// <summary>
    /// Shares the window's fields with the real clock, so after it returns the clock is left in
    /// whatever state the last block set, not in a reset state.
    /// </summary>
    void Check()
    {
        // Alarm scheduling is checked first, before any settings are changed here.
        CheckAlarmScheduling();
        CheckWindowAlarmEditorAndSettings();
        SetDigital(true);
        dateSize = 40;
        timeSize = 160;
        CurrentAppearance.dateSpacing = 640;
        // The expected rendered values are four thirds of the stored sizes: timeSize 160 gives
        // FontSize 213.33 and dateSpacing 640 gives a top margin of 853.33, while dateSize itself
        // must stay 40 and not be scaled down to fit the time.
        ApplyClockSizing();
        if (dateSize != 40 ||
            Math.Abs(time.FontSize - 213.33333333333334) > 0.01 ||
            Math.Abs(digitalDisplay.Margin.Top - 853.3333333333334) > 0.01)
            throw new InvalidOperationException("Independent sizes and positive spacing must render together.");
        // The exported text is applied with the second argument false, and after a reset it must
        // bring back all three values, so they must be part of the exported settings text.
        string independentSizes = ExportSettingsText();
        ResetSettings();
        if (!ApplyImportedSettings(independentSizes, false) || dateSize != 40 ||
            timeSize != 160 || CurrentAppearance.dateSpacing != 640)
            throw new InvalidOperationException("Independent sizes and spacing must survive preset import.");
        dateSize = 40;
        timeSize = 80;
        CurrentAppearance.dateSpacing = -80;
        ApplyClockSizing();
        // Negative spacing scales the same way: -80 gives a top margin of -106.67, so the date can
        // overlap the time rather than being clamped to zero.
        if (dateSize != 40 || Math.Abs(digitalDisplay.Margin.Top + 106.66666666666667) > 0.01)
            throw new InvalidOperationException("Independent sizes and negative spacing must be supported.");
        ResetSettings();
        // The rectangle stands in for the screen bounds the window fills in wallpaper mode.
        EnterWallpaper(new Rect(0, 0, 800, 600));
        string wallpaperPreset = ExportSettingsText();
        ExitWallpaper();
        if (!ApplyImportedSettings(wallpaperPreset, false) || !wallpaperMode)
            throw new InvalidOperationException("Fullscreen must survive saving and importing a preset.");
        ExitWallpaper();
        string normalPreset = ExportSettingsText();
        EnterWallpaper(new Rect(0, 0, 800, 600));
        if (!ApplyImportedSettings(normalPreset, false) || wallpaperMode)
            throw new InvalidOperationException("A normal preset must restore normal window mode.");
        ResetSettings();
        string imageFolder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());Directory.CreateDirectory(imageFolder);
        string imagePath=Path.Combine(imageFolder,"sample.png");string savedFolder=Path.Combine(imageFolder,"Background Images");
        try {
            // The same source path is written with different contents between copies, so the
            // second copy must get its own file instead of overwriting the first.
            File.WriteAllText(imagePath,"first");string firstCopy=CopyBackgroundImage(imagePath,savedFolder);
            File.WriteAllText(imagePath,"second");string secondCopy=CopyBackgroundImage(imagePath,savedFolder);
            // The last condition requires that copying a file already in the saved folder returns
            // its existing path instead of making another copy.
            if(firstCopy==secondCopy||File.ReadAllText(firstCopy)!="first"||File.ReadAllText(secondCopy)!="second"||File.ReadAllText(imagePath)!="second"||CopyBackgroundImage(firstCopy,savedFolder)!=firstCopy)
                throw new InvalidOperationException("Copying an image must preserve its original and existing copies.");
            // The finally block removes the folder with everything in it, so copies left by a
            // failed check go too.
        } finally {Directory.Delete(imageFolder,true);}
        string supportedImages=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());
        Directory.CreateDirectory(supportedImages);
        try {
            // The upper-case extension checks that matching ignores case, and the .txt file must
            // be left out.
            File.WriteAllText(Path.Combine(supportedImages,"Example.PNG"),"");
            File.WriteAllText(Path.Combine(supportedImages,"Other.txt"),"");
            string[] found=GetBackgroundImageFiles(supportedImages);
            if(found.Length!=1||Path.GetFileName(found[0])!="Example.PNG")
                throw new InvalidOperationException("Background Images folder must list only supported image files.");
        } finally {
            File.Delete(Path.Combine(supportedImages,"Example.PNG"));File.Delete(Path.Combine(supportedImages,"Other.txt"));
            Directory.Delete(supportedImages);
        }
        Rect cropBounds=new Rect(0,0,1600,900);
        // The anchor point picks where the crop sits within the spare space: 1600 wide minus 800
        // leaves 800 spare, so x = 0 starts the crop at 0 and x = 1 starts it at 800.
        Rect wideCrop=BackgroundCrop(cropBounds,new Size(800,900),new Point(0,.5));
        Rect wideCropEnd=BackgroundCrop(cropBounds,new Size(800,900),new Point(1,.5));
        if(wideCrop!=new Rect(0,0,800,900)||wideCropEnd!=new Rect(800,0,800,900))
            throw new InvalidOperationException("Horizontal background cropping is incorrect.");
        // The same rule applies vertically: 1600 tall minus 800 leaves 800 spare, and y = 1 puts
        // the crop at the bottom, starting at 800.
        Rect tallCrop=BackgroundCrop(new Rect(0,0,900,1600),new Size(900,800),new Point(.5,1));
        if(tallCrop!=new Rect(0,800,900,800))
            throw new InvalidOperationException("Vertical background cropping is incorrect.");
        for (int attempt = 0; attempt < 30; attempt++) {
            // The serialized profiles before randomizing are the snapshot that undo must restore
            // exactly, string for string.
            string before = SerializeProfiles(false, true);
            RandomizeClock();
            // In compact mode outside wallpaper the reference size is capped at 24, so with
            // timeSize 96 the date must lie between 6 and 12; otherwise it must lie between 24 and
            // 48.
            int visibleTimeSize = compactMode && !wallpaperMode ? Math.Min(timeSize, 24) : timeSize;
            if(dateSize<visibleTimeSize/4.0||dateSize>visibleTimeSize/2.0||timeSize<24)
                throw new InvalidOperationException("Random date size is out of proportion to the clock.");
            // After one randomization the history must hold exactly the previous snapshot, and the
            // new settings must pass the same validation an import would apply.
            if (randomHistory.Count != 1 || randomHistory[0] != before ||
                !IsValidImportedSettings(SerializeSettings(false, true, null), true))
                throw new InvalidOperationException("Random settings must preserve undo and use supported values.");
            UndoRandomClock();
            if (randomHistory.Count != 0 || SerializeProfiles(false, true) != before)
                throw new InvalidOperationException("Random mode undo did not restore the previous settings.");
        }
        List<string> snapshots = new List<string>();
        // Twelve randomizations overflow the history, so the two oldest snapshots are dropped and
        // only snapshots 2 to 11 stay undoable.
        for (int i = 0; i < 12; i++) { snapshots.Add(SerializeProfiles(false, true)); RandomizeClock(); }
        if (randomHistory.Count != 10)
            throw new InvalidOperationException("Random history must stay bounded at ten entries.");
        for (int i = 11; i >= 2; i--) {
            UndoRandomClock();
            if (SerializeProfiles(false, true) != snapshots[i])
                throw new InvalidOperationException("The multi-step undo order is incorrect.");
        }
        if (randomHistory.Count != 0)
            throw new InvalidOperationException("History or favorite limits are incorrect.");
        ResetSettings();
        brandName = "My Clock";
        foreach (bool digitalMode in new[] { false, true }) {
            // The date-below flag is set on the current appearance after the first call, and the
            // second call lays the window out again so the flag takes effect for that mode.
            SetDigital(digitalMode);CurrentAppearance.dateBelow = true;SetDigital(digitalMode);
            // Below means later in the layout's child order than the digital display and with a
            // positive top margin.
            if (layout.Children.IndexOf(date) <= layout.Children.IndexOf(digitalDisplay) || date.Margin.Top <= 0)
                throw new InvalidOperationException("Date did not move below the clock.");
        }
        string nameAndDate = ExportSettingsText();ResetSettings();
        // Each mode keeps its own dateBelow flag in appearances, so both must come back after
        // import, along with a visible name bar.
        if (!ApplyImportedSettings(nameAndDate, false) || brandName != "My Clock" || !appearances[0].dateBelow ||
            !appearances[1].dateBelow || brandBar.Visibility != Visibility.Visible)
            throw new InvalidOperationException("Name and date positions did not round-trip.");
        // Hiding the name bar while idle must collapse only the bar; the clock stays visible.
        brandChromeHidden=true;ApplyBrandVisibility();
        if(brandBar.Visibility!=Visibility.Collapsed||digitalDisplay.Visibility!=Visibility.Visible)
            throw new InvalidOperationException("Idle name bar must hide while keeping the clock visible.");
        brandChromeHidden=false;ApplyBrandVisibility();
        // The name bar has no font or color of its own and must share the date text's family and
        // foreground.
        if(brandBar.Visibility!=Visibility.Visible||!Equals(brandText.FontFamily,date.FontFamily)||!Equals(brandText.Foreground,date.Foreground))
            throw new InvalidOperationException("Name bar must reappear and match the date text.");
        ResetSettings();
        // Darkness and fit differ between the two appearances so a swap between modes on import
        // would be detected.
        appearances[0].imageDarkness=0;appearances[1].imageDarkness=90;
        appearances[0].imageFit=1;appearances[1].imageFit=2;
        string imageFit=ExportSettingsText();
        ResetSettings();
        // Fit values map to stretch modes: 0 to Uniform, 1 to UniformToFill and 2 to Fill.
        if(!ApplyImportedSettings(imageFit, false) || appearances[0].imageFit!=1 || appearances[1].imageFit!=2 ||
            appearances[0].imageDarkness!=0 || appearances[1].imageDarkness!=90 || ImageFitStretch(0)!=Stretch.Uniform ||
            ImageFitStretch(1)!=Stretch.UniformToFill || ImageFitStretch(2)!=Stretch.Fill)
            throw new InvalidOperationException("Background image fitting did not round-trip.");
        ResetSettings();
        // 10:30:40 is in minute 630 of the day, so the alarm minutes below are counted from
        // there.
        DateTime futureTime=new DateTime(2026,11,22,10,30,40);
        // 631 must count as ahead and 630 must not, so an alarm less than a minute away (here
        // twenty seconds) is still accepted.
        if(!IsFutureAlarmTime(futureTime,631)||IsFutureAlarmTime(futureTime,630))
            throw new InvalidOperationException("Alarms less than one minute ahead must be accepted.");
        LoadAlarms(null);
        alarms[0]=new AlarmPreset(AlarmRepeat.Once,631,5,"",AllAlarmWeekdays,futureTime.Date,2);
        // Marking the current minute as already handled means only the move into the next minute,
        // twenty seconds later, can fire the alarm, and it must queue one pending alarm carrying
        // its blink rate of 2.
        lastAlarmMinute=AlarmMinute(futureTime);
        if(!CheckAlarmSchedule(futureTime.AddSeconds(20))||pendingAlarms.Count!=1||pendingAlarms.Peek().Blink!=2)
            throw new InvalidOperationException("The upcoming one-time alarm did not fire.");
        StopAlarms();LoadAlarms(null);
        // Each blink rate sets the phase length: rate 2 is dim by 0.75 seconds, rate 1 only by
        // 1.25 seconds, and rate 0 never dims; full opacity is 1 and dimmed is 0.15.
        if(AlarmBlinkOpacity(2,.25)!=1||AlarmBlinkOpacity(2,.75)!=.15||
            AlarmBlinkOpacity(1,.75)!=1||AlarmBlinkOpacity(1,1.25)!=.15||
            AlarmBlinkOpacity(0,1.25)!=1)
            throw new InvalidOperationException("Alarm blink rates are incorrect.");
        alarms[0]=new AlarmPreset(AlarmRepeat.Daily,450,10,"",AllAlarmWeekdays,default(DateTime),2);
        // Serializing and loading the alarms back must keep the blink rate, which is the last
        // constructor argument.
        string blinkingAlarms = SerializeAlarms(alarms);
        LoadAlarms(blinkingAlarms);
        if (alarms[0].Blink != 2)
            throw new InvalidOperationException("Alarm blinking did not round-trip.");
        LoadAlarms(null);
        ComboBox alarmSoundChoices = new ComboBox();
        // An empty sound name must select the first entry, the system sound, and the list must
        // stay enabled even with no sound files.
        PopulateAlarmSoundChoices(alarmSoundChoices,"");
        if (alarmSoundChoices.SelectedIndex != 0 || !alarmSoundChoices.IsEnabled)
            throw new InvalidOperationException("The Windows system sound must always be selectable.");
        SetDigital(true);circularDigital=true;
        string circularShape=ExportSettingsText();
        ResetSettings();
        // A circular digital face must get an explicit width equal to its height; NaN would mean
        // the width was left to auto-size.
        if(!ApplyImportedSettings(circularShape, false) || !circularDigital || digitalDisplay.Width!=digitalDisplay.Height ||
            double.IsNaN(digitalDisplay.Width))
            throw new InvalidOperationException("The digital circle did not round-trip or size correctly.");
        ResetSettings();
        foreach (bool digitalMode in new[] { false, true }) {
            SetDigital(digitalMode);
            frameShadow = digitalShadow = handsShadow = true;
            foreach(int surface in new[]{1,2}) {
                // Backgrounds 1 and 2 must produce opposite shadow colors, white for 1 and black
                // for 2, on the time text, a hand and both outlines.
                ApplyBackground(surface);
                Color expected=surface==1?Colors.White:Colors.Black;
                if(((System.Windows.Media.Effects.DropShadowEffect)time.Effect).Color!=expected||
                    ((System.Windows.Media.Effects.DropShadowEffect)hands[0].Effect).Color!=expected||
                    ((System.Windows.Media.Effects.DropShadowEffect)dialOutline.Effect).Color!=expected||
                    ((System.Windows.Media.Effects.DropShadowEffect)digitalOutline.Effect).Color!=expected)
                    throw new InvalidOperationException("Clock shadows did not adapt to background brightness.");
            }
        }
        ResetSettings();
        // The Presets folder sits inside a second, freshly named folder that does not exist yet,
        // so EnsureLocalFolder must create the nested path; cleanup removes both levels.
        string presetFolder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"),"Presets");
        if(!EnsureLocalFolder(presetFolder)||GetPresetFiles(presetFolder).Length!=0)
            throw new InvalidOperationException("A missing Presets folder was not created.");
        string presetPath=Path.Combine(presetFolder,"Example.clocksettings");
        string ignoredFile=Path.Combine(presetFolder,"Unrelated.txt");
        try {
            File.WriteAllText(presetPath,ExportSettingsText());
            File.WriteAllText(ignoredFile,"");
            string[] presets=GetPresetFiles(presetFolder);
            // Only files with the preset extension are listed, returned as full paths, and the
            // listed file must import successfully.
            if(presets.Length!=1||presets[0]!=presetPath||
               !ApplyImportedSettings(File.ReadAllText(presets[0]),false))
                throw new InvalidOperationException("Preset listing or import is incorrect.");
        } finally {
            File.Delete(presetPath);File.Delete(ignoredFile);Directory.Delete(presetFolder);
            Directory.Delete(Path.GetDirectoryName(presetFolder));
        }
        string soundFolder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"),"Alarm Sounds");
        if(!EnsureLocalFolder(soundFolder))
            throw new InvalidOperationException("A missing Alarm Sounds folder was not created.");
        string soundPath=Path.Combine(soundFolder,"Example.WAV");
        string ignoredSound=Path.Combine(soundFolder,"Unrelated.txt");
        try {
            if(GetAlarmSoundFiles(soundFolder).Length!=0)
                throw new InvalidOperationException("A new Alarm Sounds folder should be empty.");
            File.WriteAllText(soundPath,"");File.WriteAllText(ignoredSound,"");
            string[] sounds=GetAlarmSoundFiles(soundFolder);
            // Calling EnsureLocalFolder on an existing folder must succeed and must not remove
            // files already in it.
            if(!EnsureLocalFolder(soundFolder)||sounds.Length!=1||sounds[0]!=soundPath||!File.Exists(soundPath))
                throw new InvalidOperationException("Only existing audio files in Alarm Sounds should be listed.");
        } finally {
            File.Delete(soundPath);File.Delete(ignoredSound);Directory.Delete(soundFolder);
            Directory.Delete(Path.GetDirectoryName(soundFolder));
        }
        // Left and Top are set here so the later checks can prove the normal-window position
        // survives a trip into wallpaper mode.
        Left=70;Top=80;compactMode=true;RefreshSettingsControls();
        EnterWallpaper(new Rect(0, 0, 800, 600));
        // Compact mode must block wallpaper mode, so the window stays a normal window.
        if(wallpaperMode) throw new InvalidOperationException("Full screen was available in compact mode.");
        compactMode=false;RefreshSettingsControls();ApplyBackground(3);
        // The rectangle lies to the left of the origin, so wallpaper mode must accept negative
        // screen coordinates.
        EnterWallpaper(new Rect(-1600,0,1600,900));
        // While in wallpaper mode the saved settings must still record the normal position 70 and
        // 80, not the wallpaper bounds; background 3 must show as black behind the fullscreen
        // host.
        if(!wallpaperMode||Left!=-1600||Width!=1600||windowSurface.Child!=fullscreenHost||
           BrushColor(windowSurface.Background)!=Colors.Black||!SerializeSettings(true,false,null).Contains("|70|80|"))
            throw new InvalidOperationException("Wallpaper layout or saved position is incorrect.");
        ExitWallpaper();
        // Leaving wallpaper mode restores the saved position, size-to-content, the layout as the
        // surface's child and a background whose alpha is 1.
        if (wallpaperMode || Left != 70 || Top != 80 || SizeToContent != SizeToContent.WidthAndHeight ||
            windowSurface.Child != layout || BrushColor(windowSurface.Background).A != 1)
            throw new InvalidOperationException("Normal window did not restore.");
        ResetSettings();
        foreach (bool digitalMode in new[] { false, true }) {
            SetDigital(digitalMode);
            layout.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size fullSize = layout.DesiredSize;
            compactMode = true;ApplyClockSizing();
            layout.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Compact mode fixes the time at this size and the minimum width at 4.5 times it, 144,
            // in both modes.
            const int MinimumCompactTime = 32;
            if (MinWidth!=MinimumCompactTime*4.5||layout.DesiredSize.Height>=fullSize.Height||time.FontSize!=MinimumCompactTime)
                throw new InvalidOperationException("Compact layout did not shrink.");
            compactMode = false;ApplyClockSizing();
        }
        // Frame style, square corners, shadow and compact mode are exported together; square
        // corners must show as a zero corner radius after import.
        frameShadow = squareCorners = compactMode = true;
        frameStyle = 5;
        string styleSettings = ExportSettingsText();
        ResetSettings();
        if(!ApplyImportedSettings(styleSettings,false)||!compactMode||!squareCorners||!frameShadow||frameStyle!=5 ||
           windowSurface.CornerRadius.TopLeft!=0||dialOutline.Effect==null||digitalOutline.Effect==null)
            throw new InvalidOperationException("Frame and compact preferences did not round-trip.");
        gradientStart=Colors.Navy;gradientEnd=Colors.Teal;var directions=new HashSet<Point>();
        // Every direction must produce a different end point and a start point distinct from it,
        // and exactly eight distinct end points must exist.
        for(int i=0;i<GradientEnds.Length;i++){
            gradientDirection=i;ApplyBackground(GradientBackground);
            var gradient=(LinearGradientBrush)windowSurface.Background;
            if(!directions.Add(gradient.EndPoint)||gradient.StartPoint==gradient.EndPoint)
                throw new InvalidOperationException("Gradient directions must be distinct.");
        }
        if(directions.Count!=8) throw new InvalidOperationException("Expected eight gradient directions.");
        gradientDirection=6;gradientOffset=35;ApplyBackground(GradientBackground);
        string gradientSettings=ExportSettingsText();
        ResetSettings();
        // Direction 6 must end at (0, 0.5), and an offset of 35 must place the middle stop at 0.35
        // in the start color.
        if(!ApplyImportedSettings(gradientSettings, false)||backgroundIndex!=GradientBackground||
            !(windowSurface.Background is LinearGradientBrush)||gradientStart!=Colors.Navy||gradientEnd!=Colors.Teal||
            gradientDirection!=6||gradientOffset!=35||((LinearGradientBrush)windowSurface.Background).EndPoint!=new Point(0,.5)||
            ((LinearGradientBrush)windowSurface.Background).GradientStops[1].Offset!=.35||
            ((LinearGradientBrush)windowSurface.Background).GradientStops[1].Color!=Colors.Navy)
            throw new InvalidOperationException("Gradient preferences did not round-trip.");
        // Only the gradient offset line is changed, to 33; the import must fail and leave the
        // offset at 35.
        string offStepGradient=gradientSettings.Replace(EditableSettingNames[31]+" = 35%",EditableSettingNames[31]+" = 33%");
        if(ApplyImportedSettings(offStepGradient, false)||gradientOffset!=35)
            throw new InvalidOperationException("Off-step gradient offset was accepted.");
        // The image path points to a file that does not exist, and the exported text must not
        // contain it.
        backgroundImagePath=Path.Combine(Path.GetTempPath(),"DesktopClock-nonexistent-background.png");ApplyBackground(ImageBackground);
        string imageSettings=ExportSettingsText();
        // Importing settings that have no image path must fall back to background 0, and loading a
        // missing image must return null.
        if(imageSettings.Contains(backgroundImagePath)||!ApplyImportedSettings(imageSettings, false)||
            backgroundIndex!=0||LoadBackgroundImage(Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString()+".png"))!=null)
            throw new InvalidOperationException("Image path escaped portable settings or a missing image did not fall back.");
        ResetSettings();
        // After a reset the time reads as eight characters, hours, minutes and seconds, and the
        // digital parts joined with colons must match it.
        if (time.FontSize != 64 || !date.Text.Contains("年") || lastTime.Length != 8 ||
            digitalParts[0].Text + ":" + digitalParts[1].Text + ":" + digitalParts[2].Text != lastTime)
            throw new InvalidOperationException("Initial clock values are incorrect.");
        // Appearance 1 is the digital one, so its time size applies once digital mode is on and
        // the analog time size stays at its default.
        appearances[1].timeSize=80;SetDigital(true);
        layout.Measure(new Size(double.PositiveInfinity,double.PositiveInfinity));
        double digitalWidth=layout.DesiredSize.Width;
        if(digitalDisplay.Visibility!=Visibility.Visible||dial.Visibility!=Visibility.Collapsed||timeSize!=80)
            throw new InvalidOperationException("Digital layout did not use its own settings.");
        SetDigital(false);
        layout.Measure(new Size(double.PositiveInfinity,double.PositiveInfinity));
        // The digital layout at size 80 must measure wider than the analog layout that replaces
        // it.
        if(dial.Visibility!=Visibility.Visible||digitalDisplay.Visibility!=Visibility.Collapsed||
            timeSize!=DefaultTimeSize||digitalWidth<=layout.DesiredSize.Width)
            throw new InvalidOperationException("Analog layout did not restore its own settings.");
        // The custom time color passes through its encoding and decoding first, so the check also
        // proves that conversion keeps the color unchanged.
        Color customColor = Color.FromRgb(42, 87, 142);customBackground = customColor;customTimeColor=DecodeColor(EncodeColor(customColor));
        // The custom time color must hold across backgrounds 0 to 3 instead of being replaced by
        // an automatic color.
        foreach (int i in new[] {0, 1, 2, 3}) { ApplyBackground(i); if (((System.Windows.Media.SolidColorBrush)time.Foreground).Color != customColor) throw new InvalidOperationException("Digital color was not retained."); }
        ApplyBackground(0); if (BrushColor(windowSurface.Background) != customColor || digitalDisplay.Margin.Top != dial.Margin.Top) throw new InvalidOperationException("Custom background or spacing is incorrect.");
        // The old single-profile string must apply to both modes, giving each the default date
        // size, and its position fields must set Left and Top to 100.
        if(!ApplyProfiles("False|16|48|0|100|100|172238|2A578E", true) ||
           appearances[0].dateSize!=DefaultDateSize||appearances[1].dateSize!=DefaultDateSize||
           Left!=100||Top!=100) throw new InvalidOperationException("Existing settings were not migrated to both clock modes.");
        customFrameColor=Colors.Gold;handColors[0]=Colors.Red;handColors[1]=Colors.Green;linkDigitalColors=true;
        // The saved text is taken while linking is on, then the colors are cleared and linking
        // turned off, so only the import can bring them back.
        string linkedSettings=SerializeSettings(true,false,null);customFrameColor=handColors[0]=handColors[1]=null;linkDigitalColors=false;
        if(!ApplySavedSettings(linkedSettings, true, null)||!linkDigitalColors)
            throw new InvalidOperationException("Linked settings did not round-trip.");
        ApplyBackground(0);
        // With linking on, the hand colors drive the digital parts: hours red and minutes green
        // like the hands, separators following the part before them, and seconds using
        // Colors.Orange, which is not set here.
        if(BrushColor(dialOutline.Stroke)!=Colors.Gold||BrushColor(digitalOutline.Stroke)!=Colors.Gold||
           BrushColor(hands[0].Stroke)!=Colors.Red||BrushColor(digitalParts[0].Foreground)!=Colors.Red||
           BrushColor(digitalParts[1].Foreground)!=Colors.Green||BrushColor(digitalParts[2].Foreground)!=Colors.Orange||
           BrushColor(digitalSeparators[0].Foreground)!=Colors.Red||BrushColor(digitalSeparators[1].Foreground)!=Colors.Green)
            throw new InvalidOperationException("Linked digital colors were not applied correctly.");
        // Fields 12 and 13 of the saved string are overwritten with separate digital colors, which
        // must turn linking off when loaded.
        string[] legacy=linkedSettings.Split('|');legacy[12]="0000FF";legacy[13]="008000";
        if(!ApplySavedSettings(string.Join("|",legacy), true, null)||linkDigitalColors)
            throw new InvalidOperationException("Legacy digital colors did not migrate.");
        ApplyBackground(0);
        // After this migration every digital part and separator must use Colors.Blue.
        foreach(var part in digitalParts) if(BrushColor(part.Foreground)!=Colors.Blue)
            throw new InvalidOperationException("Unified digital color was not applied.");
        foreach(var separator in digitalSeparators) if(BrushColor(separator.Foreground)!=Colors.Blue)
            throw new InvalidOperationException("Unified separator color was not applied.");
        SetDigital(true);
        // Changing the background and both font sizes before the reset checks that ResetSettings
        // undoes direct changes as well as stored ones.
        ApplyBackground(2);date.FontSize = time.FontSize = 100;
        ResetSettings();
        // The default font sizes follow the same four-thirds rule as above, 21.33 for the date and
        // 64 for the time, and the window must have rounded corners.
        if (digital || date.FontSize != 21.333333333333332 || time.FontSize != 64 ||
            backgroundIndex != 0 || BrushColor(windowSurface.Background) != DefaultBackground ||
            BrushColor(digitalOutline.Stroke) != Colors.SlateGray || windowSurface.CornerRadius.TopLeft <= 0 ||
            BrushColor(hands[0].Stroke) != Colors.DodgerBlue ||
            BrushColor(digitalParts[0].Foreground) != Colors.Aquamarine)
            throw new InvalidOperationException("Default settings or window corners are incorrect.");
        // Clock format settings.
        twelveHour = true;showAnalogPeriod=false;
        // The flags are flipped after saving, so only the import can restore twelve-hour mode with
        // the analog period hidden.
        string format=SerializeSettings(true,false,null);twelveHour=false;showAnalogPeriod=true;
        if(!ApplySavedSettings(format, true, null)||!twelveHour||showAnalogPeriod)
            throw new InvalidOperationException("Clock format settings did not round-trip.");
        SetDigital(false);
        if (analogPeriod.Visibility != Visibility.Collapsed) throw new InvalidOperationException("Analog period should be hidden.");
        // In twelve-hour mode 00:05 reads 12:05 AM and 12:05 reads 12:05 PM; the analog period
        // text depends on the interface language picked by L.
        UpdateClock(new DateTime(2026, 1, 1, 0, 5, 0)); if (lastTime != "12:05:00" || digitalPeriod.Text != " AM" || analogPeriod.Text != L("午前", "AM")) throw new InvalidOperationException("Midnight formatting is incorrect.");
        UpdateClock(new DateTime(2026, 1, 1, 12, 5, 0)); if (lastTime != "12:05:00" || digitalPeriod.Text != " PM" || analogPeriod.Text != L("午後", "PM")) throw new InvalidOperationException("Noon formatting is incorrect.");
        ResetSettings();UpdateClock(new DateTime(2026,1,1,13,5,0));
        // The default is twenty-four-hour time with no digital period text and the analog period
        // shown.
        if(lastTime!="13:05:00"||digitalPeriod.Text!=""||analogPeriod.Visibility!=Visibility.Visible)
            throw new InvalidOperationException("Default clock format is incorrect.");
        dateSize = 36;timeSize = 96;SetSecondsHidden(true);
        string secondSettings = ExportSettingsText();ResetSettings();
        // Hidden seconds must collapse the second hand and blank both the seconds part and the
        // separator before it.
        if(!ApplyImportedSettings(secondSettings, false)||dateSize!=36||timeSize!=96||!hideSeconds||hands[2].Visibility!=Visibility.Collapsed||
           digitalParts[2].Text!=""||digitalSeparators[1].Text!="")
            throw new InvalidOperationException("Larger sizes or hidden seconds did not round-trip.");
        dateSize=40;timeSize=120;string maximumSettings=ExportSettingsText();ResetSettings();
        // 40 and 120 must render at 53.33 and 160, again four thirds of the stored sizes.
        if(!ApplyImportedSettings(maximumSettings, false)||dateSize!=40||timeSize!=120||
           date.FontSize!=53.333333333333336||time.FontSize!=160)
            throw new InvalidOperationException("Maximum clock sizes did not round-trip.");
        SetSecondsHidden(false);
        // Turning seconds back on must refill the seconds part with two digits and restore the
        // colon.
        if(hands[2].Visibility!=Visibility.Visible||digitalParts[2].Text.Length!=2||digitalSeparators[1].Text!=":")
            throw new InvalidOperationException("Seconds did not return in both modes.");
        digitalShadow = handsShadow = true;
        appearances[0].rectangularDial=true;
        appearances[0].squareCorners=true;
        string frameShape=ExportSettingsText();
        ResetSettings();
        if(!ApplyImportedSettings(frameShape, false)||!appearances[0].rectangularDial||!appearances[0].squareCorners)
            throw new InvalidOperationException("The analog frame shape did not survive export and import.");
        // A favorite is a header line, a name line holding the name's UTF-8 bytes in Base64 after
        // "name:", and then the serialized profiles.
        string favorite = ProfileFavoriteHeader + "\nname:" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("仕事用")) + "\n" +
            SerializeProfiles(false,true);
        if(ReadFavoriteName(favorite)!="仕事用") throw new InvalidOperationException("The favorite name did not round-trip.");
        ResetSettings();
        if(time.Effect!=null||hands[0].Effect!=null)
            throw new InvalidOperationException("Clock shadows were not reset.");
        if(!ApplyImportedSettings(favorite, true)||!appearances[0].rectangularDial||!appearances[0].squareCorners||
           !digitalShadow||!handsShadow||time.Effect==null||
           hands[0].Effect==null||hands[1].Effect==null||hands[2].Effect==null)
            throw new InvalidOperationException("Favorite shadow settings did not round-trip.");
        ApplyDialMarkers(1);
        // Index 3 is the fourth hour and index 11 the twelfth, so the marker arrays start at hour
        // one; numeral style shows numbers and hides bars.
        if (dialNumbers[3].Text != "IV" || dialNumbers[11].Text != "XII" ||
            dialNumbers[3].Visibility != Visibility.Visible || dialBars[3].Visibility != Visibility.Collapsed)
            throw new InvalidOperationException("Roman numerals were not applied.");
        ApplyDialMarkers(2);
        string bars=ExportSettingsText();
        ResetSettings();
        // Before the import the default markers must be Arabic numbers; after it, style 2 must
        // hide the numbers and show the bars.
        if(dialNumbers[3].Text!="4"||dialNumbers[3].Visibility!=Visibility.Visible||
           !ApplyImportedSettings(bars, false)||dialMarkerStyle!=2||
           dialNumbers[3].Visibility!=Visibility.Collapsed||dialBars[3].Visibility!=Visibility.Visible)
            throw new InvalidOperationException("Bar markers did not round-trip.");
        ResetSettings();
        // The analog date size is set to the default time size, more than the default date size,
        // and the marker color must reach both numbers and bars.
        appearances[0].dialMarkerColor=Colors.Coral;appearances[0].dateSize=DefaultTimeSize;appearances[1].dateSize=60;
        string sizedText=ExportSettingsText();
        ResetSettings();
        if(!ApplyImportedSettings(sizedText, false)||appearances[0].dateSize!=DefaultTimeSize||
           appearances[1].dateSize!=60||BrushColor(dialNumbers[0].Foreground)!=Colors.Coral||
           BrushColor(dialBars[0].Stroke)!=Colors.Coral)
            throw new InvalidOperationException("Dial color or larger date sizes did not round-trip.");
        ResetSettings();
        var sampleDate=new DateTime(2026,11,23);
        // Formats 1 and 2 follow the short and long patterns of windowsDateCulture, while 3 and 7
        // are fixed patterns independent of it.
        if(FormatDate(sampleDate,1)!=sampleDate.ToString("d",windowsDateCulture)||FormatDate(sampleDate,2)!=sampleDate.ToString("D",windowsDateCulture)||
           FormatDate(sampleDate,3)!="2026-11-23"||FormatDate(sampleDate,7)!="11/23/2026")
            throw new InvalidOperationException("Date format choices are incorrect.");
        // With no custom date color after the reset, the date color follows the background: white
        // on 1 and black on 2, the same split the shadows use.
        customDateColor=Colors.Gold;dateFormat=3;string dateSettings=SerializeSettings(true,false,null);ResetSettings();ApplyBackground(1);
        if(BrushColor(date.Foreground)!=Colors.White||dateFormat!=0)
            throw new InvalidOperationException("Default date options were not reset.");
        ApplyBackground(2);
        if(BrushColor(this.date.Foreground)!=Colors.Black)
            throw new InvalidOperationException("Automatic date color is incorrect.");
        if(!ApplySavedSettings(dateSettings, true, null)||dateFormat!=3||customDateColor!=Colors.Gold)
            throw new InvalidOperationException("Date settings did not round-trip.");
        ApplyBackground(1);
        if(BrushColor(this.date.Foreground)!=Colors.Gold)
            throw new InvalidOperationException("Custom date color was not applied.");
        // Hiding the frame must keep the chosen frame color, so showing it again brings the gold
        // back instead of a default.
        hideFrame=hideDate=true;customFrameColor=Colors.Gold;string visibilitySettings=SerializeSettings(true,false,null);ResetSettings();
        // After the reset the date is visible again and the dial margin returns to DateGap.
        if(hideDate||hideFrame||date.Visibility!=Visibility.Visible||dial.Margin!=DateGap)
            throw new InvalidOperationException("Visibility settings were not reset.");
        if(!ApplySavedSettings(visibilitySettings, true, null)||!hideDate||!hideFrame)
            throw new InvalidOperationException("Visibility settings did not round-trip.");
        ApplyFrameAppearance();
        // One hide flag makes both the dial and digital outlines transparent.
        if(BrushColor(digitalOutline.Stroke)!=Colors.Transparent||BrushColor(dialOutline.Stroke)!=Colors.Transparent)
            throw new InvalidOperationException("Frame visibility was not applied to both modes.");
        hideFrame=false;ApplyFrameAppearance();
        if(BrushColor(digitalOutline.Stroke)!=Colors.Gold||BrushColor(dialOutline.Stroke)!=Colors.Gold)
            throw new InvalidOperationException("The selected frame color was not retained.");
        ResetSettings();
        Topmost=false;
        // The analog appearance gets values that differ from the digital one so a mix-up between
        // the two would be caught.
        Left=109;Top=147;appearances[0].dateSize=36;appearances[0].backgroundIndex=1;appearances[0].hideSeconds=true;
        appearances[1].dateSize=24;appearances[1].customDateColor=Colors.Gold;SetDigital(true);
        string profileSettings=ExportSettingsText();
        ResetSettings();
        if (!Topmost)
            throw new InvalidOperationException("Topmost default was not restored.");
        Left=317;Top=287;
        // Portable settings carry neither position, so importing keeps Left and Top at 317 and 287
        // while taking the topmost flag, the digital mode and date size 24, which renders at 32.
        if(profileSettings.Contains("|109|147|")||!ApplyImportedSettings(profileSettings, false)||
           Left!=317||Top!=287||Topmost||!digital||date.FontSize!=32||
           BrushColor(date.Foreground)!=Colors.Gold)
            throw new InvalidOperationException("Portable settings were not applied correctly.");
        // The analog appearance keeps hidden seconds while the current digital mode must not have
        // inherited it.
        if(appearances[0].dateSize!=36||appearances[0].backgroundIndex!=1||!appearances[0].hideSeconds||
           hideSeconds)
            throw new InvalidOperationException("The separate analog appearance did not round-trip.");
        // A date size of 99 must make the import fail and leave the date size at 24.
        if(ApplyImportedSettings(profileSettings.Replace(EditableSettingNames[1] + " = 24",EditableSettingNames[1]+" = 99"), false)||dateSize!=24)
            throw new InvalidOperationException("Invalid portable settings were accepted.");
        // The frame color line's default value is replaced by a hex color with a trailing comma,
        // which must still be accepted and give Colors.White.
        string resetFrameColor=profileSettings.Replace(EditableSettingNames[8] + " = 自動",EditableSettingNames[8]+" = #ffffff,");
        if(!ApplyImportedSettings(resetFrameColor, false)||customFrameColor!=Colors.White)
            throw new InvalidOperationException("Editable frame color was not applied.");
        // Text with the older header line and the non-portable settings must still be accepted.
        if(!ApplyImportedSettings(SettingsHeader + "\n" + SerializeSettings(false,false,null)+"\n", false))
            throw new InvalidOperationException("Legacy settings file was not accepted.");
        // The standard date format for the ja-JP culture must end with the parenthesised suffix
        // shown.
        if(!FormatStandardDate(new DateTime(2026,11,8),System.Globalization.CultureInfo.GetCultureInfo("ja-JP")).EndsWith(" (日)",StringComparison.Ordinal))
            throw new InvalidOperationException("Japanese date punctuation is incorrect.");
        SetDigital(false);
        appearances[0].fontBold=appearances[0].fontItalic=true;
        // The time text has its own bold and italic flags, so they are copied from the date flags
        // to make both styles apply.
        CurrentAppearance.timeFontBold=CurrentAppearance.fontBold;
        CurrentAppearance.timeFontItalic=CurrentAppearance.fontItalic;
        string fontSettings=ExportSettingsText();ResetSettings();
        // Bold and italic must reach the date text, the time text and the dial numbers after
        // import.
        if(!ApplyImportedSettings(fontSettings, false)||!appearances[0].fontBold||
            !appearances[0].fontItalic||date.FontWeight!=FontWeights.Bold||time.FontStyle!=FontStyles.Italic||
            dialNumbers[0].FontWeight!=FontWeights.Bold)
            throw new InvalidOperationException("Font styles did not round-trip.");
        ResetSettings();
        // The system message font is used because it is installed on every Windows machine, so the
        // import cannot fail for lack of the font.
        string systemFamily=SystemFonts.MessageFontFamily.Source;
        dateFontName=systemFamily;
        CurrentAppearance.timeFontName=systemFamily;
        string customFonts=ExportSettingsText();ResetSettings();
        // Before the import the date font name must be empty and the time must use
        // DefaultTimeFont; afterwards the time, the date and the second child of the face must all
        // share one font family.
        if(dateFontName.Length!=0||!Equals(time.FontFamily,DefaultTimeFont)||
            !ApplyImportedSettings(customFonts, false)||dateFontName!=systemFamily||
            !Equals(time.FontFamily,date.FontFamily)||!Equals(date.FontFamily,((TextBlock)face.Children[1]).FontFamily))
            throw new InvalidOperationException("Date and dial font settings did not round-trip.");
    }
}
